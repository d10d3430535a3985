/*
 * Presents updated terms that the caller passes in, and returns an AcceptTermsResult when it
 * closes. Prepare stores the given TextContent. Accepting records that content's update date in
 * user settings and then closes with HasAccepted set to true. A private helper routes a link by
 * its scheme to the browser, the phone dialer, the email composer or the platform launcher.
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
    public class TermsAndConditionsUpdatedViewModel : BaseViewModel<TextContent, AcceptTermsResult>
    {
        public TermsAndConditionsUpdatedViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {

        }

        public override string Title => Resources.UpdatedTermsAndConditions;
        public override string ScreenName { get => "terms_and_conditions_updated"; }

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

        /// <summary>
        /// Each read builds a new command that runs AcceptTerms.
        /// </summary>
        public IMvxAsyncCommand AcceptTermsCommand => new MvxAsyncCommand(AcceptTerms);

        public override async Task Initialize()
        {
            await base.Initialize();
        }

        /// <summary>
        /// Content comes only from the navigation parameter; nothing is fetched in this class.
        /// </summary>
        public override void Prepare(TextContent parameter)
        {
            Content = parameter;
        }

        public async Task AcceptTerms()
        {
            // The date is written before closing, so it is already stored when the caller receives
            // the result.
            UserSettings.TermsAndConditionsDate = Content.DateUpdated;
            await Close(new AcceptTermsResult { HasAccepted = true });
        }

        private async Task OpenUrl(string url)
        {
            if (url != null && url.StartsWith("/"))
                url = "talrorix:/" + url;
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                // The scheme is compared in lower case, so "HTTPS" and "https" take the same
                // branch.
                switch (uri.Scheme.ToLower())
                {
                    case "https":
                    case "http":
                        await Xamarin.Essentials.Browser.OpenAsync(uri);
                        break;
                    // The dialer gets LocalPath, the number after "tel:". If dialing throws, the
                    // user is asked whether to copy the number to the clipboard instead.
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
                    // The recipient is rebuilt from the URI's user-info and host parts. Any
                    // failure to open the composer is swallowed.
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
                        // Accepted when the word begins with the scheme, so "tal" passes as well
                        // as the full name. Android opens the URI through Browser. Other platforms
                        // use Launcher only if it reports it can open the URI; otherwise nothing
                        // happens.
                        if ("talrorix".ToLower().StartsWith(uri.Scheme.ToLower()))
                        {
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
