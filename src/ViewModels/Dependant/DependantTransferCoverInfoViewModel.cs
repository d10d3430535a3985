/*
 * Opening screen of the dependant transfer flow, holding the Person passed to Prepare. Next
 * forwards that same Person to DependantTransferCoverPersonDetailsViewModel, while
 * BackToPeopleCovered leaves the flow.
 */
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Xamarin.Essentials;


namespace Fusion.MobileHealthFund.Core.ViewModels.Dependant
{
    public class DependantTransferCoverInfoViewModel : BaseViewModel<Person>
    {
        private readonly IMvxNavigationService _navigationService;

        private Person _person;

        public DependantTransferCoverInfoViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        public override string Title => DeviceInfo.Platform == DevicePlatform.Unknown ? Resources.TransferCover : Resources.TransferCover;

        public override string Subtitle => Resources.TransferCover;

        public override string ScreenName => "dependant_transfer_cover_info";

        public override string BackButtonText => Resources.Back;

        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next, null, true);

        /// <summary>
        /// False blocks a second run while the first is in progress, so a double tap cannot close
        /// twice.
        /// </summary>
        public IMvxAsyncCommand BackToPeopleCoveredCommand => new MvxAsyncCommand(BackToPeopleCovered, null, false);

        /// <summary>
        /// The alternative-flow text shows only when its resource is non-blank.
        /// </summary>
        public bool ShowAlternateFlow => !string.IsNullOrWhiteSpace(Resources.TransferDependantCoverAlternative);

        /// <summary>
        /// The given name fills the format placeholder; a null person formats as an empty name.
        /// </summary>
        public string AlternateFlowText => string.Format(Resources.TransferDependantCoverAlternative, _person?.GivenName); 

        public override void Prepare()
        {
            base.Prepare();
        }

        public override void Prepare(Person parameter)
        {
            _person = parameter;
        }

        public override async Task Initialize()
        {
           await base.Initialize();
        }

        private async Task Next()
        {
            await _navigationService.Navigate<DependantTransferCoverPersonDetailsViewModel, Person>(_person);
        }

        private async Task BackToPeopleCovered()
        {
            // The hint names the earlier screens of the dependant flows and is sent before this
            // screen closes itself.
            var hint = new CloseViewModelsPresentationHint();
            hint.ViewModelTypes.Add(typeof(DependantTransferCoverViewModel));
            hint.ViewModelTypes.Add(typeof(DependantFamilyCoverViewModel));
            hint.ViewModelTypes.Add(typeof(StudentStatusViewModel));
            hint.ViewModelTypes.Add(typeof(DependantCoverageViewModel));
            await _navigationService.ChangePresentation(hint);
            await _navigationService.Close(this);
        }
    }
}
