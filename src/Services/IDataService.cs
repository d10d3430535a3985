/*
 * Defines the data-access contract the app's core code calls for sign-in, registration, password
 * reset, membership details, claims, inbox, payments, cover changes, rebates and adding people to
 * a membership. Most members are asynchronous and take a CancellationToken, so callers can abandon
 * a request. A few members are plain synchronous calls, so whatever they return must already be at
 * hand. Results come back as the model types imported above, with nullable returns and tuples
 * where a value or count may be absent. The interface itself holds no state and enforces no call
 * order; each implementation decides how it fetches, caches and clears data.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.AddPeople;
using Fusion.MobileHealthFund.Core.Models.ChangeCover;
using Fusion.MobileHealthFund.Core.Models.Payment;
using Fusion.MobileHealthFund.Core.Models.PaymentDetail;
using Fusion.MobileHealthFund.Core.Models.PersonVerification;

namespace Fusion.MobileHealthFund.Core.Services
{
    /// <summary>
    /// Callers depend only on these members, so any class that implements all of them can serve as
    /// the data source.
    /// </summary>
    public interface IDataService
    {
        /// <summary>
        /// These clear and reset members return void and take no token, so they finish before
        /// returning and cannot be cancelled; the signatures do not say which stored values each
        /// one drops.
        /// </summary>
        void ClearUserCache();
        void ClearSystemCache();
        void ClearInMemeryRememberMFAToken();
        void ResetFund();
        /// <summary>
        /// Both onboarding lists are returned directly rather than as tasks, so the items must be
        /// available without awaiting.
        /// </summary>
        IList<OnboardingItem> GetOnboardingItems();
        IList<OnboardingItem> GetUpdateCardsItems();
        Task<string> GetClaimSubmissionTerms(CancellationToken cancellationToken);
        /// <summary>
        /// The sign-in and sign-out members return a bare Task, so no session object comes back; a
        /// caller sees only completion or an exception when awaiting.
        /// </summary>
        Task SignIn(string username, string password, CancellationToken cancellationToken);
        Task SignInWithRefreshToken(CancellationToken cancellationToken);
        /// <summary>
        /// Takes four strings in a fixed order, so mixing up mfaToken, oobCode and bindingCode
        /// still compiles and only shows up at run time.
        /// </summary>
        Task SignInWithMFA(string username, string mfaToken, string oobCode, string bindingCode, CancellationToken cancellationToken);
        Task SignOut(CancellationToken cancellationToken);
        /// <summary>
        /// Reports its outcome as a bool and takes no token, so a caller cannot cancel it and must
        /// check the result rather than rely on completion alone.
        /// </summary>
        Task<bool> SaveRefreshTokenSecurely();
        Task ValidatePassword(string password, CancellationToken cancellationToken);
        /// <summary>
        /// Unlike ValidatePassword just above, which returns a bare Task, this returns a response
        /// object the caller has to inspect.
        /// </summary>
        Task<UpdatePasswordResponse> UpdatePassword(string currentPassword, string newPassword, CancellationToken cancellationToken);
        /// <summary>
        /// Registration runs as a set of calls: fetch communications, validate a code, then request
        /// and submit, each with its own request and response types.
        /// </summary>
        Task<IList<Communication>> RegisterCommunications(RegisterCommunicationRequest communicationRequest, CancellationToken cancellationToken);
        Task<PasswordValidateCodeResponse> RegisterValidateCode(RegisterValidate validateCode, CancellationToken cancellationToken);

        // Register
        Task<RegisterResponse> RegisterRequest(RegisterRequest request, CancellationToken cancellationToken);
        /// <summary>
        /// The submit step has its own submission model, separate from the one RegisterRequest
        /// takes.
        /// </summary>
        Task<RegisterSubmissionResponse> RegisterSubmit(RegisterSubmission submit, CancellationToken cancellationToken);

        // Auth
        Task<IList<MfaAuthenticator>> MfaGetAuthenticators(string MFAToken, CancellationToken cancellationToken);
        /// <summary>
        /// Takes a request object, whereas MfaGetAuthenticators takes the MFA token as a raw
        /// string.
        /// </summary>
        Task<MfaChallengeResponse> MfaChallenge(MfaChallengeRequest mfaChallengeRequest, CancellationToken cancellationToken);

        // Reset Password
        Task<IList<Communication>> ResetPasswordCommunications(ResetPasswordCommunicationRequest communicationRequest, CancellationToken cancellationToken);
        /// <summary>
        /// Password reset mirrors the registration steps with its own models, so the two flows can
        /// change independently.
        /// </summary>
        Task<ResetPasswordResponse> ResetPasswordRequest(ResetPasswordRequest request, CancellationToken cancellationToken);
        Task<ResetPasswordValidateCodeResponse> ResetPasswordValidateCode(ResetPasswordValidate validateCode, CancellationToken cancellationToken);
        /// <summary>
        /// Final reset step; returns its own response type rather than a bare Task.
        /// </summary>
        Task<ResetPasswordSubmissionResponse> ResetPasswordSubmit(ResetPasswordSubmission submit, CancellationToken cancellationToken);


        // User data
        Task<Membership> GetMembership(CancellationToken cancellationToken);
        /// <summary>
        /// These user-data getters take only a cancellation token, so whose data they return is
        /// decided inside the implementation, not by a parameter.
        /// </summary>
        Task<Plan> GetPlan(CancellationToken cancellationToken);
        Task<Product> GetProduct(CancellationToken cancellationToken);
        Task<IList<Address>> GetAddresses(CancellationToken cancellationToken);
        Task<IList<string>> GetStateCodes(CancellationToken cancellationToken);
        /// <summary>
        /// UpdateAddress returns a response, while UpdateEmail and UpdatePhone below return a bare
        /// Task, so only the address update yields a result object.
        /// </summary>
        Task<UpdateAddressResponse> UpdateAddress(Address address, CancellationToken cancellationToken);
        Task<IList<EmailAddress>> GetEmailAddresses(CancellationToken cancellationToken);
        Task UpdateEmail(EmailAddress emailAddress, CancellationToken cancellationToken);
        Task<IList<PhoneNumber>> GetPhoneNumbers(CancellationToken cancellationToken); 
        Task UpdatePhone(PhoneNumber phoneNumber, CancellationToken cancellationToken);
        /// <summary>
        /// Takes the same PhoneNumber type as UpdatePhone, so one object can be validated and then
        /// saved.
        /// </summary>
        Task<PhoneNumberValidateResult> ValidatePhoneNumber(PhoneNumber phoneNumber, CancellationToken cancellationToken);
        Task UpdateDeviceDetails(CancellationToken cancellationToken);
        /// <summary>
        /// Takes a list of person ids and returns a list of responses, one call for several people.
        /// </summary>
        Task<IList<RequestCardResponse>> RequestCards(IList<int> personIds, CancellationToken cancellationToken);

        // Claims
        Task<IList<ClinicalCategory>> GetClinicalCategories(CancellationToken cancellationToken);
        Task<CoverDetails> GetCurrentCoverDetails(CancellationToken cancellationToken);
        /// <summary>
        /// Asynchronous but takes no cancellation token, so callers cannot cancel it.
        /// </summary>
        Task<IList<Claim>> GetSubmittedClaims();
        /// <summary>
        /// The total is a nullable int, so callers must handle a missing count; refresh defaults to
        /// false and comes after the token, so it can be left out.
        /// </summary>
        Task<(IList<Claim> claims, int? total)> GetClaims(ClaimSearchParams searchParams, CancellationToken cancellationToken, bool refresh = false);
        Task<IList<ClaimType>> GetClaimTypes(CancellationToken cancellationToken);
        Task<ClaimAddPhotoResponse> AddClaim(ClaimAddPhoto claimAddPhoto, CancellationToken cancellationToken);

        /// <summary>
        /// Synchronous and keyed by a reference string, so the files must be available without a
        /// request.
        /// </summary>
        IList<FileModel> GetSubmittedFiles(string referenceNumber);
        Task<IList<DocumentType>> GetDocumentTypes(CancellationToken cancellationToken);
        /// <summary>
        /// Document types come from GetDocumentTypes; this call sends the submission itself.
        /// </summary>
        Task<DocumentSubmissionResponse> SubmitDocument(DocumentSubmission documentSubmission, CancellationToken cancellationToken);

        // Benefits
        Task<IList<PersonWithBenefitLimits>> GetBenefitLimits(CancellationToken cancellationToken);

        // Inbox messages
        Task<(IList<InboxMessage> inboxMessages, int? totalCount)> GetInboxMessages(DateTime? dateFrom, DateTime? dateTo, string typeCode, string messageId, int pageSize, int pageNumber, CancellationToken cancellationToken, bool refresh = false, int? skip = null, int? take = null, bool? includeCount = null);
        /// <summary>
        /// Both attachment getters take the same message and attachment ids and return a string;
        /// the ForWeb variant is a separate call with an identical signature.
        /// </summary>
        Task<string> GetInboxMessagesAttachmentFile(string messageId, string attachmentId, CancellationToken cancellationToken);
        Task<string> GetInboxMessagesAttachmentFileForWeb(string messageId, string attachmentId, CancellationToken cancellationToken);
        Task<IList<MessageType>> GetMessageTypes(CancellationToken cancellationToken);

        // feedback
        Task SubmitFeedback(Feedback feedback, CancellationToken cancellationToken);
        /// <summary>
        /// Audit logging returns a bare Task, so no confirmation value is returned.
        /// </summary>
        Task AddAuditLog(AuditLog auditLog, CancellationToken cancellationToken);

        // fund contact specific
        Task<TextContent> GetTermsAndConditions(CancellationToken cancellationToken);
        /// <summary>
        /// These text getters take no selector and each return a TextContent; GetHelp and
        /// GetHelpClaimsFirst return lists instead.
        /// </summary>
        Task<TextContent> GetPaymentTerms(CancellationToken cancellationToken);
        Task<TextContent> GetGeneralHelp(CancellationToken cancellationToken);
        Task<IList<TextContent>> GetHelp(CancellationToken cancellationToken);
        Task<IList<TextContent>> GetHelpClaimsFirst(CancellationToken cancellationToken);
        /// <summary>
        /// Picks the block by enum value rather than by a separate method per block.
        /// </summary>
        Task<ContentBlock> GetContentBlock(ContentBlockType contentBlockType, CancellationToken cancellationToken);

        /// <summary>
        /// Like GetContentBlock, the content is chosen by an enum argument.
        /// </summary>
        Task<TextContent> GetAppContent(ContentType contentType, CancellationToken cancellationToken);
        Task<IList<SearchTerm>> GetSearchTerms(CancellationToken cancellationToken);
        Task<TextContent> GetPrivacyPolicy(CancellationToken cancellationToken);
        /// <summary>
        /// Titles and relationships are fully qualified to the AddPeople namespace, so these return
        /// types stay fixed whatever other using directives bring in.
        /// </summary>
        Task<IList<Models.AddPeople.Title>> GetTitles(CancellationToken cancellationToken);
        Task<IList<Models.AddPeople.Relationship>> GetRelationships(CancellationToken cancellationToken);
        Task<IList<HealthFund>> GetHealthFunds(CancellationToken cancellationToken);
        Task<FundSettings> GetFundSettings(CancellationToken cancellationToken);
        Task<IList<Alert>> GetAlerts(CancellationToken cancellationToken);
        /// <summary>
        /// The feature is nullable, so a call may pass null instead of naming a feature.
        /// </summary>
        Task<IList<DowntimeAlert>> GetDowntimeAlerts(AppFeature? appFeature, CancellationToken cancellationToken);
        Task<FundContactDetails> GetFundContactDetails(CancellationToken cancellationToken);
        Task<IList<FundLocation>> GetLocations(CancellationToken cancellationToken);
        Task<IList<ClaimableItem>> GetClaimableItems(CancellationToken cancellationToken);
        Task<IList<ClaimableItem>> GetClaimableServices(CancellationToken cancellationToken);

        // Articles
        Task<IList<Article>> GetArticles(int pageNumber, int pageSize, CancellationToken cancellationToken);

        //Payments
        Task<string> SubmitPayment(PaymentModel model, CancellationToken cancellationToken);
        /// <summary>
        /// Takes a reference string, while SubmitPayment above returns a string.
        /// </summary>
        Task<PaymentResult> RetrievePaymentResult(string referenceId, CancellationToken cancellationToken);
        /// <summary>
        /// GetPaidToDate maps an amount to a nullable date and GetPaymentAmount maps a date to a
        /// nullable amount, so either lookup can come back with no value.
        /// </summary>
        Task<DateTime?> GetPaidToDate(decimal amount, CancellationToken cancellationToken);
        Task<decimal?> GetPaymentAmount(DateTime paidToDate, CancellationToken cancellationToken);
        /// <summary>
        /// Returns a response object rather than a bare decimal.
        /// </summary>
        Task<CalculateMaximumPaymentAmountResponse> GetMaximumAmountPayable(CancellationToken cancellationToken);

        //Payment Details
        Task<ContributionAccount> GetMembershipContributionAccount(CancellationToken cancellationToken);
        /// <summary>
        /// Takes an update model distinct from the ContributionAccount that the getter above
        /// returns.
        /// </summary>
        Task<UpdateContributionAccountResponse> UpdateMembershipContributionAccount(UpdateContributionAccount updateContributionAccount, CancellationToken cancellationToken);
        Task<IList<ContributionFrequency>> ValidContributionFrequencies(CancellationToken cancellationToken);
        Task<ContributionAmountResponse> CalculateContributionAmount(ContributionAmountRequest contributionAmountRequest, CancellationToken cancellationToken);
        Task UpdateContributionFrequency(UpdateContributionFrequencyRequest request, CancellationToken cancellationToken);
        /// <summary>
        /// The extra bool is passed along with the card details, so the caller must supply a value
        /// for it on every update.
        /// </summary>
        Task<UpdateCreditCardResponse> UpdateCreditCardDetails(CreditCardDetails creditCardDetails, bool hasAcceptedDiscountChange, CancellationToken cancellationToken);
        /// <summary>
        /// Returns the same PaymentResult type as RetrievePaymentResult.
        /// </summary>
        Task<PaymentResult> RetrieveCreditCardUpdateResult(string referenceId, CancellationToken cancellationToken);
        /// <summary>
        /// The BSB is passed as a string, not a number.
        /// </summary>
        Task<BsbDetails> GetBsbDetails(string bsb, CancellationToken cancellationToken);
        Task<BenefitAccount> GetMembershipBenefitAccount(CancellationToken cancellationToken);
        /// <summary>
        /// Unlike the contribution account update, this takes the same BenefitAccount type that the
        /// getter returns.
        /// </summary>
        Task<UpdateBenefitAccountResponse> UpdateMembershipBenefitAccount(BenefitAccount benefitAccount, CancellationToken cancellationToken);

        // Contact Us
        Task SubmitStudentDeclaration(int personId, StudentDeclaration studentDeclaration, CancellationToken cancellationToken);
        /// <summary>
        /// These contact requests are scoped by an int person id plus a request model and return a
        /// bare Task.
        /// </summary>
        Task SubmitExtendedCoverRequest(int personId, ExtendedCoverRequest request, CancellationToken cancellationToken);
        Task SubmitTransferCoverRequest(int personId, TransferCoverRequest transferCoverRequest, CancellationToken cancellationToken);
        Task SubmitEndCoverRequest(int personId, EndCoverRequest endCoverRequest, CancellationToken cancellationToken);
        /// <summary>
        /// These callback checks return a plain bool per person.
        /// </summary>
        Task<bool> HasTransferCoverCallback(int personId, CancellationToken cancellationToken);
        Task<bool> HasExtendedCoverCallback(int personId, CancellationToken cancellationToken);
        Task<bool> HasEndCoverCallback(int personId, CancellationToken cancellationToken);
        Task RequestCallback(CallbackRequest callbackRequest, CancellationToken cancellationToken);

        // Communication preferences
        Task<CommsPrefs> GetCommsPrefs(int personId, CancellationToken cancellationToken);
        /// <summary>
        /// Takes the person id and a full CommsPrefs object, matching what GetCommsPrefs returns
        /// for that person.
        /// </summary>
        Task UpdateCommsPrefs(int personId, CommsPrefs commsPrefs, CancellationToken cancellationToken);

        // Digital card and person verification
        Task<DigitalCard> GetDigitalCard(CancellationToken cancellationToken);
        /// <summary>
        /// The FAQ set is chosen by a FaqType enum.
        /// </summary>
        Task<IList<DigitalCardFaq>> GetDigitalCardFaq(FaqType faqType, CancellationToken cancellationToken);
        Task<PersonVerificationCodeResponse> GetPersonVerificationCode(CancellationToken cancellationToken);
        /// <summary>
        /// Verification is two calls: fetch a code, then submit a request built by the caller.
        /// </summary>
        Task<PersonVerificationResponse> SubmitPersonVerificationCode(PersonVerificationRequest request, CancellationToken cancellationToken);
        /// <summary>
        /// These callback queries return a nullable DateTimeOffset, so no value is a possible
        /// result.
        /// </summary>
        Task<DateTimeOffset?> GetCoverReviewCallbackInitiated(CancellationToken cancellationToken);
        Task<DateTimeOffset?> GetHospitalCoverCallbackInitiated(CancellationToken cancellationToken);
        Task<DateTimeOffset?> GetExtrasCoverCallbackInitiated(CancellationToken cancellationToken);

        // Tax Statements
        Task<IList<TaxStatement>> GetTaxStatements(int personId, CancellationToken cancellationToken);
        /// <summary>
        /// Needs both the person id and a TaxStatement, such as one from GetTaxStatements, and
        /// returns the file as a string.
        /// </summary>
        Task<string> GetTaxStatmentFile(int personId, TaxStatement taxStatement, CancellationToken cancellationToken);

        //Rebates
        Task<RebateIncomeDetails> GetRebateIncomeDetails(CancellationToken cancellationToken);
        /// <summary>
        /// Returns the same RebateDeclarationResponse type as SubmitRebateDeclaration.
        /// </summary>
        Task<RebateDeclarationResponse> UpdateRebateIncomeDetails(UpdateRebateIncomeTierRequest request, CancellationToken cancellationToken);
        Task<MedicareDetails> GetRebateMedicareDetails(CancellationToken cancellationToken);
        /// <summary>
        /// The Medicare update returns a bare Task, unlike the income update above.
        /// </summary>
        Task UpdateRebateMedicareDetails(MedicareDetails medicareDetails, CancellationToken cancellationToken);
        Task<RebateDeclarationDetails> GetRebateDeclarationDetails(CancellationToken cancellationToken);
        Task<RebateDeclarationResponse> SubmitRebateDeclaration(RebateDeclarationSubmission rebateDeclarationSubmission, CancellationToken cancellationToken);

        // Notification messages
        Task<IList<NotificationMessage>> GetNotifications(CancellationToken cancellationToken, NotificationsParams parameters = null, bool refresh = false);
        /// <summary>
        /// Unlike GetNotifications, whose parameters default to null and refresh to false, this
        /// takes a single NotificationMessage and returns nothing.
        /// </summary>
        Task UpdateNotification(NotificationMessage notification, CancellationToken cancellationToken);

        // Static pages
        Task<WebViewResponse> GetWebViewResponse(WebViewTarget webViewTarget, CancellationToken cancellationToken);

        // Change Cover

        Task<IList<HospitalProductGroup>> GetEligibleHospitalProductGroups(EligibleHospitalProductRequest eligibleHospitalProductRequest, CancellationToken cancellationToken);
        /// <summary>
        /// Extras products are looked up by a hospital set code string.
        /// </summary>
        Task<IList<ExtrasProduct>> GetEligibleExtrasProducts(string hospitalSetCode, CancellationToken cancellationToken);
        Task<HealthProductQuote> GetMemberProductQuote(MemberProductQuoteRequest memberProductQuoteRequest, CancellationToken cancellationToken);
        Task<UpdateMembershipPlanCoverResponse> UpdateMembershipPlanCover(MembershipPlanCover plan, CancellationToken cancellationToken);
        /// <summary>
        /// Returns a nullable DateTime, not the bool used by the other callback checks, so callers
        /// must test for null.
        /// </summary>
        Task<DateTime?> HasChangeCoverCallback(CancellationToken cancellationToken);
        Task<ValidateChangeCoverDateResponse> ValidateChangeCoverDate(ValidateChangeCoverDateRequest request, CancellationToken cancellationToken);

        //Add People to Membership
        Task<AddMembershipPeopleReviewResponse> ReviewAddPeople(AddMembershipPeopleRequest addMembershipPeopleRequest, CancellationToken cancellationToken);
        /// <summary>
        /// Takes the same request type as ReviewAddPeople, so one request object can be reviewed
        /// and then submitted.
        /// </summary>
        Task<AddMembershipPeopleResponse> AddPeople(AddMembershipPeopleRequest addMembershipPeopleRequest, CancellationToken cancellationToken);
        /// <summary>
        /// Takes only a token, so the rules do not depend on any person passed in.
        /// </summary>
        Task<AddPersonRules> GetAddPersonRules(CancellationToken cancellationToken);
    }
}
