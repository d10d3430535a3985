using System;
using System.Linq;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.ViewModels;
using Fusion.MobileHealthFund.Core.ViewModels.Appointments;
using Fusion.MobileHealthFund.Core.ViewModels.Feedback;
using Fusion.MobileHealthFund.Core.ViewModels.Notifications;
using Fusion.MobileHealthFund.Core.ViewModels.Settings;
using Xunit;

namespace Fusion.MobileHealthFund.Tests
{
    [Collection("app")]
    public class InfoScreensTests
    {
        readonly ApiStandIn _api;

        public InfoScreensTests(ApiStandIn api) => _api = api;

        [Fact]
        public void FeedbackNeedsAMessageAndIsSubmitted()
        {
            // Counted before the phone signs in so the check below sees exactly this submission.
            var sent = _api.Requests("POST /api/v1/Feedback");
            var phone = TestPhone.SignedIn(_api).Type("tap App feedback", "SuggestionSelectedCommand", "NextCommand");
            // NextCommand with no message stops with this error.
            Assert.Equal("Please enter a message.", ((BaseViewModel)phone.Top).ErrorText);

            phone.Type("Model.Message = Please add dark mode", "NextCommand", "SubmitCommand");
            Assert.IsType<FeedbackSuccessViewModel>(phone.Top);
            Assert.Equal(sent + 1, _api.Requests("POST /api/v1/Feedback"));
        }

        [Fact]
        public void FindUsListsByDistanceFromThePhone_ByNameWithoutALocation_DetailsCallAndGuide()
        {
            // The position the phone reports once location is allowed; reset in finally so later
            // phones have none.
            Environment.SetEnvironmentVariable("DEVICE_LOCATION", "-33.815,151.0011");
            try
            {
                // Location refused: the phone's position is not used.
                var phone = TestPhone.SignedIn(_api).Type("tap Contact", "tap Find us", "n");
                // Without a position the branches come in name order.
                Assert.Equal(new[] { "City branch", "Coast branch", "West branch" }, phone.Screen<FindUsViewModel>().Locations.Select(l => l.Name));

                phone = TestPhone.SignedIn(_api).Type("tap Contact", "tap Find us", "y");
                // Allowed, the branch nearest the set position comes first.
                Assert.Equal(new[] { "West branch", "City branch", "Coast branch" }, phone.Screen<FindUsViewModel>().Locations.Select(l => l.Name));

                phone.Type("ViewDetailsCommand 1", "PhoneCommand Location", "GetDirectionsCommand Location");
                Assert.Contains("Dialer: 02 9000 0001", phone.Said);
                Assert.Contains("Maps: directions to West branch", phone.Said);
            }
            finally
            {
                Environment.SetEnvironmentVariable("DEVICE_LOCATION", null);
            }
            // Allowed, but the phone has no position.
            var noFix = TestPhone.SignedIn(_api).Type("tap Contact", "tap Find us");
            Assert.Equal("City branch", noFix.Screen<FindUsViewModel>().Locations.First().Name);
        }

        [Fact]
        public void ContactUsShowsTheFundsDetailsAndEmailOpens()
        {
            var phone = TestPhone.SignedIn(_api).Type("ContactUsOnPortalCommand");
            Assert.Equal("1300 000 000", phone.Screen<ContactUsWebViewModel>().Phone);

            phone.Type("back", "tap Contact", "tap Email us");
            Assert.Contains("Mail: new message to help@example.org", phone.Said);
        }

        [Fact]
        public void NotificationsAreListed_AReactionIsSaved_AnActionOpens()
        {
            var saved = _api.Requests("PUT /api/v1/Notifications");
            var phone = TestPhone.SignedIn(_api).Type("NotificationsHistory");
            Assert.Equal(2, phone.Screen<NotificationsViewModel>().NotificationMessages.Count);

            phone.Type("NotificationPositiveReactionCommand 1", "NotificationPrimaryActionCommand 1");
            // The reaction and the action each save the notification once.
            Assert.Equal(saved + 2, _api.Requests("PUT /api/v1/Notifications"));
            Assert.Contains("Browser: https://www.talrorix.example/members/student-declaration", phone.Said);
        }

        [Fact]
        public void AppInfoShowsTheVersion()
        {
            var phone = TestPhone.SignedIn(_api).Type("tap Settings", "tap App info");
            Assert.Contains(phone.Screen<AppInfoViewModel>().AppInfoProperties, p => p.Property == "App version" && !string.IsNullOrEmpty(p.Value));
        }

        [Fact]
        public void LegalAndHelpShowTheContentFromTheApi()
        {
            // Help is opened from the claims widget's command; its first item is the claims topic.
            var phone = TestPhone.SignedIn(_api).Type("ClaimsWidgetViewModel.OpenClaimsHelpCommand", "ItemSelectedCommand 1");
            Assert.Equal("Claims", phone.Screen<HelpItemViewModel>().Content.Title);

            phone.Type("back", "back", "tap Legal", "tap Terms and conditions");
            Assert.Equal("Terms and conditions", phone.Screen<TermsAndConditionsAltViewModel>().Content.Title);
            phone.Type("back", "tap Privacy policy");
            Assert.Equal("Privacy policy", phone.Screen<PrivacyPolicyViewModel>().Content.Title);
        }

        [Fact]
        public void NewsListsTheArticlesAndOpensOne()
        {
            var phone = TestPhone.SignedIn(_api).Type("tap Stories and news", "ViewCommand 1");
            // ViewCommand 1 opens the first article in the browser.
            Assert.Equal(6, phone.Screen<NewsViewModel>().Articles.Count);
            Assert.Contains("Browser: https://www.example.org/news/back-care", phone.Said);
        }

        [Fact]
        public void BookAnAppointmentOpensTheBookingPages()
        {
            // The booking commands open pages in the browser and leave the booking screen on top.
            var phone = TestPhone.SignedIn(_api).Type("open talrorix://bookanappointment", "DentalAppointmentCommand", "OpticalAppointmentCommand");
            Assert.IsType<BookAnAppointmentViewModel>(phone.Top);
            Assert.Contains("Browser: https://www.talrorix.example/book-an-appointment/dental", phone.Said);
            Assert.Contains("Browser: https://www.talrorix.example/book-an-appointment/optical", phone.Said);
        }

        [Fact]
        public void WebPagesOpenTheAddressTheApiGives_WhenTheFundUsesThem()
        {
            // The fund's switches for its signed-in web pages (off as shipped), on for this test only.
            FundConfiguration.Authentication.UsePreAuthWebView = true;
            // These static switches would be seen by any test running at the same time; test
            // parallelization is turned off for the assembly.
            FundConfiguration.UseEnquiriesInsteadOfEmail = true;
            try
            {
                var phone = TestPhone.SignedIn(_api).Type("BenefitsCommand");
                // The page address must carry a token query parameter from the API.
                Assert.Contains("/members/benefit-limits?token=", phone.Screen<AuthenticatedWebViewModel>().Page.Url);

                phone.Type("back", "tap Contact", "tap New enquiry");
                Assert.Contains("/members/enquiries/new?token=", phone.Screen<AuthenticatedWebViewModel>().Page.Url);
            }
            finally
            {
                // Put back to the shipped values even when an assertion fails.
                FundConfiguration.Authentication.UsePreAuthWebView = false;
                FundConfiguration.UseEnquiriesInsteadOfEmail = false;
            }
        }
    }
}
