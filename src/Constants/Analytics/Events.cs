/*
 * A flat set of string constants, each naming one user action or outcome: sign-in, claims, the
 * dashboard, benefits, contact details, documents, branches, payments, dependants and rebates.
 * Every member is a compile-time const, so its value is copied into each caller when that caller
 * is built, and changing a value means rebuilding every assembly that uses it. Callers receive the
 * string value, not the member name, so a rename is harmless but an edited value becomes a
 * different event string.
 */
namespace Fusion.MobileHealthFund.Core.Constants.Analytics
{
	/// <summary>
	/// Members are grouped by screen or flow, with blank lines between groups. Most values are
	/// lower snake case; the payment group is the exception noted below.
	/// </summary>
	public class Events
	{
		/// <summary>
		/// SignIn and Register mark the button press, while Registered and SignInSuccessful mark
		/// the finished step, so a tap and its outcome carry separate values.
		/// </summary>
		public const string SignIn = "sign_in_pressed";
		public const string Register = "register_pressed";
		public const string Registered = "registered_in_app";
		public const string TermsAndConditions = "terms_conditions_pressed";
		/// <summary>
		/// Two values for one yes/no choice; a caller sends one or the other, never a boolean
		/// parameter.
		/// </summary>
		public const string BiometricsEnabled = "biometrics_enabled";
		public const string BiometricsNotEnabled = "biometrics_not_enabled";

		public const string SignInSuccessful = "sign_in_successful";
		/// <summary>
		/// The success and failure of the code step each have their own value rather than sharing
		/// one with a result flag.
		/// </summary>
		public const string MfaCodeSignInSuccessful = "mfa_code_sign_in_successful";
		public const string MfaCodeSignInUnsuccessful = "mfa_code_sign_in_unsuccessful";

		/// <summary>
		/// Three separate values, one for each response a user can give to the trusted-device
		/// prompt.
		/// </summary>
		public const string TrustedDeviceEnabled = "trusted_device_enabled_tapped";
		public const string TrustedDeviceNotNow = "trusted_device_not_now_tapped";
		public const string TrustedDeviceNotShowAgain = "trusted_device_not_show_again_tapped";

		/// <summary>
		/// The value reads "claims_search" while the member is named ClaimsSearched; search by
		/// value when tracing where an event string comes from.
		/// </summary>
		public const string ClaimsSearched = "claims_search";
		public const string PhoneNumberTapped = "phone_number_tapped";

		public const string UserStartsClaimSubmission = "user_starts_claim_submission";
		public const string AddTapped = "add_tapped";
		public const string CameraIconTapped = "camera_icon_tapped";
		public const string PhotosIconTapped = "photos_icon_tapped";

		public const string PdfIconTapped = "pdf_icon_tapped";

		/// <summary>
		/// A composite format string, not a finished value. For example,
		/// string.Format(PhotoRemovedX, 2) gives "photo_removed_2". Sent unformatted, it keeps the
		/// literal "{0}".
		/// </summary>
		public const string PhotoRemovedX = "photo_removed_{0}";

		public const string ReferenceEntered = "reference_entered";

		public const string ClaimItemSelected = "claim_item_selected";

		public const string ClaimSubmittedTapped = "claim_submitted_tapped";
		public const string UserUpdatesEmail = "user_updates_email";
		public const string EmailUpdated = "email_updated";
		/// <summary>
		/// This value ends in "complete", while DocumentSubmittedComplete's value ends in
		/// "completed". Each is used exactly as written, so match on the value, not on the member
		/// name.
		/// </summary>
		public const string ClaimSubmittedCompleted = "claim_submitted_complete";
		public const string MakeAnotherClaimTapped = "make_another_claim_tapped";

		/// <summary>
		/// One value per dashboard control, all sharing the "dashboard_" prefix so they sort
		/// together.
		/// </summary>
		public const string DashboardClaimsButtonTapped = "dashboard_claims_button_tapped";
		public const string DashboardBenefitsButtonTapped = "dashboard_benefits_button_tapped";
		public const string DashboardInboxButtonTapped = "dashboard_inbox_button_tapped";
		public const string DashboardClaimsHistoryTapped = "dashboard_claims_history_tapped";
		public const string DashboardSubmitClaimTapped = "dashboard_submit_claim_tapped";
		public const string DashboardMemberToggled = "dashboard_member_toggled";
        public const string DashboardNotifcationsHistoryTapped = "dashboard_notifications_history_tapped";

		public const string MenuItemTapped = "menu_item_tapped";
		public const string BenefitTapped = "benefit_tapped";
		public const string MemberChanged = "member_changed";
		public const string BenefitDetailsViewed = "benefit_details_viewed";
		public const string BenefitBreakdownTapped = "benefit_breakdown_tapped";
		public const string PolicyDetailsViewed = "policy_details_viewed";
		public const string BenefitBreakdownViewed = "benefit_breakdown_viewed";
        public const string NewsStoryViewed = "news_story_viewed";
		public const string UserForgottenPassword = "user_forgotten_password";
		public const string ChangePasswordTapped = "change_password_tapped";
		public const string ChangePasswordSuccessful = "change_password_successful";
		public const string UpdatePlanFrequencyTapped = "update_plan_frequency_tapped";
		public const string ProductDescriptionTapped = "product_description_tapped";
		public const string ChangeCoverTapped = "change_cover_tapped";

		public const string HelpMembershipTapped = "help_membership_tapped";
		public const string HelpClaimsTapped = "help_claims_tapped";
		public const string HelpContactUsTapped = "help_contact_us_tapped";

		/// <summary>
		/// The tapped set covers six contact fields: mobile, home phone, work phone, email, home
		/// address and postal address. The updated set below repeats those six and adds
		/// contribution and benefit accounts, making eight.
		/// </summary>
		public const string MemberContactDetailMobileTapped = "member_contact_detail_mobile_tapped";
		public const string MemberContactDetailHomePhoneTapped = "member_contact_detail_home_phone_tapped";
		public const string MemberContactDetailWorkPhoneTapped = "member_contact_detail_work_phone_tapped";
		public const string MemberContactDetailEmailTapped = "member_contact_detail_email_tapped";
		public const string MemberContactDetailHomeAddressTapped = "member_contact_detail_home_address_tapped";
		public const string MemberContactDetailPostalAddressTapped = "member_contact_detail_postal_address_tapped";
		public const string MemberUpdatedMobile = "member_updated_mobile";
		public const string MemberUpdatedHomePhone = "member_updated_home_phone";
		public const string MemberUpdatedWorkPhone = "member_updated_work_phone";
		public const string MemberUpdatedEmail = "member_updated_email";
		public const string MemberUpdatedHomeAddress = "member_updated_home_address";
		public const string MemberUpdatedPostalAddress = "member_updated_postal_address";
		public const string MemberUpdatedContributionAccount = "member_updated_contribution_account";
		public const string MemberUpdatedBenefitAccount = "member_updated_benefit_account";
		/// <summary>
		/// Three values in card-ordering order: members are added, then the order is placed, then
		/// the card is ordered.
		/// </summary>
		public const string MembersAddedToCard = "members_added_to_card";
		public const string MemberTappedPlaceOrder = "member_tapped_place_order";
		public const string MemberCardOrdered = "member_card_ordered";

		/// <summary>
		/// Upload flow values run from intent, to submit tap, to completion, to starting again.
		/// </summary>
		public const string UserWantsToUploadDocument = "user_wants_to_upload_document";
		public const string DocumentSubmittedTapped = "document_submitted_tapped";
		public const string DocumentSubmittedComplete = "document_submitted_completed";
		public const string SubmitAnotherDocumentTapped = "submit_another_document_tapped";

		/// <summary>
		/// Map and branch values: a point tap, its detail, then the actions offered for a branch.
		/// </summary>
		public const string MapPointTapped = "map_point_tapped";
		public const string MapPointDetail = "map_point_detail";
		public const string BranchOpeningHoursTapped = "branch_opening_hours_tapped";
		public const string BranchPhoneNumberTapped = "branch_phone_number_tapped";
		public const string BranchGetDirections = "branch_get_directions_tapped";

		public const string AlertDismissed = "alert_dismissed";

		public const string InboxSearched = "inbox_searched";
		/// <summary>
		/// Two values, one for each channel a password reset can be sent through.
		/// </summary>
		public const string ResetPasswordMobileSelected = "reset_password_mobile_selected";
		public const string ResetPasswordEmailSelected = "reset_password_email_selected";

		/// <summary>
		/// Payment values keep upper-case letters exactly where written, e.g.
		/// "user_starts_Payment_process". A lower-cased copy is a different string, so copy these
		/// literally.
		/// </summary>
		public const string UserStartsPaymentProcess = "user_starts_Payment_process";
		public const string PaymentAmountEntered = "payment_amount_entered";
		public const string EnteredPaymentCreditCardView = "entered_payment_credit_card_view";
		public const string PaymentSubmittedCompleted = "payment_submitted_complete";
		public const string PaymentDateEntered = "payment_date_entered";

		// Payment Screens Events
		public const string PaymentIntroAmountButtonTapped = "Payment_intro_amount_button_tapped";
		/// <summary>
		/// Mixed case also appears inside these values, as in
		/// "Payment_intro_Paid_Date_button_tapped"; keep the spelling byte for byte.
		/// </summary>
		public const string PaymentIntroPaidDateButtonTapped = "Payment_intro_Paid_Date_button_tapped";
		public const string PaymentUpdateByDateButtonTapped = "Payment_update_by_date_button_tapped";
		public const string PaymentUpdateAmountButtonTapped = "Payment_update_amount_button_tapped";
        public const string PaymentMemberSignInButtonTapped = "payment_Member_sign_in_button_tapped";

        public const string DirectDebitTermsAndConditions = "direct_debit_terms_conditions_pressed";

        // Dependants
        public const string ManageDependantTapped = "manage_dependant_tapped";
        /// <summary>
        /// Dependant values end in "_successful" except DependantEndCoverSuccessful, whose value is
        /// just "dependant_end_cover".
        /// </summary>
        public const string DependantFamilyCoverSuccessful = "dependant_family_cover_successful";
        public const string DependantTransferCoverSuccessful = "dependant_transfer_cover_successful";
        public const string DependantStudentDeclarationSuccessful = "dependant_student_declaration_successful";
        /// <summary>
        /// Code that selects dependant outcomes by the "_successful" suffix will not match this
        /// value.
        /// </summary>
        public const string DependantEndCoverSuccessful = "dependant_end_cover";

        // Rebate
        public const string RebateDeclarationSuccessful = "rebate_declaration_successful";
        /// <summary>
        /// Rebate outcomes, one value per kind of declaration or update.
        /// </summary>
        public const string RebateUpdateIncomeSuccessful = "rebate_update_income_successful";
        public const string RebateUpdateMedicareSuccessful = "rebate_update_medicare_successful";

        public const string AddPeopleTapped = "add_people_tapped";
    }
}
