/*
 * Collects inbox search filters, which are a preset or custom date range and an optional message
 * type, and opens the results screen. It passes this model as the navigation parameter, so the
 * results screen reads the filters directly. Initialize loads the membership and the message types
 * through DataCall. The type list gets a leading "All" entry with no code and is offered only when
 * the service returned at least one type. Search checks a custom range, logs an analytics event
 * that describes the filters and then navigates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;

namespace Fusion.MobileHealthFund.Core.ViewModels.Inbox
{
    public class InboxSearchViewModel : BaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// The results screen reads the people list from this membership to decide IsAllMembers.
        /// </summary>
        private Models.Membership _membership;
        private IList<MessageType> _messageTypes;
        private MessageType _selectedType;
        private DateSearchType _dateSearchType;
        private DateTime? _fromDate, _toDate;
        private bool _showMessageTypes;

        public InboxSearchViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title => Resources.SearchInbox;

        public override string ScreenName => "inbox_search";

        public Models.Membership Membership
        {
            get => _membership;
            private set
            {
                if (Equals(_membership, value)) return;
                _membership = value;
                RaisePropertyChanged(() => Membership);
            }
        }

        public IList<MessageType> MessageTypes
        {
            get => _messageTypes;
            private set
            {
                if (Equals(_messageTypes, value)) return;
                _messageTypes = value;
                RaisePropertyChanged(() => MessageTypes);
            }
        }

        public MessageType SelectedType
        {
            get => _selectedType;
            set
            {
                if (Equals(_selectedType, value)) return;
                _selectedType = value;
                RaisePropertyChanged(() => SelectedType);
            }
        }

        public DateSearchType DateSearchType
        {
            get => _dateSearchType;
            set
            {
                if (_dateSearchType == value) return;
                _dateSearchType = value;
                RaisePropertyChanged(() => DateSearchType);
            }
        }

        public DateTime? FromDate
        {
            get => _fromDate;
            set
            {
                if (Equals(_fromDate, value)) return;
                _fromDate = value;
                RaisePropertyChanged(() => FromDate);
            }
        }

        public DateTime? ToDate
        {
            get => _toDate;
            set
            {
                if (Equals(_toDate, value)) return;
                _toDate = value;
                RaisePropertyChanged(() => ToDate);
            }
        }

        public bool ShowMessageTypes
        {
            get => _showMessageTypes;
            set
            {
                if (_showMessageTypes == value) return;
                _showMessageTypes = value;
                RaisePropertyChanged(() => ShowMessageTypes);
            }
        }

        /// <summary>
        /// The preset commands only switch DateSearchType. FromDate and ToDate keep whatever was
        /// entered, but the results screen and the analytics use them only when the type is Custom.
        /// </summary>
        public IMvxCommand CustomDateCommand => new MvxCommand(() =>
                DateSearchType = DateSearchType.Custom);

        public IMvxCommand Last6MonthsCommand => new MvxCommand(() =>
                DateSearchType = DateSearchType.Last6Months);

        public IMvxCommand Last12MonthsCommand => new MvxCommand(() =>
                DateSearchType = DateSearchType.Last12Months);

        public IMvxAsyncCommand MessageTypeCommand =>
            new MvxAsyncCommand(ShowMessageTypeSelection);

        /// <summary>
        /// The third argument allows the command to run again while an earlier run is still in
        /// progress.
        /// </summary>
        public IMvxAsyncCommand SearchCommand =>
            new MvxAsyncCommand(Search, null, true);

        public override async Task Initialize()
        {
            await base.Initialize();
            Membership = await DataCall(DataService.GetMembership);
            var messageTypes = await DataCall(DataService.GetMessageTypes);
            // ToList copies the result into a new list, so the insert below does not change the
            // collection the service returned; a null result leaves MessageTypes null.
            MessageTypes = messageTypes?.ToList();
            if (MessageTypes != null && MessageTypes.Any())
            {
                MessageTypes.Insert(0, new MessageType {Name = "All"});
            }
            ShowMessageTypes = MessageTypes != null && MessageTypes.Any();
        }

        private async Task ShowMessageTypeSelection()
        {
            // Only entries that implement ISelectableItem are offered, and the current selection
            // is passed along so the picker can mark it.
            var itemSelectionModel = new ItemSelectionModel
            {
                Items = MessageTypes.OfType<ISelectableItem>().ToList(),
                SelectedItem = SelectedType
            };
            // Navigation awaits the picker's choice. Any result that is not a MessageType, such as
            // null, leaves SelectedType unchanged.
            if (await _navigationService.Navigate<ItemSelectionViewModel, ItemSelectionModel, ISelectableItem>(itemSelectionModel) is MessageType selected)
            {
                SelectedType = selected;
            }
        }

        private async Task Search()
        {
            // A previous error message is cleared before validating again.
            if (!string.IsNullOrWhiteSpace(ErrorText))
            {
                ErrorText = string.Empty;
            }

            if (DateSearchType == DateSearchType.Custom)
            {
                // The check runs only when both bounds are set. Equal dates pass, and an open
                // bound is accepted. A reversed range sets the error and returns before anything
                // is logged or opened.
                if (FromDate != null && ToDate != null &&
                        ToDate.Value < FromDate.Value)
                {
                    ErrorText = Resources.IncorrectDateRangeMessage;
                    return;
                }
            }

            
            // The event is logged before navigation, so it is recorded even if the results screen
            // then finds nothing.
            _analyticsService.LogEvent("inbox_searched", GetAnalayticsParameters());
            await _navigationService.Navigate<InboxSearchResultsViewModel, InboxSearchViewModel>(this);
        }

        private IDictionary<string, object> GetAnalayticsParameters()
        {
            // For example, a custom search with only a start date and no type gives message_date
            // set to custom and date_from in invariant short-date form (MM/dd/yyyy). Date keys are
            // added only for Custom, and message_type holds the display name, which is "All" for
            // the leading entry.
            var parameters = new Dictionary<string, object>();

            switch (DateSearchType)
            {
                case DateSearchType.Custom:
                    parameters.Add("message_date", "custom");
                    break;
                case DateSearchType.Last12Months:
                    parameters.Add("message_date", "12_months");
                    break;
                case DateSearchType.Last6Months:
                    parameters.Add("message_date", "6_months");
                    break;
            }
            
            if (DateSearchType == DateSearchType.Custom)
            {
                if (FromDate.HasValue)
                    parameters.Add("date_from",
                        FromDate.Value.ToString("d", CultureInfo.InvariantCulture));

                if (ToDate.HasValue)
                    parameters.Add("date_to",
                        ToDate.Value.ToString("d", CultureInfo.InvariantCulture));
            }

            if (SelectedType != null)
                parameters.Add("message_type", SelectedType.Name);

            return parameters;
        }
    }
}
