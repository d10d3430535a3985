/*
 * Shows a single help entry. Prepare decides which TextContent to display: general help can be
 * refetched from the data service when the passed content asks for a refresh, and otherwise the
 * passed content is used. Prepare then derives HelpItemText from its title with the listed
 * characters stripped. Title wraps that text in a resource format string. ScreenName maps the
 * content's type to an analytics screen name.
 */
using System;
using MvvmCross.Commands;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    [AllowAnonymousAccess]
    public class HelpItemViewModel : BaseViewModel<TextContent>
    {
        private string helpItemText;
        private string[] _invalidTitleChars = { "?" };
        private TextContent content;

        public HelpItemViewModel(IBvmConstructor bvmConstructor) 
            : base(bvmConstructor)
        {

        }

        public string HelpItemText
        {
            get => helpItemText;
            private set
            {
                if (string.Equals(helpItemText, value, StringComparison.Ordinal))
                {
                    return;
                }

                helpItemText = value;
                // Title is computed from HelpItemText, so it is announced along with it.
                RaisePropertyChanged(() => Title);
                RaisePropertyChanged(() => HelpItemText);
            }
        }

        public override string Title => string.Format(Resources.HelpItemTitle, HelpItemText);

        public override string ScreenName
        {
            get
            {
                // A null Content or a type not listed here gives an empty screen name.
                switch (Content?.Type)
                {
                    case ContentType.ClaimsHelp:
                    {
                        return "claims_help";
                    }
                    
                    case ContentType.MembershipHelp:
                    {
                        return "membership_help";
                    }
                    
                    case ContentType.ContactUsHelp:
                    {
                        return "contact_us_help";
                    }
                    
                    case ContentType.GeneralHelp:
                    {
                        return "general_help";
                    }
                }
                return string.Empty;
            }
        }

        public TextContent Content
        {
            get => content;
            private set
            {
                if (Equals(content, value))
                {
                    return;
                }

                content = value;
                // ScreenName depends on Content's type, so it is raised too.
                RaisePropertyChanged(() => ScreenName);
                RaisePropertyChanged(() => Content);
            }
        }

        /// <summary>
        /// Because this is async void, Prepare returns to its caller before a general-help fetch
        /// finishes. Content and HelpItemText are then set after the await. The parameter is read
        /// directly, so it must not be null.
        /// </summary>
        public override async void Prepare(TextContent parameter)
        {
            // Only a refresh request for general help hits the data service; every other case
            // shows the parameter unchanged.
            if (parameter.RefreshContent)
            {
                if (parameter.Type == ContentType.GeneralHelp)
                {
                    // A failed fetch gives null, so the passed content is shown instead.
                    Content = await DataService.GetGeneralHelp(System.Threading.CancellationToken.None) ?? parameter;
                }
                else
                {
                    Content = parameter;
                }
            }
            else
            {
                Content = parameter;
            }
           
            // Each loop pass goes through the setter, which raises change notifications only when
            // a character was actually removed.
            HelpItemText = Content?.Title ?? string.Empty;
            foreach (var c in _invalidTitleChars)
            {
                HelpItemText = HelpItemText.Replace(c, "");
            }
        }
    }
}
