/*
 * Pairs an update-cover error type with an optional in-process date.
 */
using System;

namespace Fusion.MobileHealthFund.Core.Models.ChangeCover
{
    public class UpdateCoverErrorHelper
    {
        public UpdateCoverErrorType UpdateCoverErrorType { get; set; }

        public DateTime? UpdateCoverBeingInProcessDate { get; set; }
    }
}
