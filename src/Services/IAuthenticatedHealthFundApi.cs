/*
 * Declares the Refit contract for the authenticated health fund API. Each method maps to one HTTP
 * route, and Refit generates the implementation that serializes the arguments, sends the request
 * and turns the reply into the declared return type. Every method takes a CancellationToken, so
 * any call can be aborted. Several paths are read/write pairs: a GET returns a model and a POST to
 * the same path sends one back. Person-scoped routes take the person id as a path segment.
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
using Refit;

namespace Fusion.MobileHealthFund.Core.Services
{
    /// <summary>
    /// Refit adds this header to every method below. The value holds only the Bearer scheme, so the
    /// token itself must be supplied by whatever builds the client or its HTTP handler.
    /// </summary>
    [Headers("Authorization: Bearer")]
    public interface IAuthenticatedHealthFundApi
    {
        // Header
        [Get("/Token/SignOut")]
        Task SignOut(CancellationToken cancellationToken);

        // Settings

        [Post("/UpdatePassword")]
        Task<UpdatePasswordResponse> UpdatePassword(UpdatePasswordRequest updatePasswordRequest, CancellationToken cancellationToken);

        // MyDetails

        [Get("/Membership")]
        Task<Models.Membership> GetMembership(CancellationToken cancellationToken);

        [Get("/Membership/Plan")]
        Task<Plan> GetPlan(CancellationToken cancellationToken);

        [Get("/Membership/Product")]
        Task<Product> GetProduct(CancellationToken cancellationToken);

        [Get("/Membership/Addresses")]
        Task<IList<Address>> GetAddresses(CancellationToken cancellationToken);

        /// <summary>
        /// The email and phone updates below return no body, but this one returns a response object
        /// that the caller can inspect.
        /// </summary>
        [Post("/Membership/Address")]
        Task<UpdateAddressResponse> UpdateAddress(Address address, CancellationToken cancellationToken);

        [Get("/Membership/EmailAddresses")]
        Task<IList<EmailAddress>> GetEmailAddresses(CancellationToken cancellationToken);

        [Post("/Membership/EmailAddress")]
        Task UpdateEmail(EmailAddress emailAddress, CancellationToken cancellationToken);

        [Get("/Membership/PhoneNumbers")]
        Task<IList<PhoneNumber>> GetPhoneNumbers(CancellationToken cancellationToken);

        [Post("/Membership/PhoneNumber")]
        Task UpdatePhone(PhoneNumber phoneNumber, CancellationToken cancellationToken);

        /// <summary>
        /// Validation is a separate call from UpdatePhone and returns a result object, so a number
        /// can be checked before it is saved.
        /// </summary>
        [Post("/Membership/PhoneNumber/Validate")]
        Task<PhoneNumberValidateResult> ValidatePhone(PhoneNumber phoneNumber, CancellationToken cancellationToken);

        [Post("/Membership/DeviceDetails")]
        Task UpdateDeviceDetails(DeviceDetails deviceDetails, CancellationToken cancellationToken);

        /// <summary>
        /// The person ids are serialized as a JSON array in the request body, and a list of
        /// responses comes back.
        /// </summary>
        [Post("/Membership/RequestCard")]
        Task<IList<RequestCardResponse>> RequestCards(IList<int> personIds, CancellationToken cancellationToken);

        // ClaimsInvoices

        [Get("/Membership/ClinicalCategories")]
        Task<IList<ClinicalCategory>> GetClinicalCategories(CancellationToken cancellationToken);

        /// <summary>
        /// Refit flattens the properties of searchParams into query-string pairs. ApiResponse gives
        /// the caller the status and headers as well as the claims, so paging or error details can
        /// be read from the response.
        /// </summary>
        [Get("/Claims")]
        Task<ApiResponse<IList<Claim>>> GetClaims([Query] ClaimSearchParams searchParams, CancellationToken cancellationToken);

        /// <summary>
        /// Each StreamPart in files goes out as its own part of a multipart form, and each string
        /// or bool parameter becomes a further form field.
        /// </summary>
        [Multipart]
        [Post("/Claims")]
        Task<ClaimAddPhotoResponse> PostClaim(IList<StreamPart> files, string reference, string claimableItem, string givenName, string surname, string emailAddress,
                                              bool? isThirdPartyClaim, CancellationToken cancellationToken);

        [Get("/Membership/ClaimableServices")]
        Task<IList<ClaimableItem>> GetClaimableServices(CancellationToken cancellationToken);

        [Get("/BenefitLimits")]
        Task<IList<PersonWithBenefitLimits>> GetBenefitLimits(CancellationToken cancellationToken);

        // Documents

        [Multipart]
        [Post("/Documents")]
        Task<DocumentSubmissionResponse> PostDocument(IList<StreamPart> files, string reference, string givenName, string surname, string emailAddress,
                                                      string documentType, CancellationToken cancellationToken);

        // Messages        

        [Get("/Messages")]
        Task<ApiResponse<IList<InboxMessage>>> GetMessages([Query] DateTimeOffset? dateFrom, [Query] DateTimeOffset? dateTo,
            [Query] string typeCode, [Query] string messageId, [Query] int pageNumber, [Query] int pageSize, [Query] int? skip,
            [Query] int? take, [Query] bool? includeCount, CancellationToken cancellationToken);

        /// <summary>
        /// Returns the raw HttpResponseMessage without deserializing it, so the caller reads the
        /// attachment bytes from its content and is responsible for disposing it.
        /// </summary>
        [Get("/Messages/{messageId}/Attachments/{attachmentId}")]
        Task<System.Net.Http.HttpResponseMessage> GetMessageAttachmentData(string messageId, string attachmentId, CancellationToken cancellationToken);

        // Feedback
        [Post("/Feedback")]
        Task SubmitFeedback(Feedback feedback, CancellationToken cancellationToken);

        // AuditLog
        [Post("/Events")]
        Task AddAuditLog(AuditLog auditLog, CancellationToken cancellationToken);

        // Payment
        [Post("/Payment/Form")]
        Task<PaymentForm> GetPaymentForm(PaymentFormRequest paymentFormRequest, CancellationToken cancellationToken);

        /// <summary>
        /// The reference is sent as a query-string value, not in a body.
        /// </summary>
        [Get("/Payment/Result")]
        Task<PaymentResult> GetPaymentResult([Query] string referenceId, CancellationToken cancellationToken);

        [Post("/Payment/CalculatePaidToDate")]
        Task<CalculatePaidToDateResponse> GetPaidToDate(CalculatePaidToDateRequest calculatePaidToDateRequest, CancellationToken cancellationToken);

        [Post("/Payment/CalculatePaymentAmount")]
        Task<CalculatePaymentAmountResponse> GetPaymentAmount(CalculatePaymentAmountRequest calculatePaymentAmountRequest, CancellationToken cancellationToken);

        /// <summary>
        /// Takes no input, so the maximum is worked out on the server from the signed-in membership
        /// alone.
        /// </summary>
        [Get("/Payment/CalculateMaximumPaymentAmount")]
        Task<CalculateMaximumPaymentAmountResponse> GetMaximumAmountPayable(CancellationToken cancellationToken);

        // Payment Details

        [Get("/Membership/ContributionAccount")]
        Task<ContributionAccount> GetMembershipContributionAccount(CancellationToken cancellationToken);

        /// <summary>
        /// The update sends a separate UpdateContributionAccount model rather than the
        /// ContributionAccount returned by the GET on the same path.
        /// </summary>
        [Post("/Membership/ContributionAccount")]
        Task<UpdateContributionAccountResponse> UpdateMembershipContributionAccount(UpdateContributionAccount updateContributionAccount, CancellationToken cancellationToken);

        [Post("/Membership/CalculateContributionAmount")]
        Task<ContributionAmountResponse> CalculateContributionAmount(ContributionAmountRequest request, CancellationToken cancellationToken);

        /// <summary>
        /// Returns plain strings, so callers compare frequencies as text.
        /// </summary>
        [Get("/Membership/ValidContributionFrequencies")]
        Task<IList<string>> GetValidContributionFrequencies(CancellationToken cancellationToken);

        [Post("/Membership/UpdateContributionFrequency")]
        Task UpdateContributionFrequency(UpdateContributionFrequencyRequest request, CancellationToken cancellationToken);

        /// <summary>
        /// A non-nullable bool is always written to the query string, both when true and when
        /// false.
        /// </summary>
        [Get("/Membership/ContributionCreditCardForm")]
        Task<PaymentForm> GetContributionCreditCardForm([Query] bool hasAcceptedDiscountChange, CancellationToken cancellationToken);

        [Get("/Membership/BenefitAccount")]
        Task<BenefitAccount> GetMembershipBenefitAccount(CancellationToken cancellationToken);

        [Get("/Membership/GetCurrentCoverDetails")]
        Task<CoverDetails> GetCurrentCoverDetails(CancellationToken cancellationToken);

        /// <summary>
        /// Unlike the contribution account, the benefit account is posted back using the same model
        /// the GET returns.
        /// </summary>
        [Post("/Membership/BenefitAccount")]
        Task<UpdateBenefitAccountResponse> UpdateMembershipBenefitAccount(BenefitAccount benefitAccount, CancellationToken cancellationToken);

        // TaxStatements

        [Get("/TaxStatements")]
        Task<IList<TaxStatement>> GetTaxStatements([Query] int? personId, CancellationToken cancellationToken);

        /// <summary>
        /// The year is bound into the path by name. Refit leaves a null personId out of the query
        /// string, and the PDF or other payload comes back as a raw response that the caller must
        /// read and dispose.
        /// </summary>
        [Get("/TaxStatements/{year}")]
        Task<System.Net.Http.HttpResponseMessage> GetTaxStatmentData(int year, [Query] int? personId, CancellationToken cancellationToken);

        // Government Rebate

        [Get("/GovernmentRebate/IncomeDetails")]
        Task<RebateIncomeDetails> GetRebateIncomeDetails(CancellationToken cancellationToken);

        /// <summary>
        /// Returns the same response type as PostRebateDeclaration, so callers can handle both
        /// outcomes with the same code.
        /// </summary>
        [Post("/GovernmentRebate/IncomeDetails")]
        Task<RebateDeclarationResponse> UpdateRebateIncomeDetails(UpdateRebateIncomeTierRequest request, CancellationToken cancellationToken);

        [Get("/GovernmentRebate/MedicareDetails")]
        Task<MedicareDetails> GetRebateMedicareDetails(CancellationToken cancellationToken);

        [Post("/GovernmentRebate/MedicareDetails")]
        Task UpdateRebateMedicareDetails(MedicareDetails medicareDetails, CancellationToken cancellationToken);

        [Get("/GovernmentRebate/DeclarationDetails")]
        Task<RebateDeclarationDetails> GetRebateDeclarationDetails(CancellationToken cancellationToken);

        [Post("/GovernmentRebate/Declaration")]
        Task<RebateDeclarationResponse> PostRebateDeclaration(RebateDeclarationSubmission rebateDeclarationSubmission, CancellationToken cancellationToken);

        // Persons

        [Post("/Persons/{personId}/ExtendedCover")]
        Task SubmitExtendedCover(int personId, ExtendedCoverRequest extendedCoverRequest, CancellationToken cancellationToken);

        /// <summary>
        /// The person routes bind personId into the path and send the second argument as the JSON
        /// body.
        /// </summary>
        [Post("/Persons/{personId}/StudentDetails")]
        Task SubmitStudentDeclaration(int personId, StudentDeclaration studentDeclaration, CancellationToken cancellationToken);

        [Post("/Persons/{personId}/TransferCover")]
        Task SubmitTransferCover(int personId, TransferCoverRequest transferCoverRequest, CancellationToken cancellationToken);

        [Post("/Persons/{personId}/EndCover")]
        Task SubmitEndCover(int personId, EndCoverRequest endCoverRequest, CancellationToken cancellationToken);

        /// <summary>
        /// Refit binds parameters by name, so personId fills the path even though callbackType
        /// comes first and goes to the query string.
        /// </summary>
        [Get("/Persons/{personId}/Callbacks")]
        Task<IList<Callback>> GetCallbacksForPerson([Query] CallbackType callbackType, int personId, CancellationToken cancellationToken);

        [Get("/Persons/{personId}/CommsPrefs")]
        Task<CommsPrefs> GetCommsPrefs(int personId, CancellationToken cancellationToken);

        [Post("/Persons/{personId}/CommsPrefs")]
        Task UpdateCommsPrefs(int personId, CommsPrefs commsPrefs, CancellationToken cancellationToken);

        /// <summary>
        /// Callback requests are posted at membership level, while reads can be made per person or
        /// for the whole membership.
        /// </summary>
        [Post("/Membership/Callbacks")]
        Task RequestCallback(CallbackRequest callbackRequest, CancellationToken cancellationToken);

        [Get("/Membership/Callbacks")]
        Task<IList<Callback>> GetCallbacksForMembership([Query] CallbackType callbackType, CancellationToken cancellationToken);

        // Notifications

        [Get("/Notifications")]
        Task<IList<NotificationMessage>> GetNotifications([Query] NotificationsParams searchParams, CancellationToken cancellationToken);

        /// <summary>
        /// This is the only PUT in the interface, and it sends the whole notification back as the
        /// body.
        /// </summary>
        [Put("/Notifications")]
        Task UpdateNotification(NotificationMessage notification, CancellationToken cancellationToken);

        // Digital card
        [Get("/Membership/DigitalCard")]
        Task<DigitalCard> GetDigitalCard(CancellationToken cancellationToken);

        /// <summary>
        /// The enum goes into the query string in the form Refit formats it, so renaming its
        /// members changes the request.
        /// </summary>
        [Get("/DigitalCard/Faq")]
        Task<IList<DigitalCardFaq>> GetDigitalCardFaq([Query] FaqType faqType, CancellationToken cancellationToken);

        // Person verification
        [Post("/PersonVerification/Code")]
        Task<PersonVerificationCodeResponse> GetPersonVerificationCode(CancellationToken cancellationToken);

        /// <summary>
        /// Second step of verification: GetPersonVerificationCode asks for a code, and this call
        /// submits what the user entered.
        /// </summary>
        [Post("/PersonVerification/Validate")]
        Task<PersonVerificationResponse> SubmitPersonVerificationCode(PersonVerificationRequest request, CancellationToken cancellationToken);

        // WebView
        [Get("/WebView")]
        Task<WebViewResponse> GetWebViewResponse([Query] WebViewTarget webViewTarget, CancellationToken cancellationToken);

        // Change Plan
        [Post("/Membership/GetEligibleHospitalProductGroups")]
        Task<IList<HospitalProductGroup>> GetEligibleHospitalProductGroups(EligibleHospitalProductRequest eligibleHospitalProductRequest, CancellationToken cancellationToken);

        /// <summary>
        /// The hospital set code narrows the extras products that are offered.
        /// </summary>
        [Get("/Membership/GetEligibleExtrasProducts")]
        Task<IList<ExtrasProduct>> GetEligibleExtrasProducts([Query] string hospitalSetCode, CancellationToken cancellationToken);

        /// <summary>
        /// A quote is priced from the request model without changing the membership.
        /// </summary>
        [Post("/Membership/GetMemberProductQuote")]
        Task<HealthProductQuote> GetMemberProductQuote(MemberProductQuoteRequest memberProductQuoteRequest, CancellationToken cancellationToken);

        /// <summary>
        /// Commits the change of cover; ValidateChangeCoverDate can check the date first, but
        /// nothing here enforces that order.
        /// </summary>
        [Post("/Membership/UpdateMembershipPlanCover")]
        Task<UpdateMembershipPlanCoverResponse> UpdateMembershipPlanCover(MembershipPlanCover plan, CancellationToken cancellationToken);

        [Post("/Membership/ValidateChangeCoverDate")]
        Task<ValidateChangeCoverDateResponse> ValidateChangeCoverDate(ValidateChangeCoverDateRequest request, CancellationToken cancellationToken);

        // Add Person
        [Post("/Membership/ReviewAddPeople")]
        Task<AddMembershipPeopleReviewResponse> ReviewAddPeople(AddMembershipPeopleRequest addMembershipPeopleRequest, CancellationToken cancellationToken);

        [Post("/Membership/AddPeople")]
        Task<AddMembershipPeopleResponse> AddPeople(AddMembershipPeopleRequest addMembershipPeopleRequest, CancellationToken cancellationToken);

        /// <summary>
        /// Returns the rules that apply to adding a person, with no input beyond the authenticated
        /// membership.
        /// </summary>
        [Get("/Membership/GetAddPersonRules")]
        Task<AddPersonRules> GetAddPersonRules(CancellationToken cancellationToken);
    }
}
