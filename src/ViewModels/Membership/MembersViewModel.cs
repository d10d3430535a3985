/*
 * Shows the people covered by a membership and can jump straight into a dependant management
 * screen named by a deep-link request. Prepare stores the request, and LoadData fetches the
 * membership and add-person rules through DataCall, keeps only covered people in Members, and then
 * acts on the request. Initialize and each ViewAppearing start LoadData without awaiting it, so
 * they return before the data arrive. The two commands pair an analytics event name with
 * navigation to the add-person or dependant coverage screens, and AddPerson reuses the Membership
 * and AddPersonRules fields that LoadData filled.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.AddPeople;
using Fusion.MobileHealthFund.Core.ViewModels.Dependant;
using Fusion.MobileHealthFund.Core.ViewModels.Membership.AddPeople;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Services;
using Acr.UserDialogs;
using System;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership
{
    public class MembersViewModel : BaseViewModel<DependantManagementDeepLinkRequest>
    {
        readonly IMvxNavigationService _navigationService;
        readonly IAnalyticsService _analyticsService;
        /// <summary>
        /// Set by Prepare and cleared by LoadData just before it navigates, so one request opens
        /// its flow at most once even though LoadData runs again on every appearance.
        /// </summary>
        private DependantManagementDeepLinkRequest _dependantManagementDeepLinkRequest;
        public MembersViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title
        {
            get { return Resources.PeopleCovered; }
        }

        public override string Subtitle
        {
            get { return Resources.MemberDetails; }
        }

        public override string ScreenName
        {
            get { return "people_covered"; }
        }

        private IList<Person> _members;
        public IList<Person> Members
        {
            get { return _members; }
            private set
            {
                // List equality here is by reference, and LoadData builds a new list with ToList
                // each time, so every completed load raises the change.
                if (Equals(_members, value)) return;
                _members = value;
                RaisePropertyChanged(() => Members);
            }
        }

        /// <summary>
        /// The property builds a new command each time it is read, pairing the
        /// "manage_dependant_tapped" event with ViewDependantCoverage for the tapped person.
        /// </summary>
        public IMvxAsyncCommand<Person> ViewDependantCoverageCommand => new AnalyticsAsyncCommand<Person>(AnalyticsService,
            "manage_dependant_tapped",
            ViewDependantCoverage);

        public IMvxAsyncCommand AddPeopleCommand => new AnalyticsAsyncCommand(AnalyticsService,
            "add_people_tapped",
            AddPerson);

        /// <summary>
        /// Filled by LoadData; AddPerson passes on whatever value it holds at the time of the tap,
        /// including null if no load has finished.
        /// </summary>
        private AddPersonRules AddPersonRules;
        public string AddPeope;

        public override async Task Initialize()
        {
            await base.Initialize();
            LoadData();
        }

        public override void Prepare(DependantManagementDeepLinkRequest parameter)
        {
            _dependantManagementDeepLinkRequest = parameter;
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // IsBusy is true during the two-second delay in OpenDependantManagementFlow, so an
            // appearance in that window does not start another load.
            if (!IsBusy)
            {
                LoadData();
                Authentication.InvokeAuthenticatedChanged();
            }
        }

        Fusion.MobileHealthFund.Core.Models.Membership Membership;
        async Task LoadData()
        {
            // Kept in a field because AddPerson hands the same membership to the add-people flow.
            Membership = await DataCall(DataService.GetMembership);
            
            AddPersonRules = await DataCall(ct => DataService.GetAddPersonRules(ct));

            if (Membership?.People != null)
            {
                // People marked NotCovered are left out, so a deep link naming one of them finds
                // no match below.
                Members = Membership.People.Where(p => !p.NotCovered).ToList();

                if (_dependantManagementDeepLinkRequest != null && _dependantManagementDeepLinkRequest.PersonId != null)
                {
                    // PersonId has already been checked for null, so reading Value is valid. If no
                    // covered dependant matches, the request stays stored and is tried again on
                    // the next load.
                    var dependant = Members.FirstOrDefault(p => p.PersonId == _dependantManagementDeepLinkRequest.PersonId.Value);

                    if (dependant != null && dependant.IsDependant)
                    {
                        var flowType = _dependantManagementDeepLinkRequest.FlowType;
                        // Cleared before awaiting, so a load started while the flow is opening
                        // cannot open it a second time.
                        _dependantManagementDeepLinkRequest = null;
                        await OpenDependantManagementFlow(dependant, flowType);
                    }
                }
            }
        }

        async Task AddPerson()
        {
            // HasPartner starts false and only becomes true when a covered member is a partner;
            // people not covered are not counted.
            AddPeopleHelper _addPerson = new AddPeopleHelper
            {
                HasPartner = false,
                AddPersonRules = AddPersonRules,
                Membership = Membership
            };
            if (Members != null)
            {
                if (Members.Any(m=>m.IsPartner))
                {
                    _addPerson.HasPartner = true;
                }

            }
            await _navigationService.Navigate<RelationshipQuestionViewModel, (AddPeopleHelper, bool)>((_addPerson, true));
        }

        async Task ViewDependantCoverage(Person person)
        {
            await _navigationService.Navigate<DependantCoverageViewModel, Person>(person);
        }

        async Task OpenDependantManagementFlow(Person dependant, DependantManagementFlowType flowType)
        {
            IsBusy = true;
            // Holds IsBusy true for two seconds before navigating, which also blocks reloads from
            // ViewAppearing during that time.
            await Task.Delay(TimeSpan.FromSeconds(2));
            IsBusy = false;
            // The first matching branch wins. Browsing always lands on the coverage screen,
            // whatever the dependant's state.
            if (flowType == DependantManagementFlowType.Browsing)
            {
                await _navigationService.Navigate<DependantCoverageViewModel, Person>(dependant);
            }
            else if (dependant.IsDependantOverride == false && dependant.IsStudent == false && dependant.ShowCoverExpires)
            {
                // Reached when ShowCoverExpires is true and the dependant has neither an override
                // nor student status; this is the only branch besides the renewal branch that
                // offers the student declaration.
                if (flowType == DependantManagementFlowType.StudentDeclaration)
                {
                    await _navigationService.Navigate<Dependant.StudentDeclarationViewModel, Person>(dependant);
                }
                else if (flowType == DependantManagementFlowType.TransferCover)
                {
                    await _navigationService.Navigate<DependantTransferCoverInfoViewModel, Person>(dependant);
                }
                else if (flowType == DependantManagementFlowType.FamilyCover)
                {
                    await _navigationService.Navigate<DependantFamilyCoverDateViewModel, Person>(dependant);
                }
                else
                {
                    await _navigationService.Navigate<DependantCoverageViewModel, Person>(dependant);
                }
            }
            else if (dependant.IsDependantOverride && dependant.ShowCoverExpires)
            {
                // With an override and ShowCoverExpires, only TransferCover gets its own screen,
                // even for a student, since this test comes before the student one.
                if (flowType == DependantManagementFlowType.TransferCover)
                {
                    await _navigationService.Navigate<DependantTransferCoverInfoViewModel, Person>(dependant);
                }
                else
                {
                    await _navigationService.Navigate<DependantCoverageViewModel, Person>(dependant);
                }
            }
            else if (dependant.IsDependantOverride == false && dependant.IsStudent && dependant.ShowCoverExpires)
            {
                // A student without an override whose cover shows an expiry can only be sent to
                // transfer cover or coverage.
                if (flowType == DependantManagementFlowType.TransferCover)
                {
                    await _navigationService.Navigate<DependantTransferCoverInfoViewModel, Person>(dependant);
                }
                else
                {
                    await _navigationService.Navigate<DependantCoverageViewModel, Person>(dependant);
                }
            }
            else if (dependant.IsStudent && dependant.RequiresStudentDeclarationRenewal)
            {
                // The earlier branches cover every case where ShowCoverExpires is true, so this
                // one is reached only when it is false and a student renewal is due.
                if (flowType == DependantManagementFlowType.StudentDeclaration)
                {
                    await _navigationService.Navigate<Dependant.StudentDeclarationViewModel, Person>(dependant);
                }
                else if (flowType == DependantManagementFlowType.TransferCover)
                {
                    await _navigationService.Navigate<DependantTransferCoverInfoViewModel, Person>(dependant);
                }
                else if (flowType == DependantManagementFlowType.FamilyCover)
                {
                    // This branch requires IsStudent, so CoverStartDate is set to today's date.
                    var _famCover = new FamilyCoverDetails
                    {
                        Person = dependant,
                        CoverStartDate = dependant.IsStudent  == true ? DateTime.Today : dependant.DateChildCoverExpires
                    };
                    await _navigationService.Navigate<DependantFamilyCoverSummaryViewModel, FamilyCoverDetails>(_famCover);
                }
                else
                {
                    await _navigationService.Navigate<DependantCoverageViewModel, Person>(dependant);
                }
            }
            else
            {
                // For example, a non-student whose ShowCoverExpires is false always lands on the
                // coverage screen.
                await _navigationService.Navigate<DependantCoverageViewModel, Person>(dependant);
            }
        }
    }
}
