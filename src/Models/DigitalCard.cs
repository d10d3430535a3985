/*
 * Digital card model read from JSON, with its status kept both as the raw Status string and as a
 * parsed DigitalCardStatus. StatusEnum parses lazily and caches the result, and ShowFaq is derived
 * from it.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public enum DigitalCardStatus
    {
        Active,

        [Helpers.LocalizedDescription("Lost or Stolen")]
        LostOrStolen,

        Redundant,

        Queued,

        NoCard,

        Unknown
    }

    public class DigitalCard
    {
        DigitalCardStatus? _digitalCardStatus;

        public string CardNumber { get; set; }

        public int ExpiryMonth { get; set; }

        public int ExpiryYear { get; set; }

        public bool IsActive { get; set; }

        public string Status { get; set; }

        [JsonIgnore]
        public DigitalCardStatus StatusEnum
        {
            get
            {
                // Parsing ignores case and matches enum names, so "lostorstolen" gives
                // LostOrStolen. Once a value is cached, later changes to Status are not read
                // again. A null or unrecognized Status is not cached and yields Unknown on each
                // read.
                if (!_digitalCardStatus.HasValue
                    &&
                    Enum.TryParse(Status, true, out DigitalCardStatus r))
                {
                    _digitalCardStatus = r;
                    return _digitalCardStatus.Value;
                }

                return _digitalCardStatus ?? DigitalCardStatus.Unknown;
            }
            set
            {
                _digitalCardStatus = value;
            }
        }

        public string CardStatusImage { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public bool ShowFaq
        {
            get
            {
                // FAQs show for every status except LostOrStolen and NoCard, including Unknown.
                return (StatusEnum != DigitalCardStatus.LostOrStolen) && (StatusEnum != DigitalCardStatus.NoCard);
            }
        }

        public IList<DigitalCardPeople> People { get; set; }
    }
}
