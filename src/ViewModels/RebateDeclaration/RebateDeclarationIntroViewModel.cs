/*
 * Starts the rebate declaration flow with a new RebateDeclarationData that each later screen
 * receives and fills in. Initialize first loads the membership to decide whether the declaration
 * is single. It then starts the income-details request in the background and awaits the intro text
 * content. Next waits for that background request, copies its stored result onto the data object,
 * and navigates to the first enabled step among policy details, Medicare details and income.
 */
using System.Threading;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.RebateDeclaration
{
    public class RebateDeclarationIntroViewModel : BaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly RebateDeclarationData _model = new RebateDeclarationData();
        /// <summary>
        /// Keeps the background income-details request so that Next can wait on it and Initialize
        /// does not block on it.
        /// </summary>
        private Task<RebateIncomeDetails> _incomeDetailsTask;
        private RebateIncomeDetails _rebateDeclarationIncomeDetails;
        private TextContent _rebateDeclarationIntroContent;

        public TextContent RebateDeclarationIntroContent
        {
            get => _rebateDeclarationIntroContent;
            private set
            {
                if (Equals(_rebateDeclarationIntroContent, value))
                {
                    return;
                }

                _rebateDeclarationIntroContent = value;
                RaisePropertyChanged(() => RebateDeclarationIntroContent);
            }
        }
        public override string Title => Resources.RebateDeclaration;

        public override string Subtitle => Resources.GettingStarted;

        public override string ScreenName => "rebate_declaration_intro";

        /// <summary>
        /// IsSingle is only set once MembershipLoaded has run, so until then the steps are built
        /// for a non-single declaration.
        /// </summary>
        public override string[] Steps => StepsHelper.RebateDeclaration(_model.IsSingle, GlobalSettings.RebateSettings.ShowPolicyDetailsStep, GlobalSettings.RebateSettings.ShowMedicareDetailsBeforeIncomeTier);

        public override int CurrentStep => 1;

        public RebateDeclarationIntroViewModel(IMvxNavigationService navigationService, IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = navigationService;
        }

        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);

        public override async Task Initialize()
        {
            await base.Initialize();
            await DataCall(DataService.GetMembership, MembershipLoaded);

            // The request is not awaited here, so the intro content loads while it runs.
            // IncomeDetailsLoaded stores its result in a field for Next to use.
            _incomeDetailsTask = BackgroundDataCall(DataService.GetRebateIncomeDetails, CancellationToken.None, IncomeDetailsLoaded);

            var result = await DataCall(ct => DataService.GetAppContent(ContentType.RebateDeclarationIntro, ct));
            RebateDeclarationIntroContent = result;
        }

        private Task MembershipLoaded(Models.Membership membership)
        {
            // Single means exactly one person on the membership; any other count, including zero,
            // is treated as not single.
            _model.IsSingle = membership.People.Count == 1;

            return Task.CompletedTask;
        }

        async Task Next()
        {
            // Waits for the background request started in Initialize before copying the stored
            // income details onto the data object.
            await _incomeDetailsTask;
            _model.IncomeDetails = _rebateDeclarationIncomeDetails;
            // The policy details step takes precedence, then Medicare details; when both settings
            // are off, the flow goes straight to the income screen.
            if (GlobalSettings.RebateSettings.ShowPolicyDetailsStep)
            {
                await _navigationService.Navigate<RebateDeclarationPolicyDetailsViewModel, RebateDeclarationData>(_model);
            }
            else if (GlobalSettings.RebateSettings.ShowMedicareDetailsBeforeIncomeTier)
            {
                await _navigationService.Navigate<RebateDeclarationMedicareViewModel, RebateDeclarationData>(_model);
            }
            else
            {
                await _navigationService.Navigate<RebateDeclarationIncomeViewModel, RebateDeclarationData>(_model);
            }
        }

        private void IncomeDetailsLoaded(RebateIncomeDetails rebateDeclarationIncomeDetails)
        {
            _rebateDeclarationIncomeDetails = rebateDeclarationIncomeDetails;
        }
    }
}
