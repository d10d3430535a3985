/*
 * Rules for adding a person: the earliest allowed newborn birth date, default title codes per sex,
 * and the hospital and ancillary set codes.
 */
using System;

namespace Fusion.MobileHealthFund.Core.Models.AddPeople
{
    public class AddPersonRules
    {
        public DateTime MinimumNewbornBirthdate { get; set; }
        public string DefaultMaleTitleCode { get; set; }
        public string DefaultFemaleTitleCode { get; set; }
        public string HospitalSetCode { get; set; }
        public string AncillarySetCode { get; set; }
    }
}
