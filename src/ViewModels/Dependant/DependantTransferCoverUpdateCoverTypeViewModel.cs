/*
 * Lets the user pick one of three cover types and returns the chosen string to the screen that
 * opened it through Close. Prepare seeds the current choice, and Update closes the screen with the
 * current CoverType.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.Dependant
{
    public class DependantTransferCoverUpdateCoverTypeViewModel : BaseViewModel<string, string>
    {
        private readonly IMvxNavigationService _navigationService;

        public DependantTransferCoverUpdateCoverTypeViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        public override string Title => Resources.UpdateCoverType;

        public override string ScreenName
            => "dependant_transfer_cover_update_type";

        string _coverType;

        public string CoverType
        {
            get => _coverType;
            set
            {
                if (string.Equals(_coverType, value, System.StringComparison.Ordinal))
                    return;

                _coverType = value;
                RaisePropertyChanged(() => CoverType);
            }
        }

        /// <summary>
        /// Unlike the cover type screen's list, this one has no empty first entry, so only a real
        /// cover type can be picked from it. A new list is built on every read.
        /// </summary>
        public IList<string> CoverTypes
            => new List<string>
            {
                Resources.HospitalAndExtras,
                Resources.HospitalOnly,
                Resources.ExtrasOnly
            };

        public IMvxAsyncCommand UpdateCommand
            => new MvxAsyncCommand(Update, null, false);

        public override void Prepare()
        {
            base.Prepare();
        }

        public override void Prepare(string parameter)
        {
            // A value that is not one of the three names is still kept as it is.
            CoverType = parameter;
        }

        private async Task Update()
        {
            if (Validate())
                await _navigationService.Close(this, CoverType);
        }

        private bool Validate()
        {
            return true;
        }
    }
}
