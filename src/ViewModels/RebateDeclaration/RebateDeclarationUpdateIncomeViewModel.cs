/*
 * Lets the user pick an income tier for a rebate declaration and hands the updated declaration
 * back to the caller. Prepare copies the tiers, disclaimer and income type out of the passed-in
 * RebateDeclarationData and marks any tier chosen earlier. Initialize then loads explanatory text
 * content. A tier chosen through SelectedTier or UpdateWithTierCommand feeds Update, which writes
 * the tier back into the same data object and closes with it, or sets ErrorText when nothing is
 * chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.RebateDeclaration
{
    public class RebateDeclarationUpdateIncomeViewModel : BaseViewModel<RebateDeclarationData, RebateDeclarationData>
    {
        private readonly IMvxNavigationService _navigationService;
        private RebateDeclarationData _model;
        private string _incomeType;

        public override string Title => Resources.UpdateIncomeTier;

        /// <summary>
        /// Inserts the lower-cased income type into the confirmation text, with an asterisk when a
        /// disclaimer is present; for example, income type "Single" with a disclaimer gives
        /// "single*". Without an income type it falls back to a generic prompt.
        /// </summary>
        public override string Subtitle
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_incomeType))
                {
                    return string.Format(Resources.PleaseConfirmYourItemIncome, string.IsNullOrWhiteSpace(Disclaimer) ? _incomeType.ToLower() : _incomeType.ToLower() + "*");
                }

                return Resources.PleaseConfirmYourIncome;
            }
        }

        public override string ScreenName { get; } = "rebate_declaration_update_income";

        private int? _selectedTier;
        public int? SelectedTier
        {
            get => _selectedTier;
            set
            {
                if (Equals(_selectedTier, value)) return;
                _selectedTier = value;
                // OnSelectedTierChanged runs before the change notification, so ErrorText from a
                // failed Update is already cleared when the view reacts to the new tier.
                OnSelectedTierChanged();
                RaisePropertyChanged(() => SelectedTier);
            }
        }

        private IList<RebateIncomeTier> _tiers;
        public IList<RebateIncomeTier> Tiers
        {
            get => _tiers;
            private set
            {
                if (Equals(_tiers, value)) return;
                _tiers = value;
                RaisePropertyChanged(() => Tiers);
            }
        }

        private string _disclaimer;
        public string Disclaimer
        {
            get => _disclaimer;
            private set
            {
                if (string.Equals(_disclaimer, value, StringComparison.Ordinal)) return;
                _disclaimer = value;
                // Subtitle depends on whether Disclaimer is blank, so its binding is refreshed as
                // well.
                RaisePropertyChanged(() => Subtitle);
                RaisePropertyChanged(() => Disclaimer);
            }
        }

        private TextContent _rebateDeclarationIncomeDetailsContent;
        public TextContent RebateDeclarationIncomeDetailsContent
        {
            get => _rebateDeclarationIncomeDetailsContent;
            private set
            {
                if (Equals(_rebateDeclarationIncomeDetailsContent, value)) return;
                _rebateDeclarationIncomeDetailsContent = value;
                RaisePropertyChanged(() => RebateDeclarationIncomeDetailsContent);
            }
        }

        public RebateDeclarationUpdateIncomeViewModel(IMvxNavigationService navigationService, IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = navigationService;
        }

        public override void Prepare(RebateDeclarationData parameter)
        {
            _model = parameter;
            // Tiers, Disclaimer and the income type stay unset when IncomeDetails is missing; the
            // block below still reads _model directly and allows Tiers to be unset.
            if (_model?.IncomeDetails != null)
            {
                Tiers = _model?.IncomeDetails?.Tiers;
                Disclaimer = _model?.IncomeDetails?.Disclaimer;
                _incomeType = _model?.IncomeDetails.IncomeType;
            }

            // Restores an earlier choice by setting IsSelected on the tier whose TierId matches,
            // so the list shows it; no other tier's flag is changed here.
            if (_model.SelectedIncomeTier.HasValue)
            {
                SelectedTier = _model.SelectedIncomeTier;
                var tier = Tiers?.FirstOrDefault(t => t.TierId == SelectedTier);
                if (tier != null)
                {
                    tier.IsSelected = true;
                }
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // DataCall hands the loaded text to ContentSuccess, or the exception to ContentError.
            await DataCall<TextContent>(ct =>
                {
                    return DataService.GetAppContent(ContentType.RebateDeclarationIncomeDetails, ct);
                },
                ContentSuccess,
                ContentError);
        }

        private Task ContentSuccess(TextContent content)
        {
            RebateDeclarationIncomeDetailsContent = content;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Completes without storing anything, so RebateDeclarationIncomeDetailsContent keeps its
        /// previous value, which is null on the first load.
        /// </summary>
        private Task ContentError(Exception e)
        {
            return Task.CompletedTask;
        }

        #region Commands

        public IMvxAsyncCommand UpdateCommand => new MvxAsyncCommand(Update);

        public IMvxAsyncCommand<int> UpdateWithTierCommand => new MvxAsyncCommand<int>(UpdateWithTier);

        /// <summary>
        /// Writes the chosen tier into the shared data object only when one is set, then closes
        /// returning that object; with no tier the model is left untouched and an error is shown
        /// instead.
        /// </summary>
        private async Task Update()
        {
            if (SelectedTier.HasValue)
            {
                ErrorText = string.Empty;
                _model.SelectedIncomeTier = SelectedTier;
                await Close(_model);
            }
            else
            {
                ErrorText = Resources.YouMustSelectAnIncome;
            }
        }

        /// <summary>
        /// Lets a tier row select and submit in one tap; the setter clears ErrorText before Update
        /// checks the value.
        /// </summary>
        private async Task UpdateWithTier(int tier)
        {
            SelectedTier = tier;
            await Update();
        }
        #endregion

        /// <summary>
        /// ErrorText is only cleared here and never set, so clearing the selection leaves any
        /// current message as it is.
        /// </summary>
        public void OnSelectedTierChanged()
        {
            if (SelectedTier.HasValue)
            {
                ErrorText = "";
            }
        }
    }
}
