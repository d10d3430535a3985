/*
 * Collects the previous health fund name and member number for one person in the add-people flow.
 * Prepare must run first: it takes the shared helper and a UUID, picks the matching person out of
 * the helper's list and builds the subtitle from their given name. Initialize then loads the
 * health funds through the data service and hands them to that person, both as name-only
 * selectable items and as the full list. NextCommand checks that the fund text and member number
 * are filled in, shows "required" messages for any that are empty, and moves on to the summary
 * screen only when both are present, passing the same helper along.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.AddPeople;
using Fusion.MobileHealthFund.Core.Services;

using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

#endregion

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership.AddPeople
{
    public class PreviousHealthFundDetailsViewModel : BaseViewModel<(AddPeopleHelper addPeopleHelper, string viewModelUUID)>
    {
        #region Fields

        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;

        #endregion Fields

        #region Properties
        /// <summary>
        /// Set once in Prepare without a change notification, so Subtitle shows the value built
        /// there.
        /// </summary>
        private string DynamicSubTitle;

        /// <summary>
        /// Backing field for NewPerson, which is the list entry whose ViewModelUUID matched the
        /// UUID given to Prepare.
        /// </summary>
        AddMembershipPeoplePerson _newPerson;
        IList<AddMembershipPeoplePerson> ListOfPerson;
        AddPeopleHelper AddPeopleHelper;
        /// <summary>
        /// Filled by LoadData during Initialize and read straight afterwards to build the person's
        /// fund lists.
        /// </summary>
        IList<HealthFund> HealthFunds;
        string ViewModelUUID;

        public override string Title => Resources.AddPeople;

        public override string Subtitle
        {
            get { return DynamicSubTitle; }
        }

        public override bool CanAccess => false;

        /// <summary>
        /// Every read of this property builds a new command wrapping Next.
        /// </summary>
        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);

        public AddMembershipPeoplePerson NewPerson
        {
            get { return _newPerson; }
            set
            {
                // Equals with the person's own equality stops the change event from firing again
                // when the same person is assigned.
                if (Equals(_newPerson, value))
                    return;

                _newPerson = value;
                base.RaisePropertyChanged(() => NewPerson);
            }
        }

        string _previousFundNameErrorMessage;
        public string PreviousFundNameErrorMessage
        {
            get { return _previousFundNameErrorMessage; }
            set
            {
                // String == compares contents, so setting the same message twice raises only one
                // change event.
                if (_previousFundNameErrorMessage == value)
                    return;

                _previousFundNameErrorMessage = value;
                base.RaisePropertyChanged(() => PreviousFundNameErrorMessage);
            }
        }

        string _memberNumberErrorMessage;
        public string MemberNumberErrorMessage
        {
            get { return _memberNumberErrorMessage; }
            set
            {
                if (_memberNumberErrorMessage == value)
                    return;

                _memberNumberErrorMessage = value;
                base.RaisePropertyChanged(() => MemberNumberErrorMessage);
            }
        }

        string _coverNameErrorMessage;
        public string CoverNameErrorMessage
        {
            get { return _coverNameErrorMessage; }
            set
            {
                if (_coverNameErrorMessage == value)
                    return;

                _coverNameErrorMessage = value;
                base.RaisePropertyChanged(() => CoverNameErrorMessage);
            }
        }
        #endregion Properties

        #region Constructors

        public PreviousHealthFundDetailsViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        #endregion Constructors

        public override void Prepare((AddPeopleHelper addPeopleHelper, string viewModelUUID) parameter)
        {
            AddPeopleHelper = parameter.addPeopleHelper;
            ListOfPerson = AddPeopleHelper.ListOfPerson;
            ViewModelUUID = parameter.viewModelUUID;
            // First takes the earliest person whose ViewModelUUID equals the given one and throws
            // if there is none, so the person must already be in the list with this UUID.
            NewPerson = ListOfPerson.Where(lp => lp.ViewModelUUID == ViewModelUUID).First();
            // For a given name of Sam, this yields "Sam's previous health fund details".
            DynamicSubTitle = NewPerson.GivenName + "'s previous health fund details";
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            await this.DataCall(LoadData);

            // Each fund becomes a SelectableItem that carries only its Name, cast to
            // ISelectableItem; the full fund objects are kept next to it in AllHealthFunds.
            NewPerson.SelectableHealthFunds = HealthFunds.Select(i => new SelectableItem { Name = i.Name } as ISelectableItem).ToList();
            NewPerson.AllHealthFunds = HealthFunds;
        }

        #region Methods


        private async Task LoadData(CancellationToken cancellationToken)
        {
            var response = await this.DataCall(ct => DataService.GetHealthFunds(ct));
            HealthFunds = response;
        }

        private async Task Next()
        {
            // When validation fails nothing navigates, and the messages set by Validate stay on
            // screen.
            if (Validate())
            {
                await _navigationService.Navigate<SummaryOfNewPersonViewModel, AddPeopleHelper>(AddPeopleHelper);
            }
        }


        private bool Validate()
        {
            // Both fields are always checked, so a single tap flags every empty field instead of
            // stopping at the first one. An empty string clears any error left from an earlier
            // try.
            var isValid = true;

            if (string.IsNullOrEmpty(NewPerson.PreviousHealthFundText))
            {
                isValid = false;
                PreviousFundNameErrorMessage = Resources.Required;
            }
            else
            {
                PreviousFundNameErrorMessage = string.Empty;
            }

            if (string.IsNullOrEmpty(NewPerson.PreviousHealthFundMemberNumber))
            {
                isValid = false;
                MemberNumberErrorMessage = Resources.Required;
            }
            else
            {
                MemberNumberErrorMessage = string.Empty;
            }

            return isValid;
        }
        #endregion Methods
    }
}
