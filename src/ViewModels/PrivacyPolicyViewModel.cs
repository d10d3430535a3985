/*
 * Fetches the privacy policy text into a bindable property and handles links tapped inside it
 * according to their scheme. Web links open in the browser. Tel links open the dialer and fall
 * back to a copy-to-clipboard dialog. Mailto links start an email. Links in the app's own scheme,
 * including relative paths rewritten into it, open per platform. Links that cannot be parsed are
 * ignored.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    [AllowAnonymousAccess]
    public class PrivacyPolicyViewModel : BaseViewModel
    {
        readonly IMvxNavigationService _navigationService;

        public PrivacyPolicyViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        public override string Title => Resources.PrivacyPolicy;
        public override string ScreenName => "privacy_policy";

        TextContent content;
        public TextContent Content
        {
            get { return content; }
            private set
            {
                // The equality check skips the change notification when the same content is
                // assigned again.
                if (Equals(content, value))
                    return;

                content = value;
                RaisePropertyChanged(nameof(Content));
            }
        }

        public IMvxAsyncCommand<string> OpenUrlCommand => new MvxAsyncCommand<string>(OpenUrl);

        public override async Task Initialize()
        {
            await base.Initialize();
            
            var content = await DataCall<TextContent>(DataService.GetPrivacyPolicy, null, null, true);
            Content = content;
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
        }

        private async Task OpenUrl(string url)
        {
            //Adding support for app deep links
            if(url != null && url.StartsWith("/"))
            {
                // Prefixing the scheme and one slash lets a relative path parse as an absolute
                // URI, so "/claims" becomes the scheme followed by "://claims".
                url = "talrorix:/" + url;
            }

            if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                // The scheme is lower-cased, so mixed-case schemes still match the cases below.
                switch (uri.Scheme.ToLower())
                {
                    case "https":
                    case "http":
                        await Browser.OpenAsync(uri);
                        break;
                        
                    case "tel":
                        var res = 0;
                        try
                        {
                            // LocalPath carries the number part of the tel URI; any exception from
                            // the dialer switches to the dialog below.
                            PhoneDialer.Open(uri.LocalPath);
                        }
                        catch
                        {
                            res = 1;
                        };

                        //If the phone app can't work out the number
                        if (res == 1)
                        {
                            // The dialog shows the number and, if the user picks Copy, places it
                            // on the clipboard so it can still be dialled by hand.
                            var result = await UserDialogs.ConfirmAsync(new ConfirmConfig()
                            {
                                Title = Resources.Phone,
                                Message = uri.LocalPath,
                                CancelText = Resources.Close,
                                OkText = Resources.Copy
                            });
                            if (result)
                                await Clipboard.SetTextAsync(uri.LocalPath);
                        }
                        break;
                    case "mailto":
                        var recipients = new List<string>();
                        try
                        {
                            // The address is rebuilt from the URI's user info and host; any error
                            // while composing is swallowed without feedback.
                            recipients.Add(uri.UserInfo + "@" + uri.Host);
                            var message = new EmailMessage
                            {
                                To = recipients
                            };

                            await Email.ComposeAsync(message);
                        }
                        catch
                        {
                        };
                        break;
                    default:
                        // Checks whether "talrorix" starts with the scheme, so any prefix of it is
                        // accepted here.
                        if ("talrorix".ToLower().StartsWith(uri.Scheme.ToLower()))
                        {
                            // On Android these links go through the browser. Elsewhere the
                            // launcher is asked first, and nothing happens if no app can open the
                            // link.
                            if (DeviceInfo.Platform == DevicePlatform.Android)
                            {
                                await Browser.OpenAsync(uri);
                            }
                            else
                            {
                                if (await Launcher.CanOpenAsync(uri))
                                    await Launcher.OpenAsync(uri);
                            }
                        }
                        break;
                }
            }
        }
    }
}
