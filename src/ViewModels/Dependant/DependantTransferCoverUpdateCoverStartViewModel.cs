/*
 * Edits a nullable cover start date and returns it to the screen that opened it through Close.
 * Prepare seeds the date from the parameter. The two-way bindable CoverStart holds the user's
 * choice, and Update closes the screen with whatever value it holds at that moment.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.Dependant
{
    public class DependantTransferCoverUpdateCoverStartViewModel : BaseViewModel<DateTime?, DateTime?>
    {
        private readonly IMvxNavigationService _navigationService;

        public DependantTransferCoverUpdateCoverStartViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        public override string Title => Resources.UpdateCoverStartDate;

        public override string ScreenName
            => "dependant_transfer_cover_update_date";

        DateTime? _coverStart;
        /// <summary>
        /// The setter is public so the view's date picker can write the chosen value straight back.
        /// </summary>
        public DateTime? CoverStart
        {
            get => _coverStart;
            set
            {
                // Equals on two nullable dates compares their values, so setting the same date
                // again raises no change event.
                if (Equals(_coverStart, value))
                    return;

                _coverStart = value;
                RaisePropertyChanged(() => CoverStart);
            }
        }

        string _coverStartDateErrorMessage;

        public string CoverStartDateErrorMessage
        {
            get => _coverStartDateErrorMessage;
            set
            {
                if (string.Equals(_coverStartDateErrorMessage, value, System.StringComparison.Ordinal))
                    return;

                _coverStartDateErrorMessage = value;
                RaisePropertyChanged(() => CoverStartDateErrorMessage);
            }
        }

        public IMvxAsyncCommand UpdateCommand
            => new MvxAsyncCommand(Update, null, false);

        public override void Prepare()
        {
            base.Prepare();
        }

        public override void Prepare(DateTime? parameter)
        {
            // A null parameter leaves CoverStart null, meaning no date is selected yet.
            CoverStart = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
        }

        private async Task Update()
        {
            if (Validate())
                await _navigationService.Close(this, CoverStart);
        }

        private bool Validate()
        {
            return true;
        }
    }
}
