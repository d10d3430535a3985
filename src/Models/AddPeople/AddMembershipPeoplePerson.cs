/*
 * Holds one person being added to a membership, in two layers: serialized fields that carry the
 * API data, and JsonIgnore view properties that a form binds to. Setting a view text property
 * looks that text up in its lookup list (AllTitles, AllRelationships or AllHealthFunds) and writes
 * the matching code field, so each list must be filled before its text is set. Relationship text
 * can change GenderText, and GenderText in turn rebuilds the selectable titles and may replace
 * TitleText, so one assignment can ripple through several fields. ClearData nulls each group of
 * fields whose toggle (IsStudent, HaveMedicare, TransferringHealthFund) is off.
 */
using System;
using System.Linq;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models.AddPeople
{
    public class AddMembershipPeoplePerson
    {
        #region API Model properties
        /// <summary>
        /// Supplies the default male and female title codes used by GenderText; only the
        /// two-argument constructor sets it, so it stays null on an instance built with the
        /// parameterless constructor.
        /// </summary>
        [JsonIgnore]
        private readonly AddPersonRules AddPersonRules;
              
        public int? MemberId { get; set; }
        public DateTime? EffectiveDate { get; set; }
        public DateTime? BirthDate { get; set; }
        /// <summary>
        /// Gender goes over JSON as its enum member name rather than its number.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public Gender Gender { get; set; }
        public string RelationshipCode { get; set; }
        public bool CardRequested { get; set; }
        public bool IsStudent { get; set; }
        public bool IsRebateApplicant { get; set; }
        public int? StudentDeclarationYear { get; set; }
        public int? StudentDeclarationMonth { get; set; }
        public string StudentDeclarationInstitution { get; set; }
        public bool TransferringHealthFund { get; set; }
        public string PreviousHealthFundCode { get; set; }
        public string PreviousHealthFundMemberNumber { get; set; }
        public string PreviousHealthFundCoverName { get; set; }
        public string PreviousHealthFundRateCode { get; set; }
        public DateTime? PreviousHealthFundDateJoined { get; set; }
        public DateTime? PreviousHealthFundDateCeased { get; set; }
        public string MedicareCardNumber { get; set; }
        public string MedicareCardReferenceNumber { get; set; }
        public string MedicareCardExpiryMonth { get; set; }
        public string MedicareCardExpiryYear { get; set; }
        public string MedicareCardColor { get; set; }
        public string Postnominals { get; set; }
        public int? PersonId { get; set; }
        public bool IsNew { get; set; }
        public string TitleCode { get; set; }
        public string GivenName { get; set; }
        public string MiddleName { get; set; }
        public string Surname { get; set; }
        public string EmailAddress { get; set; }
        public string MobileNumber { get; set; }
        public bool AuthorityToAdult { get; set; }
        public string MedicareCardMemberName { get; set; }

        #endregion

        /// <summary>
        /// Kept out of JSON; it decides HaveMedicare in the constructor and drives StatusFE and
        /// HasPatnerOrOver18.
        /// </summary>
        [JsonIgnore]
        public AddPeopleType AddPeopleType { get; set; }

        #region View code behide properties

        [JsonIgnore]
        public string MedicareCardNumberText
        {
            // Example: number "2123" with reference "4" gives "2123 - 4". A non-null empty
            // reference still adds the " - " separator, and with no number the text is "NA" even
            // when a reference is set.
            get
            {
                if (MedicareCardReferenceNumber != null && !string.IsNullOrEmpty(MedicareCardNumber))
                {
                    return MedicareCardNumber + " - " + MedicareCardReferenceNumber;
                }

                if (!string.IsNullOrEmpty(MedicareCardNumber))
                {
                    return MedicareCardNumber;
                }

                return "NA";
            }
        }

        [JsonIgnore]
        public string ViewModelUUID { get; set; }

        /// <summary>
        /// The constructor sets this true for dependants and spouses or partners; when it is false,
        /// ClearData wipes every Medicare field.
        /// </summary>
        [JsonIgnore]
        public bool HaveMedicare { get; set; }

        [JsonIgnore]
        public string GenderText
        {
            get => _genderText;
            // Needs AllTitles to be set. The raw text is kept as given, Gender gets the helper's
            // mapping, and the switch runs on that mapped value.
            set
            {
                _genderText = value;
                Gender = GendereHelper.GetGenderType(value);
                switch (Gender)
                {
                    case Gender.Male:
                        SelectableTitles = AllTitles.Where(r => r.IsMale)
                            .Select(i => new SelectableItem() {Name = i.Description})
                            .ToList<ISelectableItem>();
                        
                        // A title that is not female, including one flagged as neither, is kept.
                        // Otherwise, or when no title is chosen, the default male title is set
                        // through TitleText so TitleCode follows. First throws if the current
                        // TitleText is not in AllTitles or the default code has no match.
                        if (TitleText ==null ||(TitleText != null && AllTitles.Where(t => t.Description == TitleText).First().IsFemale))
                        {
                            TitleText = AllTitles.Where(t => t.Code == AddPersonRules.DefaultMaleTitleCode).First()
                                .Description;
                        }
                        
                        break;
                    case Gender.Female:
                        
                        SelectableTitles = AllTitles.Where(r => r.IsFemale)
                            .Select(i => new SelectableItem() {Name = i.Description})
                            .ToList<ISelectableItem>();

                        // Mirrors the male branch: a male title or a missing title is replaced
                        // with the default female title.
                        if (TitleText == null ||(TitleText != null && AllTitles.Where(t => t.Description == TitleText).First().IsMale))
                        {
                            TitleText = AllTitles.Where(t => t.Code == AddPersonRules.DefaultFemaleTitleCode).First()
                                .Description;
                        }
                        
                        break;
                    // Any other gender offers every title and leaves TitleText as it is.
                    default:
                        SelectableTitles = AllTitles
                            .Select(i => new SelectableItem() {Name = i.Description})
                            .ToList<ISelectableItem>();
                        break;
                }
            }
        }
        [JsonIgnore]
        private string _genderText { get; set; }

        [JsonIgnore]
        public string MedicareExpiryDate
        {
            get => _medicareExpiryDate;
            // Expects month/year text: "07/2027" gives month "07" and year "2027". Text without a
            // slash puts the whole string in both fields, extra slashes keep only the first and
            // last parts, and a null value throws on Split.
            set
            {
                _medicareExpiryDate = value;
                var split = value.Split('/');

                MedicareCardExpiryMonth = split.First();
                MedicareCardExpiryYear = split.Last();
            }
        }
        [JsonIgnore]
        private string _medicareExpiryDate { get; set; }

        [JsonIgnore]
        public string StudentYearText
        {
            get => _studentYearText;
            // When the text is not a whole number, StudentDeclarationYear keeps its previous value
            // instead of being cleared.
            set
            {
                _studentYearText = value;
                if (int.TryParse(_studentYearText, out var result))
                {
                    StudentDeclarationYear = result;
                }
            }
        }
        [JsonIgnore]
        private string _studentYearText { get; set; }

        [JsonIgnore]
        public string StatusFE
        {
            // A dependant who is a student gets " (Student)" after the review string; every other
            // case returns the review string unchanged.
            get
            {
                if (AddPeopleType == AddPeopleType.Dependant)
                {
                    if (IsStudent)
                    {
                        return AddPeopleTypeHelper.GetReviewString(AddPeopleType) + " (Student)";
                    }

                    return AddPeopleTypeHelper.GetReviewString(AddPeopleType);
                }

                return AddPeopleTypeHelper.GetReviewString(AddPeopleType);
            }
        }

        [JsonIgnore]
        public System.Collections.Generic.List<ISelectableItem> SelectableTitles { get; set; }

        [JsonIgnore]
        public System.Collections.Generic.IList<Title> AllTitles { get; set; }

        [JsonIgnore]
        public string TitleText
        {
            get => _titleText;
            // Looks up the code by exact description match; First throws if AllTitles has no such
            // description, so only texts from that list may be set.
            set
            {
                _titleText = value;
                TitleCode = AllTitles.Where(t => t.Description == value).First().Code;
            }
        }
        [JsonIgnore]
        private string _titleText { get; set; }

        [JsonIgnore]
        public System.Collections.Generic.List<ISelectableItem> SelectableRelationships { get; set; }

        [JsonIgnore]
        public System.Collections.Generic.IList<Relationship> AllRelationships { get; set; }

        [JsonIgnore]
        public string RelationshipTypeText
        {
            get => _relationshipTypeText;
            // Sets RelationshipCode from the first relationship with this description, then aligns
            // gender with it by assigning GenderText, which also refreshes the titles.
            set
            {
                _relationshipTypeText = value;
                RelationshipCode = AllRelationships.Where(t => t.Description == value).First().Code;


                // With no gender yet, a female relationship gives Female and a male one gives
                // Male; if both flags are set, Male is checked last and wins. A relationship with
                // neither flag leaves the gender unset.
                if (GenderText == null)
                {
                    if (AllRelationships.Where(t => t.Description == value).First().IsFemale)
                    {
                        GenderText = "Female";
                    }

                    if (AllRelationships.Where(t => t.Description == value).First().IsMale)
                    {
                        GenderText = "Male";
                    }
                }
                else if (GenderText == "Male")
                {
                    if (AllRelationships.Where(t => t.Description == value).First().IsFemale)
                    {
                        GenderText = "Female";
                    }
                }
                else if (GenderText == "Female")
                {
                    if (AllRelationships.Where(t => t.Description == value).First().IsMale)
                    {
                        GenderText = "Male";
                    }
                }
            }
        }
        [JsonIgnore]
        private string _relationshipTypeText { get; set; }

        [JsonIgnore]
        public System.Collections.Generic.List<ISelectableItem> SelectableHealthFunds { get; set; }

        [JsonIgnore]
        public System.Collections.Generic.IList<HealthFund> AllHealthFunds { get; set; }

        [JsonIgnore]
        public string PreviousHealthFundText
        {
            // The first read fills in a default: the first selectable fund's name and that fund's
            // code, so reading this property can change PreviousHealthFundCode.
            // SelectableHealthFunds must be non-empty, and its first name must exist in
            // AllHealthFunds.
            get
            {
                if (string.IsNullOrEmpty(_previousHealthFundText))
                {
                    _previousHealthFundText = SelectableHealthFunds.First().Name;
                    PreviousHealthFundCode = AllHealthFunds.Where(t => t.Name == _previousHealthFundText).First().Code;
                }

                return _previousHealthFundText;
            }
            set
            {
                _previousHealthFundText = value;
                // Without AllHealthFunds the text is stored, but PreviousHealthFundCode keeps its
                // old value.
                if (AllHealthFunds != null)
                {
                    PreviousHealthFundCode = AllHealthFunds.Where(t => t.Name == value).First().Code;
                }
            }
        }
        [JsonIgnore]
        private string _previousHealthFundText { get; set; }

        #endregion

        #region Init and Methods

        public AddMembershipPeoplePerson()
        {
        }

        /// <summary>
        /// Sets the effective date to today's local date with a zero time part. HaveMedicare is
        /// turned on only for dependants and spouses or partners.
        /// </summary>
        public AddMembershipPeoplePerson(
            AddPeopleType addPeopleType,
            AddPersonRules AddPersonRules)
        {
            AddPeopleType = addPeopleType;
            EffectiveDate = DateTime.Today;

            this.AddPersonRules = AddPersonRules;

            HaveMedicare = addPeopleType == AddPeopleType.Dependant ||
                           addPeopleType == AddPeopleType.SpouseOrPartner;
        }

        /// <summary>
        /// Joins the names with single spaces and skips a null or empty middle name; a null given
        /// name or surname joins as empty text, which leaves a leading or trailing space.
        /// </summary>
        public string GetFullName()
        {
            if (!string.IsNullOrEmpty(MiddleName))
                return GivenName + " " + MiddleName + " " + Surname;
            else
                return GivenName + " " + Surname;
        }

        /// <summary>
        /// Each of the three flags is checked on its own, so any mix of the groups can be cleared
        /// in one call.
        /// </summary>
        public void ClearData()
        {
            if (!IsStudent)
            {
                ClearStudentDetail();
            }

            if (!HaveMedicare)
            {
                ClearMedicareDetail();
            }

            if (!TransferringHealthFund)
            {
                ClearPreviousHealthFund();
            }
        }

        private void ClearMedicareDetail()
        {
            MedicareCardNumber = null;
            MedicareCardReferenceNumber = null;
            MedicareCardExpiryMonth = null;
            MedicareCardExpiryYear = null;
            MedicareCardColor = null;
            MedicareCardMemberName = null;
        }

        private void ClearStudentDetail()
        {
            StudentDeclarationInstitution = null;
            StudentDeclarationYear = null;
            // Setting the text to null cannot bring the year back: TryParse fails on null, so the
            // setter leaves StudentDeclarationYear null.
            StudentYearText = null;
        }

        private void ClearPreviousHealthFund()
        {
            // The field is cleared directly, since the setter looks up a fund by its name; the
            // next line clears the code.
            _previousHealthFundText = null;
            PreviousHealthFundCode = null;
            PreviousHealthFundCoverName = null;
            PreviousHealthFundMemberNumber = null;
            PreviousHealthFundRateCode = null;
            PreviousHealthFundDateCeased = null;
            PreviousHealthFundDateJoined = null;
        }

        /// <summary>
        /// A spouse or partner always counts. A dependant counts only when BirthDate is strictly
        /// earlier than today minus 18 years. For a birth date with no time part, the two dates are
        /// equal on the 18th birthday, so the result is false and turns true the next day. A null
        /// BirthDate compares false, and any other type gives false.
        /// </summary>
        public bool HasPatnerOrOver18()
        {
            if (AddPeopleType == AddPeopleType.SpouseOrPartner)
            {
                return true;
            }
            else if (AddPeopleType == AddPeopleType.Dependant)
            {
                if (BirthDate < DateTime.Today.AddYears(-18))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
