using System;
using System.Linq;
using System.Threading;
using Fusion.MobileHealthFund.Core.ViewModels;
using Fusion.MobileHealthFund.Core.ViewModels.Inbox;
using Fusion.MobileHealthFund.Core.ViewModels.TaxStatements;
using Xunit;

namespace Fusion.MobileHealthFund.Tests
{
    [Collection("app")]
    public class BenefitsInboxTaxTests
    {
        readonly ApiStandIn _api;

        public BenefitsInboxTaxTests(ApiStandIn api) => _api = api;

        [Fact]
        public void BenefitsShowLimitUsedAndRemainingPerPersonAndSpeciality()
        {
            var phone = TestPhone.SignedIn(_api).Type("tap Membership", "tap Benefit limits", "MemberSelectionCommand", "ItemSelectedCommand 2");
            var benefits = phone.Screen<BenefitsViewModel>();
            // The screen loads a person's limits without awaiting them (OnSelectedPersonChanged).
            SpinWait.SpinUntil(() => benefits.BenefitLimits.Count > 0, 10000);
            Assert.Equal(102, benefits.SelectedPerson.PersonId);

            phone.Type("ViewSpecialityCommand 1", "ViewDetailsCommand");
            var limit = phone.Screen<BenefitDetailsViewModel>().BenefitLimits.First();
            Assert.Equal(benefits.BenefitLimits[0].Code, limit.Code);
            // Available must be the rest of the limit, e.g. 500 total and 120 used gives 380.
            Assert.Equal(limit.Total - limit.Used, limit.Available);
        }

        [Fact]
        public void InboxIsSearchedByDateAndTypeAndAnAttachmentFetched()
        {
            // The from date is today and the to date a year ago, so the reversed range is rejected
            // with an error before any search.
            var phone = TestPhone.SignedIn(_api).Type("tap Inbox", "SearchCommand", "CustomDateCommand",
                $"FromDate = {DateTime.Today:yyyy-MM-dd}", $"ToDate = {DateTime.Today.AddYears(-1):yyyy-MM-dd}", "SearchCommand");
            Assert.Equal("The from date must be before the to date.", phone.Screen<InboxSearchViewModel>().ErrorText);

            // Dates now in the right order and the second message type chosen; every result must
            // carry type code CLM.
            phone.Type($"FromDate = {DateTime.Today.AddYears(-1):yyyy-MM-dd}", $"ToDate = {DateTime.Today:yyyy-MM-dd}",
                "MessageTypeCommand", "ItemSelectedCommand 2", "SearchCommand");
            var found = phone.Screen<InboxSearchResultsViewModel>().Messages;
            Assert.NotEmpty(found);
            Assert.All(found, m => Assert.Equal("CLM", m.TypeCode));

            var inbox = phone.Type("back", "back").Screen<InboxViewModel>().Messages;
            // FindIndex is zero-based, so adding one gives the position the message commands take.
            var withAttachment = inbox.ToList().FindIndex(m => m.HasSecondaryAttachments) + 1;
            phone.Type($"ViewMessageCommand {withAttachment}", "ViewAttachmentCommand 1", "DownloadCommand");
            var attachment = phone.Screen<InboxMessageAttachmentViewModel>();
            Assert.True(_api.Requests($"GET /api/v1/Messages/{attachment.MessageId}/Attachments/{attachment.Attachment.AttachmentId}") > 0);
        }

        [Fact]
        public void TaxStatementsByLinkListedPerPersonAndOneOpened()
        {
            // The link opens the tax statements screen directly, then the member is switched to
            // person 102.
            var phone = TestPhone.SignedIn(_api).Type("open talrorix://taxstatements", "UpdateMemberCommand 102");
            var statements = phone.Screen<TaxStatementsViewModel>();
            Assert.Equal(102, statements.SelectedPerson.PersonId);
            Assert.NotEmpty(statements.TaxStatements);

            phone.Type("DownloadTaxStatementCommand 1");
            Assert.Equal("Your statement has been generated.", statements.SuccessText);
        }
    }
}
