/*
 * Presents the choice for a dependant's cover: move them to their own single cover, or end their
 * cover. Prepare stores the Person, and Initialize then builds the labels from it, so Prepare must
 * run first. Each command passes that same Person on to the next screen in its path.
 */
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels.Dependant
{
    public class DependantTransferCoverViewModel : BaseViewModel<Person>
    {
        private readonly IMvxNavigationService _navigationService;
        private Person _person;

        public DependantTransferCoverViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        public override string Title
        {
            get
            {
                // The review heading is used on a known platform. Only when Xamarin.Essentials
                // reports Unknown does the title fall back to the people covered text.
                if (DeviceInfo.Platform != DevicePlatform.Unknown)
                    return Resources.ReviewStatus;
                return Resources.PeopleCovered;
            }
        }
        public override string Subtitle => Resources.ReviewStatus;

        public override string ScreenName
            => "dependant_transfer_cover";

        public override string BackButtonText
            => Resources.Back;

        string _bodyLabel;

        public string BodyLabel
        {
            get => _bodyLabel;
            private set
            {
                if (string.Equals(_bodyLabel, value, System.StringComparison.Ordinal))
                    return;

                _bodyLabel = value;
                RaisePropertyChanged(() => BodyLabel);
            }
        }

        string _subtextLabel;

        public string SubtextLabel
        {
            get => _subtextLabel;
            private set
            {
                if (string.Equals(_subtextLabel, value, System.StringComparison.Ordinal))
                    return;

                _subtextLabel = value;
                RaisePropertyChanged(() => SubtextLabel);
            }
        }

        /// <summary>
        /// Transfer allows concurrent executions, while EndCover uses the default, which does not.
        /// A new command object is created on every read.
        /// </summary>
        public IMvxAsyncCommand TransferCommand
            => new MvxAsyncCommand(Transfer, null, true);

        public IMvxAsyncCommand EndCoverCommand
            => new MvxAsyncCommand(EndCover);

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
            // The question names the dependant by given name, so _person must already be set by
            // Prepare when this runs.
            BodyLabel = string.Format(Resources.WouldYouLikeToTransferDependantToSingleCover, _person.GivenName);
            SubtextLabel = Resources.DependantTransferCoverDescription;
        }

        private async Task Transfer()
        {
            // Each path receives the same Person object that this screen was prepared with.
            await _navigationService.Navigate<DependantTransferCoverInfoViewModel, Person>(_person);
        }

        private async Task EndCover()
        {
            await _navigationService.Navigate<DependantEndCoverViewModel, Person>(_person);
        }
    }
}
