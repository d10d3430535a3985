/*
 * Active (0, the default), Joined, Terminated or Suspended cover status.
 */
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public enum CoverStatus
    {
        Active,
        Joined,
        Terminated,
        Suspended
    }
}
