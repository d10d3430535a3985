/*
 * Asks how a new person relates to the member and sends the user to the matching detail screen.
 * Prepare takes the shared helper and a back-text flag. It offers newborn child and dependant, and
 * adds spouse or partner only when the helper reports no partner and the person list holds none.
 * It also fills in the dependant explanation text using the configured student end age.
 * NextCommand makes sure the helper has a person list, then navigates to the newborn, dependant or
 * spouse/partner details screen for the chosen type, always passing the helper with a null UUID.
 * ExitCommand closes this screen.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.AddPeople;
using Fusion.MobileHealthFund.Core.Services;

using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership.AddPeople
{
    public class RelationshipQuestionViewModel : BaseViewModel<(AddPeopleHelper addPeopleHelper, bool useBackText)>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// Holds the enum's default value until the bound view sets a choice.
        /// </summary>
        AddPeopleType _selectedType;
        AddPeopleType[] _relationships;
        IList<AddMembershipPeoplePerson> ListOfPerson;
        AddPeopleHelper AddPeopleHelper;
        bool _useBackText;
        string _addPersonDependentText;

        public override string Title => Resources.AddPeople;

        public override string Subtitle => Resources.WhatYourRelationship;

        public override bool CanAccess => false;

        /// <summary>
        /// Every read of either command property builds a new command.
        /// </summary>
        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);
        public IMvxAsyncCommand ExitCommand => new MvxAsyncCommand(ExitTapped);

        public AddPeopleType SelectedType
        {
            get { return _selectedType; }
            set
            {
                if (_selectedType == value)
                    return;

                _selectedType = value;
                RaisePropertyChanged(() => SelectedType);
            }
        }

        public AddPeopleType[] Relationships
        {
            get { return _relationships; }
            set
            {
                // Equals on arrays compares references, so a new array with the same items still
                // raises the change event.
                if (Equals(_relationships, value))
                    return;

                _relationships = value;
                RaisePropertyChanged(() => Relationships);
            }
        }

        public bool UseBackText
        {
            get { return _useBackText; }
            set
            {
                if (_useBackText == value)
                    return;

                _useBackText = value;
                RaisePropertyChanged(() => UseBackText);
            }
        }

        public string AddPersonDependentText
        {
            get { return _addPersonDependentText; }
            set
            {
                if (_addPersonDependentText == value)
                    return;

                _addPersonDependentText = value;
                RaisePropertyChanged(() => AddPersonDependentText);
            }
        }


        public RelationshipQuestionViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }


        public override void Prepare((AddPeopleHelper addPeopleHelper, bool useBackText) parameter)
        {
            ListOfPerson = parameter.addPeopleHelper.ListOfPerson;
            AddPeopleHelper = parameter.addPeopleHelper;
            UseBackText = parameter.useBackText;

            // The && binds tighter than ||, so this reads as HasPartner, or else a non-null list
            // containing a spouse or partner. A null list with HasPartner false therefore gives
            // all three options.
            if (parameter.addPeopleHelper.HasPartner || ListOfPerson != null && ListOfPerson.Any(p => p.AddPeopleType == AddPeopleType.SpouseOrPartner))
            {
                // Spouse or partner is left out here because one already exists, so this screen
                // cannot add a second.
                Relationships = new AddPeopleType[]
                {
                    AddPeopleType.NewbornChild,
                    AddPeopleType.Dependant
                };
            }
            else
            {
                Relationships = new AddPeopleType[]
                {
                    AddPeopleType.NewbornChild,
                    AddPeopleType.Dependant,
                    AddPeopleType.SpouseOrPartner
                };
            }

            // StudentEndAge from the global dependant settings fills the format placeholder of the
            // resource text.
            AddPersonDependentText = string.Format(Resources.AddPersonDependentText, GlobalSettings.DependantManagementSettings.StudentEndAge);
        }


        private async Task Next()
        {
            // The new list is stored back on the helper, so the following screens and this one
            // share one list object instead of finding null.
            if (ListOfPerson == null)
            {
                ListOfPerson = new List<AddMembershipPeoplePerson>();
                AddPeopleHelper.ListOfPerson = ListOfPerson;
            }

            // The switch has no default branch, so any other SelectedType value navigates nowhere.
            switch (SelectedType)
            {
                case AddPeopleType.NewbornChild:
                    // All three branches pass the same helper with a null viewModelUUID, in named
                    // or positional tuple form.
                    await _navigationService.Navigate<NewBornDetailViewModel, (AddPeopleHelper addPeopleHelper, string viewModelUUID)>((AddPeopleHelper, viewModelUUID: null));
                    break;
                case AddPeopleType.Dependant:
                    await _navigationService.Navigate<DependantDetailViewModel, (AddPeopleHelper addPeopleHelper, string viewModelUUID)>((AddPeopleHelper, null));
                    break;
                case AddPeopleType.SpouseOrPartner:
                    await _navigationService.Navigate<SpousePartnerViewModel, (AddPeopleHelper addPeopleHelper, string viewModelUUID)>((AddPeopleHelper, null));
                    break;
            }
        }

        private async Task ExitTapped()
        {
            // Closes only this view model and does not navigate anywhere else.
            await _navigationService.Close(this);
        }
    }
}
