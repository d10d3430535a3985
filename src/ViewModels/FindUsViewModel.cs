/*
 * Loads the fund's locations and shows them in the order the user is most likely to want.
 * Initialize hands the fetch to DataCall with OnSuccess as the callback. When there is more than
 * one location, OnSuccess tries to get the user's position and sorts by distance, or falls back to
 * alphabetical order. It then publishes the result into Locations. The three commands take a
 * FundLocation from the view. Each one logs an analytics event with the suburb and street address,
 * then opens the detail page, the phone dialer or the device map.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Xamarin.Essentials;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using Location = Xamarin.Essentials.Location;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    [AllowAnonymousAccess]
    public class FindUsViewModel : BaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;
        /// <summary>
        /// Both coordinates stay null until OnSuccess obtains a position fix. They are set
        /// together, so the view can treat null as "no user pin".
        /// </summary>
        private double? userLatitude;
        private double? userLongitude;
        /// <summary>
        /// Tracks whether location permission was granted, not whether a fix was actually obtained.
        /// </summary>
        private bool locationEnabled;

        /// <summary>
        /// Filled by AddRange in OnSuccess, already in the chosen order. Nothing here removes
        /// existing items.
        /// </summary>
        public ObservableRangeCollection<FundLocation> Locations { get; } = new ObservableRangeCollection<FundLocation>(); 

        public FindUsViewModel(IBvmConstructor bvmConstructor) 
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title => Resources.FindUs;

        public override string ScreenName => "find_us_map";

        public double? UserLatitude
        {
            get => userLatitude;
            private set
            {
                // The nullable values are compared as boxed objects, so null against null counts
                // as equal. Unchanged values raise no notification.
                if (double.Equals(userLatitude, value))
                {
                    return;
                }

                userLatitude = value;
                RaisePropertyChanged(() => UserLatitude);
            }
        }

        public double? UserLongitude
        {
            get => userLongitude;
            private set
            {
                if (double.Equals(userLongitude, value))
                {
                    return;
                }

                userLongitude = value;
                RaisePropertyChanged(() => UserLongitude);
            }
        }

        public bool LocationEnabled
        {
            get => locationEnabled;
            set
            {
                if (locationEnabled == value)
                {
                    return;
                }

                locationEnabled = value;
                RaisePropertyChanged(() => LocationEnabled);
            }
        }

        /// <summary>
        /// Each of these three properties builds a new command instance on every read.
        /// </summary>
        public IMvxAsyncCommand<FundLocation> ViewDetailsCommand => new MvvmCross.Commands.MvxAsyncCommand<FundLocation>(ViewDetails);
        public IMvxCommand<FundLocation> PhoneCommand => new MvvmCross.Commands.MvxCommand<FundLocation>(Phone);
        public IMvxAsyncCommand<FundLocation> GetDirectionsCommand => new MvvmCross.Commands.MvxAsyncCommand<FundLocation>(GetDirections);

        public override async Task Initialize()
        {
            await base.Initialize();

            // OnSuccess receives the fetched list only through this callback.
            await DataCall
            (
                DataService.GetLocations,
                OnSuccess
            );
        }

        private async Task OnSuccess(IList<FundLocation> locations)
        {
            // A null or empty result returns before anything else runs. Locations and
            // LocationEnabled are left untouched.
            if (locations == null || locations.Count == 0)
            {
                return;
            }

            // A single location skips the permission prompt and any sorting and is added as-is.
            // LocationEnabled then keeps its default of false.
            if (locations.Count > 1)
            {
                Location userLocation = null;

                // Checking first means the user is only prompted when permission is not already
                // granted.
                var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                if (status != PermissionStatus.Granted)
                {
                    status = await RequestLocationPermissionsStatusAsync();
                }
                
                if (status == PermissionStatus.Granted)
                {
                    try
                    {
                        // The cached fix may be null or the call may throw. Either way
                        // userLocation stays null, so the fresh request below still runs.
                        var lastKnownUserLocation = await Geolocation.GetLastKnownLocationAsync();
                        userLocation = lastKnownUserLocation;
                    }
                    catch
                    {
                        // ignored
                    }

                    // A fix is refreshed when it is missing or its timestamp is five or more
                    // minutes old. For example, a fix taken six minutes ago falls before the
                    // cutoff and triggers a new request.
                    if (userLocation == null || userLocation.Timestamp <= DateTimeOffset.UtcNow.AddMinutes(-5))
                    {
                        try
                        {
                            // Asks for medium accuracy with a one-second timeout. If this fails,
                            // userLocation keeps the cached fix, even if that fix is stale or
                            // null.
                            var userLocationRequest = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(1));
                            var actualUserLocation = await Geolocation.GetLocationAsync(userLocationRequest);
                            userLocation = actualUserLocation;
                        }
                        catch (FeatureNotSupportedException)
                        {
                        }
                        catch (FeatureNotEnabledException)
                        {
                        }
                        catch (PermissionException)
                        {
                        }
                        catch (Exception)
                        {
                            // Unable to get location
                        }
                    }
                    // Set even when both lookups failed, because it reflects only the granted
                    // permission.
                    LocationEnabled = true;
                }
                else
                {
                    LocationEnabled = false;
                }

                if (userLocation != null)
                {
                    UserLatitude = userLocation.Latitude;
                    UserLongitude = userLocation.Longitude;
                    // The Select sets Distance on each FundLocation as a side effect, in
                    // kilometres. It only runs when ToList enumerates the query. OrderBy is
                    // ascending, so the nearest location comes first.
                    var orderedLocations = locations.Select(l =>
                    {
                        l.Distance = Location.CalculateDistance(l.Latitude, l.Longitude, userLocation, DistanceUnits.Kilometers);
                        return l;
                    }).OrderBy(l => l.Distance);
                    locations = orderedLocations.ToList();
                }
                else
                {
                    // Without a position, locations are ordered by Name with the default string
                    // comparer.
                    var orderedLocations = locations.OrderBy(l => l.Name);
                    locations = orderedLocations.ToList();
                }
            }
            
            Locations.AddRange(locations, NotifyCollectionChangedAction.Add);
        }

        private async Task ViewDetails(FundLocation location)
        {
            // The null-conditionals turn a missing location or address part into empty strings for
            // the analytics payload.
            var dictionary = new Dictionary<string, object>
            {
                {"location_suburb", location?.Suburb ?? string.Empty},
                {"location_street_address", location?.AddressLine1 ?? string.Empty}
            };
            _analyticsService.LogEvent("map_point_detail", dictionary);

            // The same FundLocation object, including any Distance set in OnSuccess, is passed to
            // the detail page.
            await _navigationService.Navigate<FindUsDetailsViewModel, FundLocation>(location);
        }

        private void Phone(FundLocation location)
        {
            // A blank or whitespace number means nothing is logged and the dialer is not opened.
            if (!string.IsNullOrWhiteSpace(location.PhoneNumber))
            {
                var dictionary = new Dictionary<string, object>
                {
                    {"location_suburb", location?.Suburb ?? string.Empty},
                    {"location_street_address", location?.AddressLine1 ?? string.Empty}
                };
                _analyticsService.LogEvent("branch_phone_number_tapped", dictionary);

                try
                {
                    // Exceptions from the dialer are swallowed, so the command never throws from
                    // here.
                    PhoneDialer.Open(location.PhoneNumber);
                }
                catch
                {
                    // ignored
                }
            }
        }

        private async Task GetDirections(FundLocation location)
        {
            // The whole body is inside the try, so failures in analytics logging or map launch are
            // both swallowed.
            try
            {
                var dictionary = new Dictionary<string, object>
                {
                    {"location_suburb", location?.Suburb ?? string.Empty},
                    {"location_street_address", location?.AddressLine1 ?? string.Empty}
                };
                _analyticsService.LogEvent("branch_get_directions_tapped", dictionary);

                // Opens the platform map at the location's coordinates, labelled with its name, in
                // the default navigation mode.
                await Map.OpenAsync(
                    new Location(location.Latitude, location.Longitude),
                    new MapLaunchOptions { NavigationMode = NavigationMode.Default, Name = location.Name });
            }
            catch
            {
                // ignored
            }
        }
    }
}
