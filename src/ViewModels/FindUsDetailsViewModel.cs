/*
 * Displays one fund location handed in at navigation: Prepare stores it in Location, which raises
 * a change notification. Two commands act on the location passed to them, not on the stored one;
 * one dials its phone number and the other opens the platform map with directions to its
 * coordinates.
 */
using System;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    [AllowAnonymousAccess]
    public class FindUsDetailsViewModel : BaseViewModel<FundLocation>
    {
        FundLocation location;
        public FindUsDetailsViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
        }

        public override string ScreenName => "map_point_detail";

        public FundLocation Location
        {
            get => location;
            private set
            {
                // Returning early when the value is equal avoids a redundant change notification.
                if (Equals(location, value))
                    return;

                location = value;
                RaisePropertyChanged(() => Location);
            }
        }

        #region Commands

        /// <summary>
        /// Each read of this property builds a new command object.
        /// </summary>
        public IMvxCommand<FundLocation> PhoneCommand
            => new MvxCommand<FundLocation>(Phone);

        public IMvxAsyncCommand<FundLocation> GetDirectionsCommand
            => new MvxAsyncCommand<FundLocation>(GetDirections);

        #endregion

        #region Lifecycle
        public override void Prepare(FundLocation parameter)
        {
            Location = parameter;
        }
        #endregion

        private void Phone(FundLocation location)
        {
            // A null location or a blank number does nothing, so the dialer never opens with an
            // empty number.
            if (!string.IsNullOrWhiteSpace(location?.PhoneNumber))
            {
                PhoneDialer.Open(location.PhoneNumber);
            }
        }

        private async Task GetDirections(FundLocation location)
        {
            // The location's name is passed as the place name the map app shows.
            await Xamarin.Essentials.Map.OpenAsync(new Location(location.Latitude, location.Longitude),
                new MapLaunchOptions { NavigationMode = NavigationMode.Default, Name = location.Name });
        }

    }
}
