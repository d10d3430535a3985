/*
 * Shows the family cover details passed in through navigation and handles the submit action for
 * them. Submit does nothing unless a web form address is configured. When one is, Submit opens
 * that form in the browser and then starts an extended cover request in the background without
 * awaiting it. After a short pause it navigates to the success screen with the same person.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Fusion.MobileHealthFund.Core.Models;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels.Dependant
{
    public class AboutYAMViewModel : BaseViewModel<FamilyCoverDetails>
    {
        private readonly IMvxNavigationService _navigationService;
        private FamilyCoverDetails _familyCoverDetails;

        public AboutYAMViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        public override string Title
        {
            get
            {
                return Resources.AboutYAM;
            }
        }

        public override string ScreenName
        {
            get
            {
                return "dependant_family_cover";
            }
        }

        public override string BackButtonText
        {
            get => Resources.Back;
        }

        public FamilyCoverDetails FamilyCoverDetails
        {
            get => _familyCoverDetails;
            // Static Equals treats two nulls as equal, so assigning the same instance or null
            // again raises no change notification.
            private set
            {
                if (Equals(_familyCoverDetails, value))
                    return;
                _familyCoverDetails = value;
                RaisePropertyChanged();
            }
        }

        public IMvxAsyncCommand SubmitCommand
        {
            // Each read of the property builds a new command object.
            get { return new MvxAsyncCommand(Submit); }
        }

        public override void Prepare()
        {
            base.Prepare();
        }

        public override void Prepare(FamilyCoverDetails parameter)
        {
            // Submit dereferences FamilyCoverDetails.Person, so the caller must pass details that
            // include a person.
            FamilyCoverDetails = parameter;
        }

        private async Task Submit()
        {
            // If the address is null or empty, the command finishes without opening the browser,
            // submitting or navigating.
            if (!string.IsNullOrEmpty(GlobalSettings.DependantManagementSettings.WebFormForExtendedCoverUrl))
            {
                await Browser.OpenAsync(GlobalSettings.DependantManagementSettings.WebFormForExtendedCoverUrl);

                //Submit after navigation, without blocking
                BackgroundDataCall(
                    ct =>
                    {
                        // The start date falls back in order: the cover start date, then the
                        // person's cover expiry date, then today. For example, with no start date
                        // and an expiry date set, the expiry date is sent.
                        return DataService.SubmitExtendedCoverRequest(
                            FamilyCoverDetails.Person.PersonId,
                            new ExtendedCoverRequest
                            {
                                StartDate = (FamilyCoverDetails?.CoverStartDate ?? FamilyCoverDetails.Person.DateCoverExpires ?? DateTime.Today)
                            },
                            ct);
                    }
                );

                await Task.Delay(500);
                // The background request is not awaited, so this navigation can happen before the
                // request completes.
                await _navigationService.Navigate<DependantWebFormSuccessViewModel, Person>(FamilyCoverDetails.Person);
            }
        }
    }
}
