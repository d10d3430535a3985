/*
 * Carries the date for which a cover change is checked.
 */
using System;

namespace Fusion.MobileHealthFund.Core.Models.ChangeCover
{
    public class ValidateChangeCoverDateRequest
    {
        public DateTime ChangeCoverDate { get; set; }
    }
}
