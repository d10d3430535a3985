/*
 * Holds only public string constants, one per app screen or flow step, with no state or methods,
 * so nothing depends on call order. Most values are lowercase words joined by underscores, and the
 * steps of one flow share a prefix such as submit_claim_ or rebate_declaration_. Because the
 * members are const, the compiler copies each value into every assembly that uses it, so an edited
 * value reaches those assemblies only after they are rebuilt. Renaming a member leaves its string
 * unchanged; only editing the value changes what callers receive.
 */
namespace Fusion.MobileHealthFund.Core.Constants.Analytics
{
    /// <summary>
    /// The names of the screens for analytics.
    /// </summary>
    public static class Screens
    {
        /// <summary>
        /// The value is welcome_screen, not start. Several members here differ from their strings,
        /// so match a string seen outside the code by searching the values, not the names.
        /// </summary>
        public const string Start = "welcome_screen";
        public const string SignIn = "sign_in";
        /// <summary>
        /// The MFA members share the mfa_ prefix and cover code entry, delivery selection, an entry
        /// error and the no-communication case.
        /// </summary>
        public const string MfaCodeEntry = "mfa_code_entry";
        public const string MfaCodeDeliverySelection = "mfa_code_delivery_selection";
        public const string MfaCodeEntryError = "mfa_code_entry_error";
        public const string MfaNoCommunication = "mfa_no_communication";
        public const string Register = "register";
        /// <summary>
        /// These are two distinct values; the updated variant adds _updated to the base string.
        /// </summary>
        public const string TermsAndConditions = "terms_and_conditions";
        public const string TermsAndConditionsUpdated = "terms_and_conditions_updated";
        public const string Dashboard = "dashboard";
        public const string RegisterSuccess = "register_success";
        public const string SignInBiometrics = "sign_in_biometrics";
        public const string TrustedDevice = "trusted_device";
        /// <summary>
        /// The value ends in member_select, not member_selection as the name suggests.
        /// </summary>
        public const string SignInMemberSelection = "sign_in_member_select";
        /// <summary>
        /// Claims maps to claims_overview and Claim maps to claim_detail, so the plural and
        /// singular names point at different strings.
        /// </summary>
        public const string Claims = "claims_overview";
        public const string Claim = "claim_detail";
        public const string ClaimSearch = "search_claims";
        /// <summary>
        /// The submit-claim steps share submit_claim_. Images maps to photo, Summary to review and
        /// Success to complete, which the names do not show.
        /// </summary>
        public const string AddClaimIntro = "submit_claim_intro";
        public const string AddClaimImages = "submit_claim_photo";
        public const string AddClaimBenefitAccount = "submit_claim_benefit_account";
        public const string AddClaimReferenceEntry = "submit_claim_reference";
        public const string AddClaimType = "submit_claim_type";
        public const string AddClaimSummary = "submit_claim_review";
        public const string AddClaimSuccess = "submit_claim_complete";
        /// <summary>
        /// The strings shift here: Benefit maps to benefit_details, while BenefitDetails maps to
        /// benefit_breakdown, so the two are easy to mix up.
        /// </summary>
        public const string Benefits = "benefit_limits";
        public const string Benefit = "benefit_details";
        public const string BenefitDetails = "benefit_breakdown";
        public const string News = "news_and_stories";
        /// <summary>
        /// CurrentPassword is change_password_start, and the success value below ends in
        /// successful, not success.
        /// </summary>
        public const string CurrentPassword = "change_password_start";
        public const string NewPassword = "change_password_enter_new";
        public const string ChangePasswordSuccess = "change_password_successful";
        public const string Policy = "policy_details";
        /// <summary>
        /// Members maps to people_covered, which shares no word with the name.
        /// </summary>
        public const string Members = "people_covered";
        public const string Help = "help_overview";
        public const string HelpClaims = "claims_help";
        public const string HelpMembership = "membership_help";
        public const string HelpContactUs = "contact_us_help";
        public const string HelpGeneral = "general_help";
        /// <summary>
        /// Contact-detail updates share member_updates_, with one value for each phone kind, email
        /// and address kind. UpdateContributionAccount further down uses the same prefix.
        /// </summary>
        public const string MembershipContactDetails = "member_contact_details";
        public const string UpdatePhoneMobile = "member_updates_mobile";
        public const string UpdatePhoneHome = "member_updates_home_phone";
        public const string UpdatePhoneWork = "member_updates_work_phone";
        public const string UpdateEmailAddress = "member_updates_email";
        public const string UpdateAddressHome = "member_updates_home_address";
        public const string UpdateAddressPostal = "member_updates_postal_address";
        /// <summary>
        /// Document submission values share submit_a_document_, but the RequestCard members sit
        /// between them in declaration order, so group by value prefix rather than by position.
        /// </summary>
        public const string DocumentSelection = "submit_a_document_select";
        public const string DocumentIntro = "submit_a_document_start";
        public const string DocumentImages = "submit_a_document_photo";
        public const string RequestCard = "order_membership_card_start";
        public const string RequestCardSummary = "order_membership_card_review";
        public const string RequestCardSuccess = "order_membership_card_success";
        public const string DocumentReference = "submit_a_document_reference";
        public const string DocumentSummary = "submit_a_document_review";
        public const string DocumentSuccess = "submit_a_document_complete";
        public const string FindUsMap = "find_us_map";
        public const string FindUsList = "find_us_list";
        /// <summary>
        /// FindUsDetails maps to map_point_detail and lacks the find_us_ prefix of its two
        /// neighbours.
        /// </summary>
        public const string FindUsDetails = "map_point_detail";
        public const string AppInfo = "app_info";
        public const string FeedbackSelection = "feedback_select";
        public const string FeedbackMessage = "feedback_message";
        public const string FeedbackUpdateName = "feedback_name";
        public const string FeedbackSummary = "feedback_review";
        public const string FeedbackSuccess = "feedback_complete";
        /// <summary>
        /// SettingsBiometric maps to biometric_overview, and Onboarding on the next line maps to
        /// intro_screen.
        /// </summary>
        public const string SettingsBiometric = "biometric_overview";
        public const string Onboarding = "intro_screen";
        public const string UpdateCards = "update_cards_screen";
        public const string Menu = "menu";
        /// <summary>
        /// All reset-password values start with reset_password_ and cover the start, outcome,
        /// communication choice, code and new-password steps.
        /// </summary>
        public const string ResetPasswordStart = "reset_password_start";
        public const string ResetPasswordSuccess = "reset_password_success";
        public const string ResetPasswordError = "reset_password_error";
        public const string ResetPasswordSelectCommunication = "reset_password_select_communication";
        public const string ResetPasswordNoCommunication = "reset_password_no_communication";
        public const string ResetPasswordCodeEntry = "reset_password_code_entry";
        public const string ResetPasswordCodeError = "reset_password_code_error";
        public const string ResetPasswordNewPassword = "reset_password_new_password";
        /// <summary>
        /// The inbox values build on the plain inbox string: search, search results, message and
        /// message attachment.
        /// </summary>
        public const string Inbox = "inbox";
        public const string InboxSearch = "inbox_search";
        public const string InboxSearchResults = "inbox_search_results";
        public const string InboxMessage = "inbox_message";
        public const string InboxMessageAttachment = "inbox_message_attachment";
        /// <summary>
        /// Payment steps have no shared prefix, so the names alone link them; the update members
        /// reuse the payment wording.
        /// </summary>
        public const string PaymentIntro = "payment_intro";
        public const string EnterPaymentAmount = "enter_payment_amount";
        public const string EnterCreditCard = "enter_credit_card";
        public const string ReviewPayment = "review_payment";
        public const string EnterPaymentDate = "enter_payment_date";
        public const string UpdatePaymentAmount = "update_payment_amount";
        public const string UpdatePaymentByDate = "update_payment_by_date";
        public const string PaymentUnsuccessful = "Payment_unsuccessful";
        public const string ContributionAccount = "contribution_account";
        public const string UpdateContributionAccount = "member_updates_contribution_account";
        public const string BenefitAccount = "benefit_account";
        /// <summary>
        /// Register steps share register_, separate from the plain register value declared with the
        /// sign-in members above.
        /// </summary>
        public const string RegisterSelectCommunication = "register_select_communication";
        public const string RegisterEnterPassword = "register_enter_password";
        public const string RegisterPasswordCodeError = "register_password_code_error";
        public const string RegisterNoCommunication = "register_no_communication";
        public const string TaxStatements = "tax_statements";
        public const string YourCover = "your_cover";
        public const string SearchYourCover = "search_your_cover";
        public const string NotificationsHistory = "notifications_history";
        public const string PrivacyPolicy = "privacy_policy";
        /// <summary>
        /// Dependant values all start with dependant_, then split into family cover, transfer
        /// cover, web form and student declaration groups.
        /// </summary>
        public const string DependantCover = "dependant_cover";
        public const string DependantEndCover = "dependant_end_cover";
        public const string DependantFamilyCoverDate = "dependant_family_cover_date";
        public const string DependantFamilyCoverSuccess = "dependant_family_cover_success";
        public const string DependantFamilyCoverSummary = "dependant_family_cover_summary";
        public const string DependantFamilyCover = "dependant_family_cover";
        public const string DependantTransferCoverAddress = "dependant_transfer_cover_address";
        public const string DependantTransferCoverInfo = "dependant_transfer_cover_info";
        public const string DependantTransferCoverDetails = "dependant_transfer_cover_details";
        public const string DependantTransferCoverSuccess = "dependant_transfer_cover_success";
        public const string DependantTransferCoverSummary = "dependant_transfer_cover_summary";
        public const string DependantTransferCoverType = "dependant_transfer_cover_type";
        public const string DependantTransferCoverUpdateAddress = "dependant_transfer_cover_update_address";
        public const string DependantTransferCoverUpdateDate = "dependant_transfer_cover_update_date";
        public const string DependantTransferCoverUpdateType = "dependant_transfer_cover_update_type";
        public const string DependantTransferCoverUpdateEmail = "dependant_transfer_cover_update_email";
        public const string DependantTransferCoverUpdatePhone = "dependant_transfer_cover_update_phone";
        public const string DependantTransferCover = "dependant_transfer_cover";
        public const string DependantWebFormSuccess = "dependant_web_form_success";
        public const string DependantStudentDeclarationSuccess = "dependant_student_declaration_success";
        public const string DependantStudentDeclaration = "dependant_student_declaration";
        public const string DependantStudentStatus = "dependant_student_status";
        /// <summary>
        /// Rebate declaration steps share rebate_declaration_, and each update step adds update_
        /// after that prefix.
        /// </summary>
        public const string RebateDeclarationDetails = "rebate_declaration_details";
        public const string RebateDeclarationError = "rebate_declaration_error";
        public const string RebateDeclarationIncome = "rebate_declaration_income";
        public const string RebateDeclarationIntro = "rebate_declaration_intro";
        public const string RebateDeclarationMedicare = "rebate_declaration_medicare";
        public const string RebateDeclarationOtherPeople = "rebate_declaration_other_people";
        public const string RebateDeclarationPolicyDetails = "rebate_declaration_policy_details";
        public const string RebateDeclarationReview = "rebate_declaration_review";
        public const string RebateDeclarationSuccess = "rebate_declaration_success";
        public const string RebateDeclarationUpdateIncome = "rebate_declaration_update_income";
        public const string RebateDeclarationUpdateMedicare = "rebate_declaration_update_medicare";
        public const string RebateDeclarationUpdateOtherPeople = "rebate_declaration_update_other_people";
        public const string RebateDeclarationUpdatePolicyDetails = "rebate_declaration_update_policy_details";
        public const string RebateDeclarationUpdateYourDetails = "rebate_declaration_update_your_details";
        public const string RebateDeclarationYourDetails = "rebate_declaration_your_details";
        /// <summary>
        /// RebateUpdateIncome and RebateUpdateMedicare use rebate_update_, distinct from the
        /// rebate_declaration_update_ values above, so the two pairs never compare equal.
        /// </summary>
        public const string RebateUpdateIncome = "rebate_update_income";
        public const string RebateUpdateMedicare = "rebate_update_medicare";
    }
}
