/*
 * Collects name, gender and date of birth for each other person on the policy and returns them
 * inside the passed-in RebateDeclarationData. Initialize gathers the partner, if there is one,
 * followed by the dependants into People. It then either reuses the data object's OtherPeople or
 * builds one entry per person and stores that list on the data object. Update validates each entry
 * and closes with the data object; because the entries are edited in place, they reach the caller
 * through OtherPeople.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.RebateDeclaration
{
    public class RebateDeclarationUpdateOtherPeopleViewModel : BaseViewModel<RebateDeclarationData, RebateDeclarationData>
    {
        private readonly IMvxNavigationService _navigationService;
        private RebateDeclarationData _model;

        public override string Title => Resources.RebateDeclaration;

        public override string Subtitle => "Please confirm the other people covered by this policy";

        public override string ScreenName { get; } = "rebate_declaration_update_other_people";

        private IList<RebateDeclarationPerson> _people;
        public IList<RebateDeclarationPerson> People
        {
            get => _people;
            private set
            {
                if (Equals(_people, value)) return;
                _people = value;
                RaisePropertyChanged(() => People);
            }
        }

        private IList<RebateDeclarationPerson> _rebatePeople;
        public IList<RebateDeclarationPerson> RebatePeople
        {
            get => _rebatePeople;
            private set
            {
                if (Equals(_rebatePeople, value)) return;
                _rebatePeople = value;
                RaisePropertyChanged(() => RebatePeople);
            }
        }

        /// <summary>
        /// Missing rebate settings count as false, which leaves the personal fields of new entries
        /// empty.
        /// </summary>
        private bool PrefillMemberData => GlobalSettings.RebateSettings?.PrefillMemberData ?? false;

        public RebateDeclarationUpdateOtherPeopleViewModel(IMvxNavigationService navigationService, IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = navigationService;
        }
        
        /// <summary>
        /// Only stores the data; all list building waits for Initialize, which dereferences _model
        /// and so needs it to be non-null.
        /// </summary>
        public override void Prepare(RebateDeclarationData parameter)
        {
            _model = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // The partner comes first, so with a partner and two dependants the entries are
            // numbered 1 for the partner and 2 and 3 for the dependants.
            var allPeople = new List<RebateDeclarationPerson>();
            if (_model.RebateDeclarationDetails?.Partner != null)
            {
                allPeople.Add(_model.RebateDeclarationDetails.Partner);
            }

            if (_model.RebateDeclarationDetails?.Dependants != null)
            {
                allPeople.AddRange(_model.RebateDeclarationDetails.Dependants);
            }

            People = allPeople;

            // A list from an earlier visit is reused as it is, keeping the values already entered.
            if (_model.OtherPeople != null)
            {
                RebatePeople = _model.OtherPeople;
            }
            else
            {
                var newRebatePeople = new List<RebateDeclarationPerson>();
                // Each entry links back to its source person through PersonDetails and copies
                // IsDependant; the personal fields are filled only when PrefillMemberData is set,
                // and are otherwise left null for the user to enter.
                newRebatePeople.AddRange(People.Select((p, i) => new RebateDeclarationPerson
                {
                    IsDependant = p.IsDependant,
                    Number = i + 1,
                    PersonDetails = p,
                    GivenName = PrefillMemberData ? p.GivenName : null,
                    Surname = PrefillMemberData ? p.Surname : null,
                    Gender = PrefillMemberData ? p.Gender : null,
                    DateOfBirth = PrefillMemberData ? p.DateOfBirth : null
                }));
                RebatePeople = newRebatePeople;
                // The same list instance goes onto the data object, so edits to the entries here
                // are already part of _model when Close returns it.
                _model.OtherPeople = newRebatePeople;
            }
        }

        #region Commands

        public IMvxAsyncCommand UpdateCommand => new MvxAsyncCommand(Update);

        private async Task Update()
        {
            if (Validate())
            {
                await Close(_model);
            }
        }

        /// <summary>
        /// Each person's errors are cleared and all four fields checked, so every missing field is
        /// marked at once, for dependants as well as the partner; an empty list counts as valid.
        /// </summary>
        private bool Validate()
        {
            var valid = true;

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

                if (!person.DateOfBirth.HasValue)
                {
                    person.DateOfBirthErrorText = Resources.Required;
                    valid = false;
                }
            }

            return valid;
        }
        #endregion
    }
}
