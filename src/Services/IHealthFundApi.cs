/*
 * Declares the fund API routes that Refit turns into HTTP calls. Each method's route is appended
 * to the client's base address, named placeholders are filled from parameters of the same name,
 * complex parameters on Post methods are sent as the JSON body, and each method's
 * CancellationToken cancels that request.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.AddPeople;
using Fusion.MobileHealthFund.Core.Models.PaymentDetail;
using Refit;

namespace Fusion.MobileHealthFund.Core.Services
{
    /// <summary>
    /// The fund's member API calls that need no signed-in session; used on the unauthenticated
    /// client, so it carries no interface-level Authorization header.
    /// </summary>
    public interface IHealthFundApi
    {
        /// <summary>
        /// The AuthRequest goes as the body, and the reply is deserialized into AuthResponse.
        /// </summary>
        [Post("/Token")]
        Task<AuthResponse> Authenticate(AuthRequest request, CancellationToken cancellationToken);

        /// <summary>
        /// For example, productRateCode "ABC1" requests /ProductRates/ABC1. The value is
        /// URL-escaped into the path.
        /// </summary>
        [Get("/ProductRates/{productRateCode}")]
        Task<ProductRate> GetProductRate(string productRateCode, CancellationToken cancellationToken);

        [Get("/Products/{productCode}")]
        Task<Product> GetProduct(string productCode, CancellationToken cancellationToken);

        [Get("/MembershipClasses/{membershipClassCode}")]
        Task<MembershipClass> GetMembershipClass(string membershipClassCode, CancellationToken cancellationToken);

        [Get("/DocumentTypes")]
        Task<IList<DocumentType>> GetDocumentTypes(CancellationToken cancellationToken);

        [Get("/MessageTypes")]
        Task<IList<MessageType>> GetMessageTypes(CancellationToken cancellationToken);

        /// <summary>
        /// Returns a plain Task: on success it completes with no data, and on an error status Refit
        /// throws instead.
        /// </summary>
        [Post("/Feedback")]
        Task SubmitFeedback(Feedback feedback, CancellationToken cancellationToken);

        [Post("/Events")]
        Task AddAuditLog(AuditLog auditLog, CancellationToken cancellationToken);

        [Get("/Settings")]
        Task<FundSettings> GetSettings(CancellationToken cancellationToken);

        [Get("/Alerts")]
        Task<IList<Alert>> GetAlerts(CancellationToken cancellationToken);

        /// <summary>
        /// The appFeature argument is sent as a query-string value, not as part of the path.
        /// </summary>
        [Get("/DowntimeAlerts")]
        Task<IList<DowntimeAlert>> GetDowntimeAlerts([Query] AppFeature? appFeature, CancellationToken cancellationToken);

        [Get("/ContactDetails")]
        Task<FundContactDetails> GetContactDetails(CancellationToken cancellationToken);

        /// <summary>
        /// The enum value is written into the path, so its text has to match the route the server
        /// expects for that content.
        /// </summary>
        [Get("/Content/{contentType}")]
        Task<TextContent> GetAppContent(ContentType contentType, CancellationToken cancellationToken);

        [Get("/SearchTerms")]
        Task<IList<SearchTerm>> GetSearchTerms(CancellationToken cancellationToken);

        [Get("/Locations")]
        Task<IList<FundLocation>> GetLocations(CancellationToken cancellationToken);

        [Get("/ClaimableItems")]
        Task<IList<ClaimableItem>> GetClaimableItems(CancellationToken cancellationToken);

        /// <summary>
        /// Paging is by offset. For example, skip 20 and take 10 requests ?skip=20&amp;take=10,
        /// which asks for the 21st to 30th articles.
        /// </summary>
        [Get("/Articles")]
        Task<IList<Article>> GetArticles([Query] int skip, [Query] int take, CancellationToken cancellationToken);

        // Registration

        [Post("/Register/Communications")]
        Task<IList<Communication>> RegisterCommunications(RegisterCommunicationRequest request, CancellationToken cancellationToken);

        [Post("/Register/ValidateCode")]
        Task<PasswordValidateCodeResponse> RegisterValidateCode(RegisterValidate request, CancellationToken cancellationToken);

        /// <summary>
        /// The type is written as Models.RegisterRequest because, inside this interface, the name
        /// RegisterRequest first finds this method rather than the type.
        /// </summary>
        [Post("/Register/Request")]
        Task<RegisterResponse> RegisterRequest(Models.RegisterRequest request, CancellationToken cancellationToken);

        [Post("/Register/Submit")]
        Task<RegisterSubmissionResponse> RegisterSubmit(RegisterSubmission request, CancellationToken cancellationToken);

        // Reset password

        [Post("/ResetPassword/Communications")]
        Task<IList<Communication>> ResetPasswordCommunications(ResetPasswordCommunicationRequest request, CancellationToken cancellationToken);

        /// <summary>
        /// The type is qualified for the same reason: the method named ResetPasswordRequest would
        /// otherwise hide the request type.
        /// </summary>
        [Post("/ResetPassword/Request")]
        Task<ResetPasswordResponse> ResetPasswordRequest(Models.ResetPasswordRequest request, CancellationToken cancellationToken);

        [Post("/ResetPassword/ValidateCode")]
        Task<ResetPasswordValidateCodeResponse> ResetPasswordValidateCode(ResetPasswordValidate request, CancellationToken cancellationToken);

        [Post("/ResetPassword/Submit")]
        Task<ResetPasswordSubmissionResponse> ResetPasswordSubmit(ResetPasswordSubmission request, CancellationToken cancellationToken);

        /// <summary>
        /// The BSB goes straight into the path. For example, "123456" requests /Bsb/123456.
        /// </summary>
        [Get("/Bsb/{bsb}")]
        Task<BsbDetails> GetBsbDetails(string bsb, CancellationToken cancellationToken);

        [Get("/ContentBlocks/{contentBlockType}")]
        Task<ContentBlock> GetContentBlock(ContentBlockType contentBlockType, CancellationToken cancellationToken);

        // MFA: the MFA token from the 403 goes as the bearer value, since no access token exists yet.

        [Get("/Mfa/Authenticators")]
        Task<IList<MfaAuthenticator>> MfaGetAuthenticators([Header("Authorization")] string authorization, CancellationToken cancellationToken);

        /// <summary>
        /// MfaGetAuthenticators takes the whole Authorization header value, scheme included, as a
        /// string. This call has no header parameter, and the interface sets none for it.
        /// </summary>
        [Post("/Mfa/Challenge")]
        Task<MfaChallengeResponse> MfaChallenge(MfaChallengeRequest request, CancellationToken cancellationToken);

        // Add people

        [Get("/Titles")]
        Task<IList<Title>> GetTitles(CancellationToken cancellationToken);

        [Get("/Relationships")]
        Task<IList<Relationship>> GetRelationships(CancellationToken cancellationToken);

        /// <summary>
        /// These add-people lookups return their lists whole, with no paging parameters.
        /// </summary>
        [Get("/HealthFunds")]
        Task<IList<HealthFund>> GetHealthFunds(CancellationToken cancellationToken);
    }
}
