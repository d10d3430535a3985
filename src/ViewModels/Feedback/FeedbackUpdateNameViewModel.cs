/*
 * Edits a single name: the caller passes the current name as the navigation parameter and gets the
 * edited name back as the screen's result. The update command closes the screen with whatever Name
 * holds at that moment.
 */
using MvvmCross.Commands;
using System;
using System.Threading.Tasks;

namespace Fusion.MobileHealthFund.Core.ViewModels.Feedback
{
    public class FeedbackUpdateNameViewModel : BaseViewModel<string, string>
    {
        private string _name;

        public FeedbackUpdateNameViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
        }

        public override string Title
        {
            get
            {
                return Resources.UpdateName;
            }
        }

        public override string ScreenName
        {
            get
            {
                return "feedback_name";
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                // The comparison is ordinal, so a change in letter case alone counts as a change
                // and raises a notification.
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;
                _name = value;
                RaisePropertyChanged();
            }
        }

        public IMvxAsyncCommand UpdateCommand
        {
            get { return new MvxAsyncCommand(Update); }
        }

        public override void Prepare(string parameter)
        {
            Name = parameter;
        }

        private async Task Update()
        {
            // The name is returned as it is, without trimming or checking, so an empty or null
            // name also reaches the caller.
            await Close(Name);
        }
    }
}
