/*
 * Screen offering dental and optical appointment booking; each option opens a configured link
 * through the Xamarin.Essentials browser. It carries the AllowAnonymousAccess attribute, and its
 * Prepare takes no parameter and does nothing.
 */
using System;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.Appointments
{
    [AllowAnonymousAccess]
    public class BookAnAppointmentViewModel : BaseViewModel
    {
        IMvxNavigationService _navigationService;
        IAnalyticsService _analyticsService;

        public BookAnAppointmentViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title
        {
            get
            {
                return Resources.BookAnAppointment;
            }
        }

        public override string ScreenName
        {
            get
            {
                return "book_an_appointment";
            }
        }

        public override string Subtitle
        {
            get
            {
                return Resources.BookAnAppointment;
            }
        }

        public IMvxCommand DentalAppointmentCommand
        {
            get
            {
                // The link is read from GlobalSettings when the command runs, not when the screen
                // is built. Each read of the property builds a new command.
                return new MvxCommand(async () => { await OpenBookingWebsite(GlobalSettings.DentalAppointmentUrl); });
            }
        }

        public IMvxCommand OpticalAppointmentCommand
        {
            get
            {
                return new MvxCommand(async () => { await OpenBookingWebsite(GlobalSettings.OpticalAppointmentUrl); });
            }
        }

        public override void Prepare()
        {
        }

        private async Task OpenBookingWebsite(string bookingLink)
        {
            // A null, empty or whitespace link is ignored without any message, so an unset link
            // leaves the button doing nothing.
            if (!string.IsNullOrWhiteSpace(bookingLink))
            {
                await Xamarin.Essentials.Browser.OpenAsync(bookingLink);
            }
        }
    }
}
