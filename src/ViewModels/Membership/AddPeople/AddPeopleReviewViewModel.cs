/*
 * Drives the review-and-confirm step of adding people to a membership. Prepare receives an
 * AddPeopleHelper and copies its person list and card requesters into bindable properties;
 * Initialize then runs LoadData, which requests a review of the resulting cover changes and the
 * page's info text. Next submits the same people once the declaration is accepted. It then turns
 * the reply into success flags, title and subtitle text, and an optional arrears message for the
 * view. Because MvvmCross calls Prepare before Initialize, ListOfPerson is already set when
 * LoadData builds its request. Next only submits after that review has produced a response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.AddPeople;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership.AddPeople
{
    /// <summary>
    /// View model for the review screen, parameterised by the AddPeopleHelper passed in on
    /// navigation.
    /// </summary>
    public class AddPeopleReviewViewModel : BaseViewModel<AddPeopleHelper>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;

        public override string Title => Resources.AddPeople;
        public override string Subtitle => Resources.ReviewYourUpdatedCover;
        public override bool CanAccess => false;
            
        /// <summary>
        /// Each read of the property builds a new MvxAsyncCommand around Next, so a binding gets a
        /// fresh command instance every time it reads the property.
        /// </summary>
        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);

        public IMvxAsyncCommand ExitCommand => new MvxAsyncCommand(ExitTapped);
        public IMvxAsyncCommand BackToPeopleCoveredCommand => new MvxAsyncCommand(BackToPeopleCovered);

        private IList<AddMembershipPeoplePerson> listOfPerson;
        public IList<AddMembershipPeoplePerson> ListOfPerson
        {
            get => listOfPerson;
            // Private setter; only Prepare assigns the list.
            private set
            {
                // Lists compare by reference here, so assigning the same instance again, even
                // after changing its contents, raises no notifications.
                if (Equals(listOfPerson, value)) return;
                listOfPerson = value;
                // ShouldShowNonDependantWarning is computed from this list, so it is notified
                // alongside it to keep the warning in step.
                RaisePropertyChanged(() => ShouldShowNonDependantWarning);
                RaisePropertyChanged(() => ListOfPerson);
            }
        }

        private AddPeopleHelper AddPeopleHelper;

        private bool hasAcceptedTerm;
        public bool HasAcceptedTerm
        {
            get => hasAcceptedTerm;
            set
            {
                if (hasAcceptedTerm == value) return;
                hasAcceptedTerm = value;
                RaisePropertyChanged(() => HasAcceptedTerm);
            }
        }

        private bool successUpdated;
        public bool SuccessUpdated
        {
            get => successUpdated;
            set
            {
                if (successUpdated == value) return;
                successUpdated = value;
                RaisePropertyChanged(() => SuccessUpdated);
            }
        }

        private bool successAndDelayed;
        public bool SuccessAndDelayed
        {
            get => successAndDelayed;
            set
            {
                if (successAndDelayed == value) return;
                successAndDelayed = value;
                RaisePropertyChanged(() => SuccessAndDelayed);
            }
        }

        private string successTitle;
        public string SuccessTitle
        {
            get => successTitle;
            set
            {
                if (string.Equals(successTitle, value, StringComparison.Ordinal))
                    return;

                successTitle = value;
                RaisePropertyChanged(() => SuccessTitle);
            }
        }

        private string successSubTitle;
        public string SuccessSubTitle
        {
            get => successSubTitle;
            set
            {
                if (string.Equals(successSubTitle, value, StringComparison.Ordinal))
                    return;

                successSubTitle = value;
                RaisePropertyChanged(() => SuccessSubTitle);
            }
        }

        private string arrearText;
        public string ArrearText
        {
            get => arrearText;
            set
            {
                if (string.Equals(arrearText, value, StringComparison.Ordinal))
                    return;

                arrearText = value;
                RaisePropertyChanged(() => ArrearText);
            }
        }
        /// <summary>
        /// Plain field with no change notification; it stays 0 until a successful submission
        /// reports arrears.
        /// </summary>
        public double IsArrearAmount;
            
        private List<(int id, string name)> membersRequestingCards;
        public List<(int id, string name)> MembersRequestingCards
        {
            get => membersRequestingCards;
            set
            {
                if (Equals(membersRequestingCards, value))
                    return;
                
                membersRequestingCards = value;
                RaisePropertyChanged(() => MembersRequestingCards);
            }
        }
            
        /// <summary>
        /// Starts as an empty list, so the Count check in Next works even if nothing ever assigns
        /// it.
        /// </summary>
        private List<int> membersRequestingCardsRequest = new List<int>();
        public List<int> MembersRequestingCardsRequest
        {
            get => membersRequestingCardsRequest;
            set
            {
                if (Equals(membersRequestingCardsRequest, value))
                    return;
                
                membersRequestingCardsRequest = value;
                RaisePropertyChanged(() => MembersRequestingCardsRequest);
            }
        }

        private bool allMembersHasMedicare;
        public bool AllMembersHasMedicare
        {
            get => allMembersHasMedicare;
            set
            {
                if (allMembersHasMedicare == value) return;
                allMembersHasMedicare = value;
                RaisePropertyChanged(() => AllMembersHasMedicare);
            }
        }
        private AddMembershipPeopleReviewResponse AddMembershipPeopleReviewResponse;
        /// <summary>
        /// Public field rather than a notifying property; it is replaced wholesale when the review
        /// response arrives.
        /// </summary>
        public List<AddMembershipPeopleCoverDetail> CoverChanges = new List<AddMembershipPeopleCoverDetail>();

        private TextContent content;
        public TextContent Content
        {
            get => content;
            private set
            {
                if (Equals(content, value))
                    return;

                content = value;
                RaisePropertyChanged(() => Content);
            }
        }

        public AddPeopleReviewViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // LoadData depends on ListOfPerson, which Prepare has already filled by this point.
            await DataCall(LoadData);
        }

        public override void Prepare(AddPeopleHelper parameter)
        {
            // Keeps the whole helper; only its person list and card requesters are copied into
            // properties here.
            AddPeopleHelper = parameter;
            ListOfPerson = AddPeopleHelper.ListOfPerson;
            MembersRequestingCards = AddPeopleHelper.MembersRequestingCards;
            
            // The primary button reads as an update-cover action on this screen.
            NextButtonText = Resources.UpdateCover;
        }

        private async Task LoadData(CancellationToken cancellationToken)
        {
            // The people are copied into a new list, so the request does not share the instance
            // bound to the view.
            var request = new AddMembershipPeopleRequest
            {    
                People = new List<AddMembershipPeoplePerson>(ListOfPerson)
            };

            // Stored for Next, which refuses to submit while this is still null.
            AddMembershipPeopleReviewResponse = await DataCall(ct => DataService.ReviewAddPeople(request, ct));
            CoverChanges = AddMembershipPeopleReviewResponse.CoverChanges;

            Content = await DataCall(ct => DataService.GetAppContent(ContentType.AddPersonReviewInfo, ct));
        }

        /// <summary>
        /// Example: a list holding one SpouseOrPartner entry and two other people gives true; a
        /// list with no SpouseOrPartner entry gives false.
        /// </summary>
        public bool ShouldShowNonDependantWarning => ListOfPerson.Any(p => p.AddPeopleType == AddPeopleType.SpouseOrPartner);
                
        private async Task Next()
        {
            // Without the declaration, the view gets an error message and nothing is sent.
            if (!HasAcceptedTerm)
            {
                ErrorText = Resources.AddPeopleNoDeclarationErrorMessage;
                return;
            }

            // The declaration check is already settled above. In practice this requires the review
            // response to be loaded; if it is null, Next does nothing and leaves ErrorText as it
            // was.
            if (HasAcceptedTerm && AddMembershipPeopleReviewResponse != null)
            {
                // Clears any earlier declaration error before submitting.
                ErrorText = "";

                var request = new AddMembershipPeopleRequest
                {
                    People = ListOfPerson.ToList(),
                    TermsAccepted = true,
                    AllMembersHasMedicare = AllMembersHasMedicare
                };
                
                // The card list is attached only when it has entries. Otherwise the request's
                // MembersRequestingCards keeps whatever value the model gives it by default.
                if (MembersRequestingCardsRequest.Count() > 0)
                {
                    request.MembersRequestingCards = MembersRequestingCardsRequest;
                }
                    
                var response = await DataCall(ct => DataService.AddPeople(request, ct));
                // A reply that is not successful changes none of the success or arrears
                // properties.
                if (response.IsSuccess)
                {
                    SuccessUpdated = true;
                    
                    // A delayed update gets "request received, will be actioned" wording; an
                    // immediate one gets "successfully added" wording.
                    if (response.DelayedUpdate)
                    {
                        SuccessAndDelayed = true;
                        SuccessTitle = Resources.TheRequestAddNewPeopleToYourPolicyHasBeenSuccessfullyReceived;
                        SuccessSubTitle = Resources.AddPeopleYourRequestWillBeActioned;
                    }
                    else
                    {
                        SuccessTitle = Resources.NewPeopleHaveBeenSuccessfullyAddedToYourPolicy;
                        SuccessSubTitle = Resources.NewPeopleHaveBeenSuccessfullyAddedToYourPolicyText;
                    }
                    
                    // Arrears are optional in the reply. For example, a value of 12.5 is stored as
                    // 12.5 and formatted as "12.50" into the alert message.
                    if (response.ArrearsAmount != null)
                    {
                        IsArrearAmount = response.ArrearsAmount.Value;
                        ArrearText = string.Format(Resources.AddPeopleInArrearAlertMessage, IsArrearAmount.ToString("0.00"));
                    }
                }
            }
        }
            
        /// <summary>
        /// Builds one presentation hint that names each earlier view model of the add-people flow.
        /// A single ChangePresentation call then asks the presenter to close them all together.
        /// </summary>
        private void ClosePreviousPages()
        {
            var closePresentationHint = new CloseViewModelsPresentationHint();
            
            closePresentationHint.ViewModelTypes.Add(typeof(DependantDetailViewModel));
            closePresentationHint.ViewModelTypes.Add(typeof(MedicareDetailsViewModel));
            closePresentationHint.ViewModelTypes.Add(typeof(NewBornDetailViewModel));
            closePresentationHint.ViewModelTypes.Add(typeof(PreviousHealthFundDetailsViewModel));
            closePresentationHint.ViewModelTypes.Add(typeof(RelationshipQuestionViewModel));
            closePresentationHint.ViewModelTypes.Add(typeof(SpousePartnerViewModel));
            closePresentationHint.ViewModelTypes.Add(typeof(StudentDeclarationViewModel));
            closePresentationHint.ViewModelTypes.Add(typeof(SummaryOfNewPersonViewModel));
            
            _navigationService.ChangePresentation(closePresentationHint);
        }
        
        private async Task ExitTapped()
        {
            // Closes only this review screen through the navigation service.
            await _navigationService.Close(this);
        }
        
        private async Task BackToPeopleCovered()
        {
            // Navigates to the members list so the user can see the updated set of people covered.
            await _navigationService.Navigate<MembersViewModel>();
        }
    }
}
