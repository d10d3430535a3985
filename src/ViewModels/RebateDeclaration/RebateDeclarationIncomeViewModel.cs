/*
 * Runs the income-tier step of the rebate declaration flow. Prepare receives the shared
 * RebateDeclarationData from the previous screen, fills the tier list, disclaimer and income type
 * from its IncomeDetails, and preselects a tier. Initialize then loads a text content block for
 * the screen and ignores any failure. On continue, the chosen tier is written back into the same
 * data object, which is passed to the your-details or Medicare screen depending on the rebate
 * settings. Without a tier, an error text is shown instead. Prepare must run before Steps or Next,
 * because both read _model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.RebateDeclaration
{
    public class RebateDeclarationIncomeViewModel : BaseViewModel<RebateDeclarationData>
    {
        private readonly IMvxNavigationService _navigationService;
        private RebateDeclarationData _model;
        private string _incomeType;
        private int? _selectedTier;
        private IList<RebateIncomeTier> _tiers;
        private string _disclaimer;
        private TextContent _rebateDeclarationIncomeDetailsContent;

        public override string Title => Resources.RebateDeclaration;

        /// <summary>
        /// When an income type is known, it is lowercased and inserted into the formatted prompt,
        /// with an asterisk added if a disclaimer exists; for example "Taxable" with a disclaimer
        /// becomes "taxable*". Otherwise the generic prompt is used.
        /// </summary>
        public override string Subtitle =>
            !string.IsNullOrWhiteSpace(_incomeType)
                ? string.Format(Resources.PleaseConfirmYourItemIncome, string.IsNullOrWhiteSpace(Disclaimer) ? _incomeType.ToLower() : _incomeType.ToLower() + "*")
                : Resources.PleaseConfirmYourIncome;

        public override string ScreenName => "rebate_declaration_income";

        public override string[] Steps => StepsHelper.RebateDeclaration(_model.IsSingle, GlobalSettings.RebateSettings.ShowPolicyDetailsStep, GlobalSettings.RebateSettings.ShowMedicareDetailsBeforeIncomeTier);

        /// <summary>
        /// The step number counts the optional steps before this one: start at 2, add 1 if Medicare
        /// details come first, and add 1 if the policy details step is shown. Both settings on
        /// gives 4, and both off gives 2.
        /// </summary>
        public override int CurrentStep
        {
            get
            {
                if (!GlobalSettings.RebateSettings.ShowMedicareDetailsBeforeIncomeTier)
                {
                    if (!GlobalSettings.RebateSettings.ShowPolicyDetailsStep)
                    {
                        return 2;
                    }

                    return 3;
                }
                else
                {
                    if (!GlobalSettings.RebateSettings.ShowPolicyDetailsStep)
                    {
                        return 3;
                    }

                    return 4;
                }
            }
        }

        public int? SelectedTier
        {
            get => _selectedTier;
            // Assigning the current value does nothing. A new value first runs
            // OnSelectedTierChanged, which may clear the error text, and then notifies the view.
            set
            {
                if (_selectedTier == value)
                {
                    return;
                }

                _selectedTier = value;
                OnSelectedTierChanged();
                RaisePropertyChanged(() => SelectedTier);
            }
        }

        public IList<RebateIncomeTier> Tiers
        {
            get => _tiers;
            private set
            {
                if (Equals(_tiers, value))
                {
                    return;
                }

                _tiers = value;
                RaisePropertyChanged(() => Tiers);
            }
        }

        public string Disclaimer
        {
            get => _disclaimer;
            private set
            {
                if (string.Equals(_disclaimer, value))
                {
                    return;
                }

                _disclaimer = value;
                // Subtitle depends on whether a disclaimer exists, because that adds the asterisk,
                // so it is raised along with Disclaimer.
                RaisePropertyChanged(() => Subtitle);
                RaisePropertyChanged(() => Disclaimer);
            }
        }

        public TextContent RebateDeclarationIncomeDetailsContent
        {
            get => _rebateDeclarationIncomeDetailsContent;
            private set
            {
                if (Equals(_rebateDeclarationIncomeDetailsContent, value))
                {
                    return;
                }

                _rebateDeclarationIncomeDetailsContent = value;
                RaisePropertyChanged(() => RebateDeclarationIncomeDetailsContent);
            }
        }

        public RebateDeclarationIncomeViewModel(IMvxNavigationService navigationService, IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = navigationService;
        }

        public override void Prepare(RebateDeclarationData parameter)
        {
            _model = parameter;
            // Tiers, Disclaimer and the income type are only assigned when income details exist;
            // otherwise they keep their previous values.
            if (_model?.IncomeDetails != null)
            {
                Tiers = _model?.IncomeDetails?.Tiers;
                Disclaimer = _model?.IncomeDetails?.Disclaimer;
                _incomeType = _model?.IncomeDetails.IncomeType;
            }

            // A tier already stored on the data object, such as one chosen earlier in this flow,
            // takes precedence over the current tier reported in the income details.
            SelectedTier = _model?.SelectedIncomeTier != null ? _model.SelectedIncomeTier : _model?.IncomeDetails?.CurrentTier;
            if (SelectedTier.HasValue)
            {
                // The tier whose id matches is flagged so the list shows it as selected; if no
                // tier has that id, nothing is flagged.
                var selectedIncomeTier = Tiers.FirstOrDefault(t => t.TierId == SelectedTier);
                if (selectedIncomeTier != null)
                {
                    selectedIncomeTier.IsSelected = true;
                }
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // The error callback does nothing, so on failure RebateDeclarationIncomeDetailsContent
            // stays unset and the screen remains usable.
            await DataCall(ct => DataService.GetAppContent(ContentType.RebateDeclarationIncomeDetails, ct), ContentSuccess, ContentError);
        }

        private Task ContentSuccess(TextContent content)
        {
            RebateDeclarationIncomeDetailsContent = content;
            return Task.CompletedTask;
        }

        private Task ContentError(System.Exception e)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Each read of this property builds a new command instance.
        /// </summary>
        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);

        public IMvxAsyncCommand<int> NextWithTierCommand => new MvxAsyncCommand<int>(NextWithTier);

        async Task Next()
        {
            if (SelectedTier.HasValue)
            {
                ErrorText = string.Empty;
                // Storing the tier on the shared data object lets later screens see it, and
                // Prepare preselects it if this data returns here.
                _model.SelectedIncomeTier = SelectedTier;

                // If Medicare details were already shown before this step, the flow moves on to
                // your details; otherwise the Medicare screen comes next.
                if (GlobalSettings.RebateSettings.ShowMedicareDetailsBeforeIncomeTier)
                {
                    await _navigationService.Navigate<RebateDeclarationYourDetailsViewModel, RebateDeclarationData>(_model);
                }
                else
                {

                    await _navigationService.Navigate<RebateDeclarationMedicareViewModel, RebateDeclarationData>(_model);
                }
            }
            else
            {
                ErrorText = Resources.YouMustSelectAnIncome;
            }
        }

        /// <summary>
        /// Lets a tier tap select and continue in one action. Setting SelectedTier first clears the
        /// error, then Next validates it.
        /// </summary>
        private async Task NextWithTier(int tier)
        {
            SelectedTier = tier;
            await Next();
        }

        /// <summary>
        /// The error is cleared only when a tier is set; clearing the selection leaves any existing
        /// error text as it is.
        /// </summary>
        public void OnSelectedTierChanged()
        {
            if(SelectedTier != null)
            {
                ErrorText = "";
            }
        }
    }
}
