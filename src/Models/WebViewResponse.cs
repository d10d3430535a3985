/*
 * Describes content or a URL for a web view, with its content type, HTTP method and PDF download
 * settings. Four string markers start with fixed defaults: the success HTML, the success URL, the
 * logout URL and the unauthorised HTML. A caller may overwrite them per response.
 */
using System.Diagnostics.CodeAnalysis;

namespace Fusion.MobileHealthFund.Core.Models
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class WebViewResponse
    {
        public string Content { get; set; }

        public string ContentType { get; set; }

        public string Url { get; set; }

        public string HttpMethod { get; set; }

        public string SuccessHtml { get; set; } = "mobile-app";
        
        public string SuccessUrl { get; set; } = "download-product-factsheet";

        public string LogoutUrl { get; set; } = "logout";

        public string UnauthorisedHtml { get; set; } = "401 - Unauthorized";

        public bool UseDirectPdfDownload {get;set;}

        public string ExternalLinkDomain {get;set;}
    }
}
