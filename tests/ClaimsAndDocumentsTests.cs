/*
 * Drives a signed-in TestPhone through the claims history, claim search, claim submission and
 * deep-linked document submission by typing taps, commands and property assignments in order.
 * After each run of inputs it checks the view model on screen. Tests that only read share the
 * collection's ApiStandIn. The two that send something open their own ApiStandIn and dispose it at
 * the end.
 */
using System;
using System.IO;
using System.Linq;
using Fusion.MobileHealthFund.Core.ViewModels;
using Fusion.MobileHealthFund.Core.ViewModels.AddClaim;
using Fusion.MobileHealthFund.Core.ViewModels.SubmitDocument;
using Xunit;

namespace Fusion.MobileHealthFund.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, and the ApiStandIn passed to the
    /// constructor is the one the "app" collection shares.
    /// </summary>
    [Collection("app")]
    public class ClaimsAndDocumentsTests
    {
        readonly ApiStandIn _api;

        public ClaimsAndDocumentsTests(ApiStandIn api) => _api = api;

        /// <summary>A file the phone's picker can be given; the app deletes a claim's files once sent.</summary>
        static string NewFile(string extension, string content)
        {
            // The random name keeps files from different calls apart, and the caller's extension
            // is appended so the file ends in .jpg or .pdf.
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void ClaimsHistoryFiltersByPersonAndSearchAndOpensAClaim()
        {
            // After item 2 is picked in the member selection, every listed claim must carry
            // PersonId 102.
            var phone = TestPhone.SignedIn(_api).Type("tap Claims", "tap History", "MemberSelectionCommand", "ItemSelectedCommand 2");
            Assert.NotEmpty(phone.Screen<ClaimsViewModel>().Claims);
            Assert.All(phone.Screen<ClaimsViewModel>().Claims, c => Assert.Equal(102, c.PersonId));

            // from is a year back and to is a week back, so a valid range ends before today.
            var (from, to) = (DateTime.Today.AddYears(-1), DateTime.Today.AddDays(-7));
            // The two dates are passed swapped, so from is later than to, and the search must stop
            // with the error checked below.
            phone.Type("SearchCommand", "SelectedPerson = 1", "ClaimDateSearchType = Custom",
                $"CustomServiceFromDate = {to:yyyy-MM-dd}", $"CustomServiceToDate = {from:yyyy-MM-dd}", "SearchCommand");
            Assert.Equal("The from date must be before the to date.", phone.Screen<ClaimSearchViewModel>().ErrorText);

            phone.Type($"CustomServiceFromDate = {from:yyyy-MM-dd}", $"CustomServiceToDate = {to:yyyy-MM-dd}", "SearchCommand");
            var found = phone.Screen<ClaimSearchResultsViewModel>().Claims;
            Assert.NotEmpty(found);
            // With SelectedPerson = 1, every hit must have PersonId 101 and a service date inside
            // the range, both ends included.
            Assert.All(found, c => Assert.True(c.PersonId == 101 && c.ServiceDate >= from && c.ServiceDate <= to));

            phone.Type("ViewClaimCommand 1");
            Assert.IsType<ClaimViewModel>(phone.Top);
        }

        [Fact]
        public void AllMembersSearchResultsStayWhenTheNextPageIsAskedFor()
        {
            var phone = TestPhone.SignedIn(_api).Type("tap Claims", "tap History", "SearchCommand", "ClaimDateSearchType = Custom",
                $"CustomServiceFromDate = {DateTime.Today.AddYears(-2):yyyy-MM-dd}", $"CustomServiceToDate = {DateTime.Today:yyyy-MM-dd}", "SearchCommand");
            var count = phone.Screen<ClaimSearchResultsViewModel>().Claims.Count;
            Assert.True(count > 4);

            // Asking for the next page must leave the all-members result count unchanged.
            phone.Type("LoadClaimsCommand");
            Assert.Equal(count, phone.Screen<ClaimSearchResultsViewModel>().Claims.Count);
        }

        [Fact]
        public void ClaimWithAPhotoIsSentAndShowsInTheHistoryWithItsFile()
        {
            using var api = new ApiStandIn();
            var phone = TestPhone.SignedIn(api).Type("tap Claims", "tap Submit claim", "NextCommand", "NextCommand");
            // Moving past the attachment step with no file is refused with this error.
            Assert.Equal("You must attach one or more documents.", phone.Screen<ImagesViewModel>().ErrorText);

            // The file path follows AddCommand and option 3 as the picker's answer, and the
            // membership id is set to empty; the next check ensures every input was accepted.
            phone.Type("AddCommand", "3", NewFile(".jpg", "receipt"), "NextCommand", "Model.Reference = INV-1", "Model.MembershipIdString = ");
            Assert.DoesNotContain("input not understood", phone.Said);
            phone.Type("NextCommand", "AcceptTermsCommand", "SubmitCommand");
            var response = phone.Screen<SummaryViewModel>().ClaimAddPhotoResponse;
            Assert.StartsWith("C", response.ReferenceNumber);
            // No ChangeSendEmailCommand is typed here and the response reports no receipt, whereas
            // the document test toggles it and expects one.
            Assert.False(response.ReceiptSentToMember);

            phone.Type("ShowSuccessCommand", "tap Claims", "tap History");
            var claims = phone.Screen<ClaimsViewModel>().Claims;
            // The new claim must head the history and appear there exactly once.
            Assert.Equal(response.ReferenceNumber, claims[0].ClaimId);
            Assert.Single(claims, c => c.ClaimId == response.ReferenceNumber);

            // Item 1 opens the claim with reference INV-1, the one at claims[0], so item numbers
            // count from one.
            phone.Type("ViewClaimCommand 1");
            Assert.Equal("INV-1", phone.Screen<ClaimSubmittedViewModel>().Claim.Reference);
            Assert.Single(phone.Screen<ClaimSubmittedViewModel>().Files);
        }

        [Fact]
        public void DocumentLinkKeepsItsTypeAndTheDocumentIsAcknowledged()
        {
            using var api = new ApiStandIn();
            // The %20 in the link's documenttype decodes to a space, and the summary must keep
            // that type as Medical certificate.
            var phone = TestPhone.SignedIn(api).Type("open talrorix://submitdocument?documenttype=Medical%20certificate", "NextCommand", "NextCommand");
            Assert.Equal("You must attach one or more documents.", phone.Screen<DocumentImagesViewModel>().ErrorText);

            phone.Type("AddCommand", "1", NewFile(".pdf", "%PDF-1.4"), "NextCommand", "Model.Reference = DOC-7", "Model.MembershipIdString = ");
            Assert.DoesNotContain("input not understood", phone.Said);
            phone.Type("NextCommand", "ChangeSendEmailCommand", "SubmitCommand");
            var summary = phone.Screen<DocumentSummaryViewModel>();
            Assert.Equal("Medical certificate", summary.Model.DocumentType.Name);
            // Claim references start with C and document references with D.
            Assert.StartsWith("D", summary.DocumentSubmissionResponse.ReferenceNumber);
            Assert.True(summary.DocumentSubmissionResponse.ReceiptSentToMember);
        }
    }
}
