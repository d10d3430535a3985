/*
 * Names nineteen content items, covering terms, help pages, payment and claim terms, rebate
 * declaration texts, hospital cover, privacy and change-cover information. Values run 0 to 18 in
 * declaration order, so inserting a member shifts every later number.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public enum ContentType
    {
        TermsAndConditions,
        ClaimsHelp,
        MembershipHelp,
        ContactUsHelp,
        PaymentTerms,
        ClaimSubmissionTerms,
        RebateDeclarationIntro,
        RebateDeclarationSummary,
        RebateDeclarationPrivacy,
        RebateDeclarationIncomeDetails,
        HospitalCoverTerms,
        HospitalCoverInfo,
        PrivacyPolicy,
        GeneralHelp,
        ChangeCoverGeneralInfo,
        ChangeCoverHospitalInfo,
        ChangeCoverExtrasInfo,
        ChangeCoverReviewInfo,
        AddPersonReviewInfo
    }
}
