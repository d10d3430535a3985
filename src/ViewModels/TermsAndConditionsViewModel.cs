/*
 * Shows the terms and conditions. Initialize awaits the terms fetch and stores it in Content,
 * whose setter notifies only on change. A private helper opens a link according to its scheme: web
 * links in the browser, tel in the dialer, mailto in the mail composer, and the app's own scheme
 * through the platform handler. If dialing fails it falls back to offering to copy the number, and
 * if mail fails it gives up quietly.
 */
using System;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    [AllowAnonymousAccess]
    public class TermsAndConditionsViewModel : BaseViewModel
    {
        readonly IMvxNavigationService _navigationService;

        public TermsAndConditionsViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        public override string Title => Resources.TermsAndConditions;
        public override string ScreenName { get => "terms_and_conditions"; }

        TextContent _content;
        public TextContent Content
        {
            get => _content;
            private set
            {
                if (Equals(_content, value))
                    return;
                _content = value;
                RaisePropertyChanged(() => Content);
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // Awaited, so Initialize completes only after Content has been assigned.
            Content = await DataCall(DataService.GetTermsAndConditions);
        }

        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
        }

        private async Task OpenUrl(string url)
        {
            if (url != null && url.StartsWith("/"))
                url = "talrorix:/" + url;
            // Null, or anything that still isn't an absolute URI, makes the method do nothing.
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                switch (uri.Scheme.ToLower())
                {
                    case "https":
                    case "http":
                        await Xamarin.Essentials.Browser.OpenAsync(uri);
                        break;
                    // The dialer gets LocalPath, the number after "tel:". If dialing throws, a
                    // dialog offers to copy the number to the clipboard instead.
                    case "tel":
                        try
                        {
                            Xamarin.Essentials.PhoneDialer.Open(uri.LocalPath);
                        }
                        catch
                        {
                            if (await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(new Acr.UserDialogs.ConfirmConfig
                            {
                                Title = Resources.Phone,
                                Message = uri.LocalPath,
                                CancelText = Resources.Close,
                                OkText = Resources.Copy,
                            }))
                            {
                                await Xamarin.Essentials.Clipboard.SetTextAsync(uri.LocalPath);
                            }
                        }
                        break;
                    // The address is rebuilt as user-info "@" host. Errors from the composer are
                    // swallowed.
                    case "mailto":
                        try
                        {
                            await Xamarin.Essentials.Email.ComposeAsync(new Xamarin.Essentials.EmailMessage
                            {
                                To = new System.Collections.Generic.List<string> { uri.UserInfo + "@" + uri.Host },
                            });
                        }
                        catch { }
                        break;
                    default:
                        // Prefix match: any scheme that is a leading part of "talrorix" is
                        // accepted.
                        if ("talrorix".ToLower().StartsWith(uri.Scheme.ToLower()))
                        {
                            // Android always goes through Browser. Other platforms first ask
                            // Launcher whether the URI can be opened and skip it if not.
                            if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android)
                            {
                                await Xamarin.Essentials.Browser.OpenAsync(uri);
                            }
                            else if (await Xamarin.Essentials.Launcher.CanOpenAsync(uri))
                            {
                                await Xamarin.Essentials.Launcher.OpenAsync(uri);
                            }
                        }
                        break;
                }
            }
        }
    }
}
