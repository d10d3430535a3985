/*
 * A title and the WebViewTarget to open in a web view.
 */
using System.Diagnostics.CodeAnalysis;

namespace Fusion.MobileHealthFund.Core.Models
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class WebViewRequest
    {
        public string Title {get;set;}

        public WebViewTarget WebViewTarget {get;set;}
        
    }
}
