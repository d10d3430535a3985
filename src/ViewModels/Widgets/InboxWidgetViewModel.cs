/*
 * Shows the three most recent inbox messages on a widget and opens a tapped one in the message
 * screen. Initialize and Refresh both fill Messages through GetMessages, and Refresh clears the
 * list first. IsEmpty is reset before each request and set afterwards from the result and
 * AlertText.
 */
using System;
using System.Collections.Generic;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using System.Threading;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.ViewModels.Inbox;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.Widgets
{
    public class InboxWidgetViewModel : BaseWidgetViewModel
    {
        private bool isEmpty;
        private readonly IMvxNavigationService _navigationService;

        private ObservableRangeCollection<InboxMessage> messages =
            new ObservableRangeCollection<InboxMessage>();

        public InboxWidgetViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        public override string Title => Resources.Inbox;

        public ObservableRangeCollection<InboxMessage> Messages
        {
            get => messages;
            private set
            {
                if (Equals(messages, value))
                    return;

                messages = value;
                RaisePropertyChanged(() => Messages);
            }
        }

        public bool IsEmpty
        {
            get => isEmpty;
            private set
            {
                if (isEmpty == value)
                {
                    return;
                }

                isEmpty = value;
                RaisePropertyChanged(() => IsEmpty);
            }
        }

        public IMvxAsyncCommand<InboxMessage> ViewMessageCommand =>
          new MvxAsyncCommand<InboxMessage>(ViewMessage);

        public override async Task Initialize()
        {
            var messages = await GetMessages();
            Messages.AddRange(messages);

            await base.Initialize();
        }

        public override async Task Refresh()
        {
            // Cleared before fetching so stale messages are not shown alongside new ones.
            Messages.Clear();

            var messages = await GetMessages();
            Messages.AddRange(messages);

            await base.Refresh();
        }

        private async Task<IList<InboxMessage>> GetMessages()
        {
            IsEmpty = false;
            // The four leading filters are null, and the request is for page 1 with a pageSize of
            // 3.
            var (messages, _) = await DataCall(ct =>
                DataService.GetInboxMessages(null, null, null, null, pageSize: 3, pageNumber: 1, cancellationToken: ct));
            // True only with no messages and a blank AlertText, so an alert suppresses the empty
            // state.
            IsEmpty = messages.Count == 0 && string.IsNullOrWhiteSpace(AlertText);
            return messages;
        }

        async Task ViewMessage(InboxMessage message)
        {
            if (message == null)
                return;

            // The message screen takes a loader function. The already-loaded message is wrapped in
            // a completed task that ignores the token, so opening it does not fetch it again. The
            // false value goes along in the tuple.
            await _navigationService.Navigate<InboxMessageViewModel, (Func<CancellationToken, Task<InboxMessage>>, bool)>((ct => Task.FromResult(message), false));
        }
    }
}
