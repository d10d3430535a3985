using System.Collections.Generic;
using System.Text.Json;
using Fusion.MobileHealthFund.Core.Models;
using Xamarin.Essentials.Interfaces;

namespace Fusion.MobileHealthFund.Core.Helpers
{
    /// <summary>
    /// This class initialises and contains all the default settings for PHR application
    /// </summary>
    public class GlobalSettings : IGlobalSettings
    {
        /// <summary>
        /// These defaults are kept apart from the matching FundConfiguration constants; editing one
        /// does not change the other. They apply only while nothing is stored under the key.
        /// </summary>
        private static readonly string NewsUrlDefault = "https://www.talrorix.example/news/";
        private static readonly string NewsUrlWebDefault = "";
        private static readonly string WebChatUrlDefault = "";
        private static readonly string ProviderSearchUrlDefault = "https://www.talrorix.example/provider-search";
        private static readonly string PrivacyPolicyUrlDefault = "https://www.talrorix.example/documents/policies/Privacy-Policy.pdf";
        private static readonly string DirectDebitAgreementUrlDefault = "";
        private static readonly string HelpUrlDefault = "";
        private static readonly string AppleAppStoreUrlDefault = "";
        private static readonly string GooglePlayStoreUrlDefault = "";
        private static readonly int NumOfBusinessDaysToProcessDefault = 3;
        private static readonly int PasswordMinLengthDefault = 7;
        /// <summary>
        /// The null defaults here and for CoverCallbackUrl mean those properties read back as null,
        /// not empty, until a value is stored.
        /// </summary>
        private static readonly string AmbulanceProductCodeDefault = null;
        private static readonly string AmbulanceOnlyExtrasCodeDefault = null;
        private static readonly int CallbackDaysDefault = 7;
        private static readonly string CoverCallbackUrlDefault = null;
        private static readonly string MemberPerksUrlDefault = "";
        private static readonly int NumOfDaysToShowSubmittedClaimsDefault = 5;
        private static readonly string DentalAppointmentUrlDefault = "https://www.talrorix.example/book-an-appointment/dental";
        private static readonly string OpticalAppointmentUrlDefault = "https://www.talrorix.example/book-an-appointment/optical";

        /// <summary>
        /// These strings are the names the values are stored under on the device. Renaming one
        /// makes earlier stored values unreachable, and the getter quietly returns the default
        /// again. Keys must stay unique, including against the nameof keys used by the settings
        /// models below, since all share one store.
        /// </summary>
        private const string NewsUrlKey = "NewsUrl";
        private const string NewsUrlWebKey = "NewsUrlWeb";
        private const string WebChatUrlKey = "WebChatUrl";
        private const string ProviderSearchUrlKey = "ProviderSearchUrl";
        private const string PrivacyPolicyUrlKey = "PrivacyPolicyUrl";
        private const string DirectDebitAgreementUrlKey = "DirectDebitAgreementUrl";
        private const string HelpUrlKey = "HelpUrl";
        private const string AppleAppStoreUrlKey = "AppleAppStoreUrl";
        private const string GooglePlayStoreUrlKey = "GooglePlayStoreUrl";
        private const string NumOfBusinessDaysToProcessKey = "NumOfBusinessDaysToProcess";
        private const string PasswordMinLengthKey = "PasswordMinLength";
        private const string AmbulanceProductCodeKey = "AmbulanceProductCode";
        private const string AmbulanceOnlyExtrasCodeKey = "AmbulanceOnlyExtrasCode";
        private const string CallbackDaysKey = "CallbackDays";
        private const string CoverCallbackUrlKey = "CoverCallbackUrl";
        private const string MemberPerksUrlKey = "MemberPerksUrl";
        private const string NumOfDaysToShowSubmittedClaimsKey = "NumOfDaysToShowSubmittedClaims";
        private const string DentalAppointmentUrlKey = "DentalAppointmentUrl";
        private const string OpticalAppointmentUrlKey = "OpticalAppointmentUrl";

        /// <summary>
        /// Every property reads or writes this store on each access and nothing is cached, so a
        /// value set through one instance is seen by any other instance using the same store.
        /// </summary>
        public GlobalSettings(IPreferences preferences)
        {
            this.Preferences = preferences;
        }

        /// <summary>
        /// To initialise the link to the preferences store within the application 
        /// </summary>
        public IPreferences Preferences { get; }

        /// <summary>
        /// To get or set the news url in the app. 
        /// </summary>
        public string NewsUrl
        {
            get => Preferences.Get(NewsUrlKey, NewsUrlDefault);
            set => Preferences.Set(NewsUrlKey, value);
        }

        /// <summary>
        /// To get or set the news url on the web. 
        /// </summary>
        public string NewsUrlWeb
        {
            get => Preferences.Get(NewsUrlWebKey, NewsUrlWebDefault);
            set => Preferences.Set(NewsUrlWebKey, value);
        }
        
        /// <summary>
        /// To get or set the web chat url in the share managed support page
        /// </summary>
        public string WebChatUrl
        {
            get => Preferences.Get(WebChatUrlKey, WebChatUrlDefault);
            set => Preferences.Set(WebChatUrlKey, value);
        } 
        
        /// <summary>
        /// To get or set the provider search url of the fund
        /// </summary>
        public string ProviderSearchUrl
        {
            get => Preferences.Get(ProviderSearchUrlKey, ProviderSearchUrlDefault);
            set => Preferences.Set(ProviderSearchUrlKey, value);
        }
        
        /// <summary>
        /// To get or set the URL of the fund’s privacy policy. 
        /// </summary>
        public string PrivacyPolicyUrl
        {
            get => Preferences.Get(PrivacyPolicyUrlKey, PrivacyPolicyUrlDefault);
            set => Preferences.Set(PrivacyPolicyUrlKey, value);
        }

        /// <summary>
        /// To get or set the URL of the fund’s direct debit account. 
        /// </summary>
        public string DirectDebitAgreementUrl
        {
            get => Preferences.Get(DirectDebitAgreementUrlKey, DirectDebitAgreementUrlDefault);
            set => Preferences.Set(DirectDebitAgreementUrlKey, value);
        }

        /// <summary>
        /// To get or set the URL of the fund’s help page. 
        /// </summary>
        public string HelpUrl
        {
            get => Preferences.Get(HelpUrlKey, HelpUrlDefault);
            set => Preferences.Set(HelpUrlKey, value);
        }

        /// <summary>
        /// To get or set the URL of the fund’s app page in the Apple App Store. 
        /// </summary>
        public string AppleAppStoreUrl
        {
            get => Preferences.Get(AppleAppStoreUrlKey, AppleAppStoreUrlDefault);
            set => Preferences.Set(AppleAppStoreUrlKey, value);
        }

        /// <summary>
        /// To get or set the URL of the fund’s app page in the Google Play Store. 
        /// </summary>
        public string GooglePlayStoreUrl
        {
            get => Preferences.Get(GooglePlayStoreUrlKey, GooglePlayStoreUrlDefault);
            set => Preferences.Set(GooglePlayStoreUrlKey, value);
        }

        /// <summary>
        /// To get or set the number of business days it takes to process the claim.
        /// </summary>
        public int NumOfBusinessDaysToProcess {
            // No range is checked on this or the other int settings; zero or a negative value is
            // stored and returned as given.
            get => Preferences.Get(NumOfBusinessDaysToProcessKey, NumOfBusinessDaysToProcessDefault);
            set => Preferences.Set(NumOfBusinessDaysToProcessKey, value);
        }
        
        /// <summary>
        /// To get or set the minimum characters the password must have.
        /// </summary>
        public int PasswordMinLength
        {
            get => Preferences.Get(PasswordMinLengthKey, PasswordMinLengthDefault);
            set => Preferences.Set(PasswordMinLengthKey, value);
        }
        
        /// <summary>
        /// To get or set the Ambulance Product Code. If set then the Member Dashboard will show Ambuance Cover instead of Cover details.
        /// </summary>
        public string AmbulanceProductCode
        {
            get => Preferences.Get(AmbulanceProductCodeKey, AmbulanceProductCodeDefault);
            set => Preferences.Set(AmbulanceProductCodeKey, value);
        }
        
        /// <summary>
        /// To get or set the Ambulance Only Extras Code. If set then the Member Dashboard will show Extras for Ambuance only with displaying premiums.
        /// </summary>
        public string AmbulanceOnlyExtrasCode
        {
            get => Preferences.Get(AmbulanceOnlyExtrasCodeKey, AmbulanceOnlyExtrasCodeDefault);
            set => Preferences.Set(AmbulanceOnlyExtrasCodeKey, value);
        }

        /// <summary>
        /// To get or set the number of days that callbacks are shown and in the system. If this is a variable based on Fund ServiceProvider, please default this to the max number of days that the system allows callbacks to be shown for.
        /// </summary>
        public int CallbackDays
        {
            get => Preferences.Get(CallbackDaysKey, CallbackDaysDefault);
            set => Preferences.Set(CallbackDaysKey, value);
        }

        /// <summary>
        /// To get or set the Member Perks Url. 
        /// </summary>
        public string MemberPerksUrl
        {
            get => Preferences.Get(MemberPerksUrlKey, MemberPerksUrlDefault);
            set => Preferences.Set(MemberPerksUrlKey, value);
        }

        /// <summary>
        /// To get or set external Cover Callback Url used for large funds which prompts the user to be taken outside of this app.
        /// </summary>
        public string CoverCallbackUrl
        {
            get => Preferences.Get(CoverCallbackUrlKey, CoverCallbackUrlDefault);
            set => Preferences.Set(CoverCallbackUrlKey, value);
        }
        
        /// <summary>
        /// To get or set the number of days when shows the newly submitted claims on dashboard.
        /// </summary>
        public int NumOfDaysToShowSubmittedClaims {
            get => Preferences.Get(NumOfDaysToShowSubmittedClaimsKey, NumOfDaysToShowSubmittedClaimsDefault);
            set => Preferences.Set(NumOfDaysToShowSubmittedClaimsKey, value);
        }

        /// <summary>
        /// To get or set the URL of the dental appointment booking website. Empty means no booking link.
        /// </summary>
        public string DentalAppointmentUrl
        {
            get => Preferences.Get(DentalAppointmentUrlKey, DentalAppointmentUrlDefault);
            set => Preferences.Set(DentalAppointmentUrlKey, value);
        }

        /// <summary>
        /// To get or set the URL of the optical appointment booking website. Empty means no booking link.
        /// </summary>
        public string OpticalAppointmentUrl
        {
            get => Preferences.Get(OpticalAppointmentUrlKey, OpticalAppointmentUrlDefault);
            set => Preferences.Set(OpticalAppointmentUrlKey, value);
        }
        
        /// <summary>
        /// To set or get Payment model. 
        /// </summary>
        public FundPaymentSettings PaymentSettings
        {
            // Each read builds a new object from four separately stored flags, so changing a
            // property on the result is not persisted until the whole object is assigned back.
            // Until stored: EmailReceiptEnabled, EmailReceiptDefault and SmsReceiptEnabled are
            // true, SmsReceiptDefault false.
            get => new FundPaymentSettings
            {
                EmailReceiptEnabled = Preferences.Get(nameof(FundPaymentSettings.EmailReceiptEnabled), true),
                EmailReceiptDefault = Preferences.Get(nameof(FundPaymentSettings.EmailReceiptDefault), true),
                SmsReceiptEnabled = Preferences.Get(nameof(FundPaymentSettings.SmsReceiptEnabled), true),
                SmsReceiptDefault = Preferences.Get(nameof(FundPaymentSettings.SmsReceiptDefault), false)
            };
            set
            {
                // Assigning null is ignored and leaves the stored values as they were; it does not
                // reset them to the defaults.
                if (value != null)
                {
                    // Keys come from the model's property names via nameof, so renaming a model
                    // property changes its storage key and the stored value is lost.
                    Preferences.Set(nameof(FundPaymentSettings.EmailReceiptEnabled), value.EmailReceiptEnabled);
                    Preferences.Set(nameof(FundPaymentSettings.EmailReceiptDefault), value.EmailReceiptDefault);
                    Preferences.Set(nameof(FundPaymentSettings.SmsReceiptEnabled), value.SmsReceiptEnabled);
                    Preferences.Set(nameof(FundPaymentSettings.SmsReceiptDefault), value.SmsReceiptDefault);
                }
            }
        }

        /// <summary>
        /// To set or get DependantManagement model. 
        /// </summary>
        public DependantManagementSettings DependantManagementSettings
        {
            get
            {
                // StudyPeriods is stored as JSON text of a string-to-string dictionary; missing or
                // blank text gives a null dictionary, not an empty one.
                var studyPeriod = Preferences.Get(nameof(DependantManagementSettings.StudyPeriods), default(string));

                // Stored text that is not a JSON object of string values makes the deserializer
                // throw, so the whole getter fails rather than falling back.
                var studyPeriods = !string.IsNullOrWhiteSpace(studyPeriod) ?
                    JsonSerializer.Deserialize<Dictionary<string, string>>(studyPeriod)
                    : default;

                // Until stored: ChildEndAge 21, StudentEndAge 32, ShowTransferDependantConsent and
                // ShowExtendedFamilyFlow true, WebFormForExtendedCoverUrl null, all other flags
                // false. The result is a fresh snapshot; edits persist only when assigned back.
                return new DependantManagementSettings
                {
                    EnsureFullTimeStudent = Preferences.Get(nameof(DependantManagementSettings.EnsureFullTimeStudent), false),
                    CaptureStudentStudyPeriod = Preferences.Get(nameof(DependantManagementSettings.CaptureStudentStudyPeriod), false),
                    CaptureYearOfStudyConcludes = Preferences.Get(nameof(DependantManagementSettings.CaptureYearOfStudyConcludes), false),
                    ChildEndAge = Preferences.Get(nameof(DependantManagementSettings.ChildEndAge), 21),
                    StudentEndAge = Preferences.Get(nameof(DependantManagementSettings.StudentEndAge), 32),
                    ShowTransferDependantConsent = Preferences.Get(nameof(DependantManagementSettings.ShowTransferDependantConsent), true),
                    PrefillAddressForTransferDependant = Preferences.Get(nameof(DependantManagementSettings.PrefillAddressForTransferDependant), false),
                    AutoDismissAlertsAfterCallbackRequested = Preferences.Get(nameof(DependantManagementSettings.AutoDismissAlertsAfterCallbackRequested), false),
                    WebFormForExtendedCoverUrl = Preferences.Get(nameof(DependantManagementSettings.WebFormForExtendedCoverUrl), default(string)),
                    FamilyExtendedRestrictedToHospitalCover = Preferences.Get(nameof(DependantManagementSettings.FamilyExtendedRestrictedToHospitalCover), false),
                    RemoveExtendedFamilyFlow= Preferences.Get(nameof(DependantManagementSettings.RemoveExtendedFamilyFlow), false),
                    TransferCoverFlowRequiresContactFund = Preferences.Get(nameof(DependantManagementSettings.TransferCoverFlowRequiresContactFund), false),
                    ShowExtendedFamilyFlow = Preferences.Get(nameof(DependantManagementSettings.ShowExtendedFamilyFlow), true),
                    StudyPeriods = studyPeriods
            };
            }
            set
            {
                // As with payment settings, null is ignored rather than clearing stored values.
                if (value != null)
                {
                    // A null StudyPeriods is stored as "{}", so after a round trip it reads back
                    // as an empty dictionary; only a never-written key gives null.
                    var studyPeriods = JsonSerializer.Serialize(value.StudyPeriods ?? new Dictionary<string, string>());

                    Preferences.Set(nameof(DependantManagementSettings.EnsureFullTimeStudent), value.EnsureFullTimeStudent);
                    Preferences.Set(nameof(DependantManagementSettings.CaptureStudentStudyPeriod), value.CaptureStudentStudyPeriod);
                    Preferences.Set(nameof(DependantManagementSettings.CaptureYearOfStudyConcludes), value.CaptureYearOfStudyConcludes);
                    Preferences.Set(nameof(DependantManagementSettings.ChildEndAge), value.ChildEndAge);
                    Preferences.Set(nameof(DependantManagementSettings.StudentEndAge), value.StudentEndAge);
                    Preferences.Set(nameof(DependantManagementSettings.ShowTransferDependantConsent), value.ShowTransferDependantConsent);
                    Preferences.Set(nameof(DependantManagementSettings.PrefillAddressForTransferDependant), value.PrefillAddressForTransferDependant);
                    Preferences.Set(nameof(DependantManagementSettings.AutoDismissAlertsAfterCallbackRequested), value.AutoDismissAlertsAfterCallbackRequested);
                    Preferences.Set(nameof(DependantManagementSettings.WebFormForExtendedCoverUrl), value.WebFormForExtendedCoverUrl);
                    Preferences.Set(nameof(DependantManagementSettings.FamilyExtendedRestrictedToHospitalCover), value.FamilyExtendedRestrictedToHospitalCover);
                    Preferences.Set(nameof(DependantManagementSettings.RemoveExtendedFamilyFlow), value.RemoveExtendedFamilyFlow);
                    Preferences.Set(nameof(DependantManagementSettings.TransferCoverFlowRequiresContactFund), value.TransferCoverFlowRequiresContactFund);
                    Preferences.Set(nameof(DependantManagementSettings.ShowExtendedFamilyFlow), value.ShowExtendedFamilyFlow);
                    Preferences.Set(nameof(DependantManagementSettings.StudyPeriods), studyPeriods);
                }
            }
        }
        
        /// <summary>
        /// To set or get Rebate model. 
        /// </summary>
        public RebateSettings RebateSettings
        {
            // Until stored, every flag is false and MedicareCardNameRegexValidation is an empty
            // string rather than null. The same snapshot rule applies.
            get => new RebateSettings
            {
                CaptureMedicareCardColour = Preferences.Get(nameof(RebateSettings.CaptureMedicareCardColour), false),
                PrefillMemberData=Preferences.Get(nameof(RebateSettings.PrefillMemberData), false),
                ShowPolicyDetailsStep=Preferences.Get(nameof(RebateSettings.ShowPolicyDetailsStep), false),
                ShowMedicareDetailsBeforeIncomeTier=Preferences.Get(nameof(RebateSettings.ShowMedicareDetailsBeforeIncomeTier), false),
                AllowUpdateDatePremiumReductionToCommence=Preferences.Get(nameof(RebateSettings.AllowUpdateDatePremiumReductionToCommence), false),
                MedicareCardNameRegexValidation=Preferences.Get(nameof(RebateSettings.MedicareCardNameRegexValidation), string.Empty),
                AllowMedicareNumberPrefilling=Preferences.Get(nameof(RebateSettings.AllowMedicareNumberPrefilling), false)
            };
            set
            {
                if (value != null)
                {
                    Preferences.Set(nameof(RebateSettings.CaptureMedicareCardColour), value.CaptureMedicareCardColour);
                    Preferences.Set(nameof(RebateSettings.PrefillMemberData), value.PrefillMemberData);
                    Preferences.Set(nameof(RebateSettings.ShowPolicyDetailsStep), value.ShowPolicyDetailsStep);
                    Preferences.Set(nameof(RebateSettings.ShowMedicareDetailsBeforeIncomeTier), value.ShowMedicareDetailsBeforeIncomeTier);
                    Preferences.Set(nameof(RebateSettings.AllowUpdateDatePremiumReductionToCommence), value.AllowUpdateDatePremiumReductionToCommence);
                    Preferences.Set(nameof(RebateSettings.MedicareCardNameRegexValidation), value.MedicareCardNameRegexValidation);
                    Preferences.Set(nameof(RebateSettings.AllowMedicareNumberPrefilling), value.AllowMedicareNumberPrefilling);
                    
                }
            }
        }
    }
}
