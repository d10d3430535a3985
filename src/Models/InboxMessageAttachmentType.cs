/*
 * Primary (0, the default) or Secondary inbox message attachment.
 */
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public enum InboxMessageAttachmentType
    {
        Primary,
        Secondary
    }
}
