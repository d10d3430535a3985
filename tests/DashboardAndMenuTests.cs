/*
 * Checks the dashboard and menu of a signed-in phone: that the widgets follow the chosen person,
 * that signing out clears them without a token request, that a dismissed alert survives a restart,
 * and that changed terms come before the dashboard.
 */
using System;
using System.Linq;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.ViewModels;
using Fusion.MobileHealthFund.Core.ViewModels.Membership;
using Fusion.MobileHealthFund.Core.ViewModels.Widgets;
using Xunit;

namespace Fusion.MobileHealthFund.Tests
{
    [Collection("app")]
    public class DashboardAndMenuTests
    {
        readonly ApiStandIn _api;

        public DashboardAndMenuTests(ApiStandIn api) => _api = api;

        [Fact]
        public void DashboardShowsTheMembersDataForTheChosenPerson_MenuItemsOpenTheirScreens()
        {
            var phone = TestPhone.SignedIn(_api);
            var dashboard = phone.Screen<DashboardViewModel>();
            // The widgets are read from the host's presenter.
            var widgets = phone.Host.Presenter.Widgets;
            Assert.Equal("Premium changes", dashboard.Alert.Title);
            Assert.NotNull(widgets.OfType<PolicyWidgetViewModel>().Single().Plan);
            Assert.NotEmpty(widgets.OfType<InboxWidgetViewModel>().Single().Messages);
            var claims = widgets.OfType<ClaimsWidgetViewModel>().Single();
            // Right after sign-in the claims widget holds only person 101's claims.
            Assert.All(claims.Claims, c => Assert.Equal(101, c.PersonId));

            // Picking the second person must reach the dashboard and each widget checked below;
            // the claims list is reloaded for person 102.
            phone.Type("MemberSelectionCommand", "PersonSelectedCommand 2");
            Assert.Equal(102, dashboard.SelectedPerson.PersonId);
            Assert.NotEmpty(claims.Claims);
            Assert.All(claims.Claims, c => Assert.Equal(102, c.PersonId));
            Assert.Equal(102, widgets.OfType<BenefitsWidgetViewModel>().Single().SelectedPerson.PersonId);

            phone.Type("tap Membership", "tap Policy details");
            Assert.IsType<PolicyViewModel>(phone.Top);
        }

        [Fact]
        public void SignOutClearsTheDashboardAndTheMenuOffersSignIn_WithoutSigningInAgain()
        {
            var phone = TestPhone.SignedIn(_api);
            // Token requests so far; signing out must not add one.
            var refreshes = _api.Requests("POST /api/v1/Token");
            phone.Type("tap Sign out");

            var dashboard = phone.Screen<DashboardViewModel>();
            Assert.False(dashboard.IsAuthenticated);
            Assert.Null(dashboard.Membership);
            Assert.Null(dashboard.SelectedPerson);
            Assert.Contains(phone.Screen<MenuViewModel>().MenuItems, i => i.Type == MenuItemType.SignIn);
            // Every widget must have dropped its signed-in state too.
            Assert.All(phone.Host.Presenter.Widgets, w => Assert.False(w.IsAuthenticated));
            Assert.Equal(refreshes, _api.Requests("POST /api/v1/Token"));
        }

        [Fact]
        public void DismissedAlertStaysDismissedAfterARestart_ItsIdDoesNotChangeFromRunToRun()
        {
            var phone = TestPhone.SignedIn(_api).Type("DismissAlertCommand");
            Assert.False(phone.Screen<DashboardViewModel>().ShowAlert);
            // After a restart the dismissal must still hold, so it has to be stored rather than
            // kept in memory.
            Assert.False(phone.Restart().Screen<DashboardViewModel>().ShowAlert);

            // The id is stored, so it must be the same in every process, not only in this one.
            Assert.Equal(998698904, new Alert { Title = "A", Text = "B", Link = new Uri("https://www.example.org/") }.GetUniqueIdentifier());
        }

        [Fact]
        public void ChangedTermsAskForAcceptanceBeforeTheDashboard()
        {
            // Before restarting, the stored terms date is set 60 days back, so the app asks for
            // acceptance on start.
            var phone = TestPhone.SignedIn(_api).Restart(settings => settings.TermsAndConditionsDate = DateTimeOffset.UtcNow.AddDays(-60));
            Assert.IsType<TermsAndConditionsUpdatedViewModel>(phone.Top);

            // Accepting lets the app go on to the dashboard.
            phone.Type("AcceptTermsCommand");
            Assert.IsType<DashboardViewModel>(phone.Top);
        }
    }
}
