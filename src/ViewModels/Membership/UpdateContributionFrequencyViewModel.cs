/*
 * Lets a member choose a new contribution frequency and shows what that frequency would cost
 * before saving it. Prepare takes the valid frequencies, current frequency and current amount from
 * the parameter and seeds the selection. Each later change of SelectedFrequency starts
 * CalculateAmount, which restores the known amount or asks DataService for a new one.
 * UpdateCommand saves the chosen frequency and closes the screen, returning the shown amount and
 * frequency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership
{
    public class UpdateContributionFrequencyViewModel : BaseViewModel<UpdateContributionFrequencyModel, UpdateContributionFrequencyModel>
    {
        private IMvxNavigationService _navigationService;
        private IAnalyticsService _analyticsService;
        /// <summary>
        /// _currentFrequency and _currentContributionAmount hold the values the screen opened with;
        /// reselecting that frequency shows the stored amount without a service call.
        /// </summary>
        private ContributionFrequency _currentFrequency;
        private decimal _currentContributionAmount;
        /// <summary>
        /// Latest recalculation started; a null value means the opening frequency is selected and
        /// no response is awaited.
        /// </summary>
        private Task<ContributionAmountResponse> _calculateAmountTask;

        public UpdateContributionFrequencyViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }


        public override string Title => Resources.UpdateContributionFrequency;

        public override string ScreenName => "update_contribution_frequency";


        private IDictionary<ContributionFrequency, string> _frequencies;
        public IDictionary<ContributionFrequency, string> Frequencies
        {
            get { return _frequencies; }
            private set
            {
                if (Equals(_frequencies, value))
                    return;

                _frequencies = value;
                RaisePropertyChanged(() => Frequencies);
            }
        }

        private KeyValuePair<ContributionFrequency, string> _selectedFrequency;
        public KeyValuePair<ContributionFrequency, string> SelectedFrequency
        {
            get { return _selectedFrequency; }
            set
            {
                if (EqualityComparer<KeyValuePair<ContributionFrequency, string>>.Default.Equals(_selectedFrequency, value))
                    return;

                _selectedFrequency = value;
                // CalculateAmount runs synchronously up to its first await, so
                // IsCalculatedAmountBusy is already true when the selection change is raised.
                OnSelectedFrequencyChanged();
                RaisePropertyChanged(() => SelectedFrequency);
            }
        }

        private decimal _calculatedAmount;
        public decimal CalculatedAmount
        {
            get { return _calculatedAmount; }
            set
            {
                if (decimal.Equals(_calculatedAmount, value))
                    return;

                _calculatedAmount = value;
                RaisePropertyChanged(() => CalculatedAmount);
            }
        }

        private bool _isCalculatedAmountBusy;
        public bool IsCalculatedAmountBusy
        {
            get { return _isCalculatedAmountBusy; }
            set
            {
                if (_isCalculatedAmountBusy == value)
                    return;

                _isCalculatedAmountBusy = value;
                RaisePropertyChanged(() => IsCalculatedAmountBusy);
            }
        }

        public IMvxAsyncCommand UpdateCommand => new MvxAsyncCommand(Update);


        public override void Prepare(UpdateContributionFrequencyModel parameter)
        {
            // Each valid frequency maps to its description for display; a null parameter or null
            // list leaves Frequencies null, and the screen closes with no result.
            Frequencies = parameter?.ValidContributionFrequencies?.ToDictionary(f => f, f => f.GetDescription());

            if (Frequencies == null)
            {
                Close(null);
                return;
            }

            _currentFrequency = parameter.Frequency;
            _currentContributionAmount = parameter.Amount;

            // The opening frequency must be among the valid ones, since First throws when no key
            // matches.
            SelectedFrequency = Frequencies.First(f => f.Key == _currentFrequency);
            CalculatedAmount = _currentContributionAmount;
        }

        async Task Update()
        {
            // Only the frequency is sent; UpdateSuccess is passed to DataCall as the follow-up
            // that closes the screen.
            await DataCall(async (ct) => await DataService.UpdateContributionFrequency(new UpdateContributionFrequencyRequest { Frequency = SelectedFrequency.Key }, ct), UpdateSuccess);
        }

        async Task UpdateSuccess()
        {
            // The returned amount is whatever CalculatedAmount shows at this moment.
            await Close(new UpdateContributionFrequencyModel
            {
                Amount = CalculatedAmount,
                Frequency = SelectedFrequency.Key
            });
        }

        private void OnSelectedFrequencyChanged()
        {
            CalculateAmount();
        }

        async Task CalculateAmount()
        {
            // Example: opening at monthly, choosing weekly, then monthly again clears the task
            // here, so the weekly response, when it arrives, no longer matches
            // _calculateAmountTask and is dropped.
            if (SelectedFrequency.Key == _currentFrequency)
            {
                _calculateAmountTask = null;
                CalculatedAmount = _currentContributionAmount;
                IsCalculatedAmountBusy = false;
            }
            else
            {
                IsCalculatedAmountBusy = true;


                // setBusy is false so IsCalculatedAmountBusy, not a full loading overlay, marks the
                // recalculation.
                _calculateAmountTask = DataCall<ContributionAmountResponse>(async (ct) => await DataService.CalculateContributionAmount(new ContributionAmountRequest { Frequency = SelectedFrequency.Key }, ct), setBusy: false);
                // The local copy keeps this call's own task, because a newer selection may replace
                // the field during the await.
                var pendingTask = _calculateAmountTask;
                var calcResponse = await pendingTask;
                // If several selections overlap, only the response for the latest selection sets
                // the amount.
                if (pendingTask != _calculateAmountTask)
                    return;
                CalculatedAmount = calcResponse.Amount;
                // When a response is dropped, busy stays true until the newest request finishes or
                // the opening frequency is reselected.
                IsCalculatedAmountBusy = false;
            }
        }
    }
}
