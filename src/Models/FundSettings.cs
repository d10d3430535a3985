/*
 * Per-fund configuration: URLs for web content and app stores, numeric limits, product codes, and
 * nested payment, dependant and rebate settings.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class FundSettings
    {
        /// <summary>
        /// Starts as a new instance, so it is not null unless a caller or deserializer assigns
        /// null.
        /// </summary>
        public FundPaymentSettings PaymentSettings { get; set; } = new FundPaymentSettings();

        public string NewsUrl { get; set; }

        public string NewsUrlWeb { get; set; }
        
        public string WebChatUrl { get; set; }

        public string ForgotPasswordUrl { get; set; }

        public string ProviderSearchUrl { get; set; }

        public string PrivacyPolicyUrl { get; set; }

        public string DirectDebitAgreementUrl { get; set; }

        public string HelpUrl { get; set; }

        public string AppleAppStoreUrl { get; set; }

        public string GooglePlayStoreUrl { get; set; }

        public string MemberPerksUrl { get; set; }

        public string CoverCallbackUrl { get; set; }

        public int NumOfBusinessDaysToProcess { get; set; }

        /// <summary>
        /// Nullable, so a missing value stays distinct from zero.
        /// </summary>
        public int? PasswordMinLength { get; set; }

        public string AmbulanceProductCode { get; set; }

        public string AmbulanceOnlyExtrasCode { get; set; }

        public int NumOfDaysToShowSubmittedClaims { get; set; }

        /// <summary>
        /// Nullable like PasswordMinLength; null means no value was supplied.
        /// </summary>
        public int? CallbackDays { get; set; }

        public DependantManagementSettings DependantManagementSettings { get; set; }

        public RebateSettings RebateSettings { get; set; }
    }
}
