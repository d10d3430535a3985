/*
 * Marker attribute with no members; it carries no data of its own.
 */
using System;

namespace Fusion.MobileHealthFund.Core.Helpers
{
    public class AllowAnonymousAccessAttribute : Attribute
    {
    }
}
