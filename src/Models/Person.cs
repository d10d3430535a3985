/*
 * Holds one person's identity, membership role and cover-expiry data as a bindable model. Every
 * setter returns early when the value is unchanged. Otherwise it stores the value and calls
 * RaisePropertyChanged for itself and for the computed properties derived from it. Views bound to
 * FullName, IsPartner, DateCoverExpires or the expiry flags are therefore notified without those
 * members being set directly. Computed members, RequestCard and CurrentPlanIsExtended carry
 * JsonIgnore, so serialization covers the remaining stored fields.
 */
using System;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class Person : BaseModel, ISelectableItem
    {
        private int personId;
        private string givenName;
        private string middleName;
        private string surname;
        private Gender gender;
        private DateTime dateOfBirth;
        private bool isPrivate;
        private bool isPolicyHolder;
        private bool isDependant;
        private DateTime joinDate;
        private bool isCoveredOverride;
        private DateTime? dateChildCoverExpires;
        private DateTime? dateStudentCoverExpires;
        private DateTime? dateStudentDeclarationExpires;
        /// <summary>
        /// Month-based lead time for cover-expiry warnings, used only while coverExpiresDaysWarning
        /// is null.
        /// </summary>
        private int coverExpiresMonthsWarning;
        /// <summary>
        /// Optional day-based lead time. When it has a value, even zero, it replaces the month
        /// count in both warning dates.
        /// </summary>
        private int? coverExpiresDaysWarning;
        private bool isStudent;
        private bool isDependantOverride;
        private bool requiresStudentDeclarationRenewal;
        private int? studentDeclarationYear;
        private bool notCovered;
        private bool isRebateApplicant;
        private CoverStatus status;
        private bool requestCard;
        private bool currentPlanIsExtended;

        public int PersonId { 
            get => personId; 
            set 
            {
                if (personId == value)
                    return;

                personId = value;
                RaisePropertyChanged(nameof(PersonId));
            }
        }
        public string GivenName { 
            get => givenName; 
            set 
            {
                // The comparison is ordinal, so a change only in letter case still counts as a
                // change. FullName and Name are notified as well because both are built from this
                // value.
                if (string.Equals(givenName, value, System.StringComparison.Ordinal))
                    return;
                
                givenName = value;
                RaisePropertyChanged(nameof(FullName));
                RaisePropertyChanged(nameof(Name));
                RaisePropertyChanged(nameof(GivenName));
            }
        }
        public string MiddleName {
            get => middleName; 
            set 
            {
                if (string.Equals(middleName, value, System.StringComparison.Ordinal))
                    return;

                middleName = value;
                RaisePropertyChanged(nameof(MiddleName));
            }
        }
        public string Surname { 
            get => surname; 
            set 
            {
                if (string.Equals(surname, value, System.StringComparison.Ordinal))
                    return;

                surname = value;
                RaisePropertyChanged(nameof(FullName));
                RaisePropertyChanged(nameof(Name));
                RaisePropertyChanged(nameof(Surname));
            }
        }

        /// <summary>
        /// Serialized as the enum member name rather than its number.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public Gender Gender { 
            get => gender; 
            set 
            {
                if (gender == value)
                    return;

                gender = value;
                RaisePropertyChanged(nameof(Gender));
            }
        }
        public DateTime JoinDate {
            get => joinDate; 
            set 
            {
                // DateTime equality compares ticks only, so a value that differs just in Kind is
                // treated as unchanged and is not stored.
                if (DateTime.Equals(joinDate, value))
                    return;
                joinDate = value;
                RaisePropertyChanged(nameof(JoinDate));
            }
        }
        public bool IsPrivate { 
            get => isPrivate; 
            set 
            {
                if (isPrivate == value)
                    return;
                isPrivate = value;
                RaisePropertyChanged(nameof(IsPrivate));
            }
        }

        public bool IsPolicyHolder
        {
            get => isPolicyHolder;
            set
            {
                if (isPolicyHolder == value)
                    return;
                isPolicyHolder = value;
                // IsPartner is derived from this flag and IsDependant, so it is re-notified here,
                // and the dependant setter does the same.
                RaisePropertyChanged(nameof(IsPartner));
                RaisePropertyChanged(nameof(IsPolicyHolder));
            }
        }

        /// <summary>
        /// True only when the person is neither policy holder nor dependant. If both flags are true
        /// it is still false.
        /// </summary>
        public bool IsPartner => !IsPolicyHolder && !IsDependant;

        public bool IsDependant
        {
            get => isDependant;
            set
            {
                if (isDependant == value)
                    return;
                isDependant = value;
                RaisePropertyChanged(nameof(IsPartner));
                RaisePropertyChanged(nameof(IsDependant));
            }
        }

        public DateTime DateOfBirth
        {
            get => dateOfBirth;
            set
            {
                if (DateTime.Equals(dateOfBirth, value))
                    return;
                dateOfBirth = value;
                RaisePropertyChanged(nameof(DateOfBirth));
            }
        }

        public bool IsCoveredOverride { 
            get => isCoveredOverride; 
            set 
            {
                if (isCoveredOverride == value)
                    return;
                isCoveredOverride = value;
                // Setting the override forces ShowCoverExpires to false, which in turn changes
                // ShowStudentDeclarationRenewal, so both are re-notified.
                RaisePropertyChanged(nameof(ShowCoverExpires));
                RaisePropertyChanged(nameof(ShowStudentDeclarationRenewal));
                RaisePropertyChanged(nameof(IsCoveredOverride));
            }
        }

        public DateTime? DateChildCoverExpires
        {
            get => dateChildCoverExpires;
            set
            {
                // The nullable values are compared as objects, so two nulls count as equal and
                // setting null again raises nothing.
                if (DateTime.Equals(dateChildCoverExpires, value))
                    return;
                dateChildCoverExpires = value;
                RaisePropertyChanged(nameof(DateChildCoverExpiresWarning));
                RaisePropertyChanged(nameof(ShowCoverExpires));
                RaisePropertyChanged(nameof(ShowStudentDeclarationRenewal));
                RaisePropertyChanged(nameof(DateCoverExpires));
                RaisePropertyChanged(nameof(DateChildCoverExpires));
            }
        }

        public DateTime? DateStudentCoverExpires
        {
            get => dateStudentCoverExpires;
            set
            {
                if (DateTime.Equals(dateStudentCoverExpires, value))
                    return;
                dateStudentCoverExpires = value;
                RaisePropertyChanged(nameof(DateStudentCoverExpiresWarning));
                RaisePropertyChanged(nameof(ShowCoverExpires));
                RaisePropertyChanged(nameof(ShowStudentDeclarationRenewal));
                RaisePropertyChanged(nameof(DateCoverExpires));
                RaisePropertyChanged(nameof(DateStudentCoverExpires));
            }
        }

        public DateTime? DateStudentDeclarationExpires
        {
            get => dateStudentDeclarationExpires;
            set
            {
                if (DateTime.Equals(dateStudentDeclarationExpires,value))
                    return;
                dateStudentDeclarationExpires = value;
                RaisePropertyChanged(nameof(DateCoverExpires));
                RaisePropertyChanged(nameof(DateStudentDeclarationExpires));
            }
        }

        public int CoverExpiresMonthsWarning
        {
            get => coverExpiresMonthsWarning;
            set
            {
                if (coverExpiresMonthsWarning == value)
                    return;
                coverExpiresMonthsWarning = value;
                RaisePropertyChanged(nameof(DateStudentCoverExpiresWarning));
                RaisePropertyChanged(nameof(ShowCoverExpires));
                RaisePropertyChanged(nameof(ShowStudentDeclarationRenewal));
                RaisePropertyChanged(nameof(DateChildCoverExpiresWarning));
                RaisePropertyChanged(nameof(CoverExpiresMonthsWarning));
            }
        }

        public int? CoverExpiresDaysWarning
        {
            get => coverExpiresDaysWarning;
            set
            {
                // Compared as boxed nullable ints, so null against null counts as unchanged.
                if (int.Equals(coverExpiresDaysWarning, value))
                    return;
                coverExpiresDaysWarning = value;
                RaisePropertyChanged(nameof(DateStudentCoverExpiresWarning));
                RaisePropertyChanged(nameof(ShowCoverExpires));
                RaisePropertyChanged(nameof(ShowStudentDeclarationRenewal));
                RaisePropertyChanged(nameof(DateChildCoverExpiresWarning));
                RaisePropertyChanged(nameof(CoverExpiresDaysWarning));
            }
        }

        public bool IsStudent
        {
            get => isStudent;
            set
            {
                if (isStudent == value)
                    return;
                isStudent = value;
                // Student status decides whether ShowCoverExpires and DateCoverExpires use the
                // student or the child dates, so all the dependents are re-notified.
                RaisePropertyChanged(nameof(ShowCoverExpires));
                RaisePropertyChanged(nameof(ShowStudentDeclarationRenewal));
                RaisePropertyChanged(nameof(DateCoverExpires));
                RaisePropertyChanged(nameof(IsStudent));
            }
        }

        public bool IsDependantOverride
        {
            get => isDependantOverride;
            set
            {
                if (isDependantOverride == value)
                    return;
                isDependantOverride = value;
                RaisePropertyChanged(nameof(ShowCoverExpires));
                RaisePropertyChanged(nameof(ShowStudentDeclarationRenewal));
                RaisePropertyChanged(nameof(IsDependantOverride));
            }
        }

        public bool RequiresStudentDeclarationRenewal
        {
            get => requiresStudentDeclarationRenewal;
            set
            {
                if (requiresStudentDeclarationRenewal == value)
                    return;
                requiresStudentDeclarationRenewal = value;
                RaisePropertyChanged(nameof(ShowStudentDeclarationRenewal));
                RaisePropertyChanged(nameof(RequiresStudentDeclarationRenewal));
            }
        }

        public int? StudentDeclarationYear
        {
            get => studentDeclarationYear;
            set
            {
                if (int.Equals(studentDeclarationYear, value))
                    return;
                studentDeclarationYear = value;
                RaisePropertyChanged(nameof(StudentDeclarationYear));
            }
        }

        public bool NotCovered
        {
            get => notCovered;
            set
            {
                if (notCovered == value)
                    return;
                notCovered = value;
                RaisePropertyChanged(nameof(NotCovered));
            }
        }

        public bool IsRebateApplicant
        {
            get => isRebateApplicant;
            set
            {
                if (isRebateApplicant == value)
                    return;
                isRebateApplicant = value;
                RaisePropertyChanged(nameof(IsRebateApplicant));
            }
        }

        /// <summary>
        /// Also written as the enum member name.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public CoverStatus Status
        {
            get => status;
            set
            {
                if (status == value)
                    return;
                status = value;
                RaisePropertyChanged(nameof(Status));
            }
        }

        [JsonIgnore]
        public string FullName => GivenName + " " + Surname;

        [JsonIgnore]
        public string Name => FullName;

        [JsonIgnore]
        public bool RequestCard
        {
            get => requestCard;
            set
            {
                if (requestCard == value)
                    return;

                requestCard = value;
                RaisePropertyChanged(nameof(RequestCard));
            }
        }

        [JsonIgnore]
        public DateTime DateStudentCoverExpiresWarning => CoverExpiresDaysWarning != null ? DateStudentCoverExpires.Value.AddDays(-CoverExpiresDaysWarning.Value) : DateStudentCoverExpires.Value.AddMonths(-CoverExpiresMonthsWarning);

        [JsonIgnore]
        public DateTime DateChildCoverExpiresWarning => CoverExpiresDaysWarning != null ? DateChildCoverExpires.Value.AddDays(-CoverExpiresDaysWarning.Value) : DateChildCoverExpires.Value.AddMonths(-CoverExpiresMonthsWarning);

        [JsonIgnore]
        public bool ShowCoverExpires => !CanManageMember || IsCoveredOverride 
            ? false 
            : !IsStudent && !IsDependantOverride 
                ? DateChildCoverExpires.HasValue && DateChildCoverExpiresWarning <= DateTime.Today
                : DateStudentCoverExpires.HasValue && DateStudentCoverExpiresWarning <= DateTime.Today;

        [JsonIgnore]
        public bool CanManageMember => false;

        [JsonIgnore]
        public bool ShowStudentDeclarationRenewal => IsStudent && RequiresStudentDeclarationRenewal && !ShowCoverExpires && CanManageMember;

        [JsonIgnore]
        public DateTime? DateCoverExpires => IsStudent
                    ? DateStudentDeclarationExpires != null
                            ? DateStudentDeclarationExpires
                            : DateStudentCoverExpires
                    : DateChildCoverExpires;

        [JsonIgnore]
        public bool CurrentPlanIsExtended
        {
            get => currentPlanIsExtended;
            set
            {
                if (currentPlanIsExtended == value)
                    return;

                currentPlanIsExtended = value;
                RaisePropertyChanged(nameof(CurrentPlanIsExtended));
            }
        }
    }
}
