/*
 * Drives the step of the rebate declaration that confirms the other people on the policy.
 * Initialize gathers the partner and dependants from the shared RebateDeclarationData into People.
 * It then builds one editable RebateDeclarationPerson per entry in RebatePeople and stores that
 * list on the model as OtherPeople, so edits survive returning to this screen. NextCommand
 * validates every row and, only if all pass, moves to the review screen with the same model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Fusion.MobileHealthFund.Core.ViewModels.RebateDeclaration
{
    public class RebateDeclarationOtherPeopleViewModel : BaseViewModel<RebateDeclarationData>
    {
        private readonly IMvxNavigationService _navigationService;
        private RebateDeclarationData _model;

        public override string Title => Resources.RebateDeclaration;
        public override string Subtitle => "Please confirm the other people covered by this policy";

        public override string ScreenName => "rebate_declaration_other_people";

        public override string[] Steps => StepsHelper.RebateDeclaration(_model.IsSingle, GlobalSettings.RebateSettings.ShowPolicyDetailsStep, GlobalSettings.RebateSettings.ShowMedicareDetailsBeforeIncomeTier);
        /// <summary>
        /// Placed one step later when the policy details step is shown: 6 with it, 5 without.
        /// </summary>
        public override int CurrentStep
        {
            get
            {
                if (GlobalSettings.RebateSettings.ShowPolicyDetailsStep)
                {
                    return 6;
                }
                return 5;
            }
        }


        private IList<RebateDeclarationPerson> _people;

        /// <summary>
        /// Source records in a fixed order, partner first and then dependants; rows link to them
        /// rather than editing them.
        /// </summary>
        public IList<RebateDeclarationPerson> People
        {
            get => _people;
            private set
            {
                if (Equals(_people, value))
                {
                    return;
                }

                _people = value;
                RaisePropertyChanged(() => People);
            }
        }

        private IList<RebateDeclarationPerson> _rebatePeople;

        /// <summary>
        /// Rows the user edits and Validate checks; the same list object is held in the model's
        /// OtherPeople, so changes to its items need no copying back before navigation.
        /// </summary>
        public IList<RebateDeclarationPerson> RebatePeople
        {
            get => _rebatePeople;
            private set
            {
                if (Equals(_rebatePeople, value))
                {
                    return;
                }

                _rebatePeople = value;
                RaisePropertyChanged(() => RebatePeople);
            }
        }

        public bool PrefillMemberData => GlobalSettings.RebateSettings?.PrefillMemberData ?? false;

        public RebateDeclarationOtherPeopleViewModel(IMvxNavigationService navigationService, IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = navigationService;
        }

        public override void Prepare(RebateDeclarationData parameter)
        {
            _model = parameter;
        }

        /// <summary>
        /// Expects Prepare to have supplied the model; a missing partner or dependant list simply
        /// adds nothing, so People can be empty.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();
            var newList = new List<RebateDeclarationPerson>();
            if (_model.RebateDeclarationDetails?.Partner != null)
            {
                newList.Add(_model.RebateDeclarationDetails.Partner);
            }
            if (_model.RebateDeclarationDetails?.Dependants != null)
            {
                newList.AddRange(_model.RebateDeclarationDetails.Dependants);
            }
            People = newList;
            // An existing OtherPeople list is reused as is, which keeps earlier entries and skips
            // prefill.
            if (_model.OtherPeople != null)
            {
                RebatePeople = _model.OtherPeople;
            }
            else
            {
                var list = new List<RebateDeclarationPerson>();
                // Rows are numbered from 1 in People order; a partner and two dependants become
                // rows 1, 2 and 3, with the partner as row 1.
                list.AddRange(People.Select((p, i) => new RebateDeclarationPerson
                {
                    IsDependant = p.IsDependant,
                    Number = i + 1,
                    PersonDetails = p
                }));
                RebatePeople = list;
                _model.OtherPeople = list;

                // Prefill runs only when the rows are first created, copying the four validated
                // fields from each linked record.
                if (PrefillMemberData)
                {
                    foreach (var p in RebatePeople)
                    {
                        if (p.PersonDetails != null)
                        {
                            p.GivenName = p.PersonDetails.GivenName;
                            p.Surname = p.PersonDetails.Surname;
                            p.Gender = p.PersonDetails.Gender;
                            p.DateOfBirth = p.PersonDetails.DateOfBirth;
                        }
                    }
                }
            }
        }

        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);
        private async Task Next()
        {
            if (Validate())
            {
                await _navigationService.Navigate<RebateDeclarationReviewViewModel, RebateDeclarationData>(_model);
            }
        }

        /// <summary>
        /// Each row's four fields are required. Error texts are reset to null first and every row
        /// is checked, so all missing fields are flagged at once; an empty list passes.
        /// </summary>
        private bool Validate()
        {
            bool valid = true;

            foreach (var person in RebatePeople)
            {
                person.GivenNameErrorText = null;
                person.SurnameErrorText = null;
                person.GenderErrorText = null;
                person.DateOfBirthErrorText = null;
                
                if (string.IsNullOrWhiteSpace(person.GivenName))
                {
                    person.GivenNameErrorText = Resources.Required;
                    valid = false;
                }
                if (string.IsNullOrWhiteSpace(person.Surname))
                {
                    person.SurnameErrorText = Resources.Required;
                    valid = false;
                }
                if (string.IsNullOrWhiteSpace(person.Gender))
                {
                    person.GenderErrorText = Resources.Required;
                    valid = false;
                }
                if (person.DateOfBirth == null)
                {
                    person.DateOfBirthErrorText = Resources.Required;
                    valid = false;
                }
            }
            
            return valid;
        }
    }
}
