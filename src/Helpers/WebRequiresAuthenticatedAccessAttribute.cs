/*
 * Marker attribute with no state; having no AttributeUsage, it can decorate any target.
 */
using System;

namespace Fusion.MobileHealthFund.Core.Helpers
{
    public class WebRequiresAuthenticatedAccessAttribute : Attribute
    {
        public WebRequiresAuthenticatedAccessAttribute() {
        }
    }
}
