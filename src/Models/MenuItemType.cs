/*
 * A flat list of 44 menu entries. Group members such as Membership, Settings and Claims are each
 * followed by members that share their prefix, while Legal is followed by PrivacyPolicy,
 * TermsAndConditions and AppInfo, which do not. Values are implicit and sequential, so Null is 43,
 * not 0, and default(MenuItemType) is Membership.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public enum MenuItemType
    {
        Membership,
        MembershipPolicy,
        MembershipPeople,
        MembershipCover,
        MembershipBenefitLimits,
        MembershipContact,
        MembershipRequestCard,
        ContactUs,
        ContactEmail,
        ContactPhone,
        ContactFindUs,
        ContactWebsite,
        ContactFacebook,
        ContactNewEnquiry,
        StoriesAndNews,
        SubmitDocument,
        Settings,
        SettingsForgotPassword,
        SettingsChangePassword,
        SettingsFaceId,
        SettingsFingerprint,
        SettingsResetApp,
        SignIn,
        SignOut,
        Help,
        Feedback,
        Legal,
        PrivacyPolicy,
        TermsAndConditions,
        AppInfo,
        Claims,
        ClaimsHistory,
        ClaimsSubmit,
        Providers,
        Inbox,
        MakeAPayment,
        ContributionAccount,
        BenefitAccount,
        TaxStatements,
        GovernmentRebate,
        MemberPerks,
        Home,
        WebChat,
        Null
    }
}
