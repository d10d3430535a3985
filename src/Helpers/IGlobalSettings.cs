/*
 * Declares app-wide configuration as settable properties: web addresses for news, chat, provider
 * search, policies, help, perks, appointments and the two app stores; numbers such as day counts
 * and the minimum password length; product codes; and three nested settings objects for payments,
 * dependant management and rebates. Every member has both a getter and a setter, so any holder of
 * the interface can overwrite any value.
 */
using Fusion.MobileHealthFund.Core.Models;

namespace Fusion.MobileHealthFund.Core.Helpers
{
    public interface IGlobalSettings
    {
        string NewsUrl { get; set; }

        string NewsUrlWeb { get; set; }

        string WebChatUrl { get; set; }

        string ProviderSearchUrl { get; set; }

        string PrivacyPolicyUrl { get; set; }

        string DirectDebitAgreementUrl { get; set; }

        string HelpUrl { get; set; }

        string AppleAppStoreUrl { get; set; }

        string GooglePlayStoreUrl { get; set; }

        int NumOfBusinessDaysToProcess { get; set; }

        int NumOfDaysToShowSubmittedClaims { get; set; }

        int PasswordMinLength { get; set; }

        string AmbulanceProductCode { get; set; }

        string AmbulanceOnlyExtrasCode { get; set; }

        int CallbackDays { get; set; }

        string MemberPerksUrl { get; set; }

        string CoverCallbackUrl { get; set; }

        string DentalAppointmentUrl { get; set; }

        string OpticalAppointmentUrl { get; set; }

        FundPaymentSettings PaymentSettings { get; set; }

        DependantManagementSettings DependantManagementSettings {get;set;}

        RebateSettings RebateSettings { get; set; }
    }
}
