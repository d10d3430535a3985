// Stand-in for the fund's member API: products, product rates, plans and cover details built from the
// seeded hospital and extras covers, membership classes and rebate tiers.
using System.Globalization;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.ChangeCover;

namespace HealthFundApi;

public static class Covers
{
    // Product code: hospital and extras cover codes joined by "-" (e.g. "HMID-XTOP"); rate code adds
    // ".<membership class>" (e.g. "HMID-XTOP.FAM").
    static (CoverInfo Hospital, CoverInfo Extras, bool Ok) Split(Store s, string productCode)
    {
        CoverInfo h = null, x = null;
        foreach (var part in (productCode ?? "").Split('-', StringSplitOptions.RemoveEmptyEntries))
        {
            if (s.Hospital(part) is { } hp && h == null)
            {
                h = hp;
            }
            else if (s.Extras(part) is { } xp && x == null)
            {
                x = xp;
            }
            else
            {
                return (null, null, false);
            }
        }
        return (h, x, h != null || x != null);
    }

    public static string FullName(CoverInfo h, CoverInfo x) => string.Join(" + ", new[] { h?.Name, x?.Name }.Where(n => n != null));

    public static Product Product(Store s, string productCode)
    {
        var (h, x, ok) = Split(s, productCode);
        if (!ok)
        {
            return null;
        }
        return new Product
        {
            Code = Store.ProductCode(h?.Code, x?.Code),
            Name = FullName(h, x),
            Webpage = h?.Webpage ?? x?.Webpage,
            HospitalSetCode = h?.SetCode,
            AncillarySetCode = x?.SetCode,
        };
    }

    public static ProductRate Rate(Store s, string rateCode)
    {
        var dot = rateCode?.LastIndexOf('.') ?? -1;
        if (dot <= 0)
        {
            return null;
        }
        var productCode = rateCode.Substring(0, dot);
        var cls = s.Class(rateCode.Substring(dot + 1));
        if (cls == null || Product(s, productCode) == null)
        {
            return null;
        }
        return new ProductRate { Code = rateCode, ProductCode = productCode, MembershipClassCode = cls.Code };
    }

    public static Plan Plan(Store s, Member m)
    {
        var cls = s.Class(m.MembershipClassCode);
        var amount = Store.PerFrequency(s.YearlyPremium(m), m.Frequency);
        return new Plan
        {
            ProductRateCode = Store.RateCode(Store.ProductCode(m.HospitalCode, m.ExtrasCode), m.MembershipClassCode),
            MembershipClass = new MembershipClass { Code = cls?.Code, Description = cls?.Description },
            ContributionAmount = amount,
            ContributionFrequency = m.Frequency,
            ContributionText = string.Format(CultureInfo.InvariantCulture, "${0:0.00} {1}", amount, m.Frequency),
            DatePaidTo = m.PaidTo,
            DateNextContribution = Store.NextContribution(m),
            AllowImmediatePayments = m.Status != CoverStatus.Terminated,
            LastPayment = m.LastPayment,
        };
    }

    public static CoverDetails Details(Store s, Member m)
    {
        var h = s.Hospital(m.HospitalCode);
        var x = s.Extras(m.ExtrasCode);
        var active = m.Status is CoverStatus.Active or CoverStatus.Joined;
        return new CoverDetails
        {
            ProductRateCode = Store.RateCode(Store.ProductCode(m.HospitalCode, m.ExtrasCode), m.MembershipClassCode),
            HasHospitaCover = h != null,
            HasExtrasCover = x != null,
            HospitalSetCode = h?.SetCode,
            AncillarySetCode = x?.SetCode,
            HospitalCoverName = h?.Name,
            ExtrasCoverName = x?.Name,
            HospitalCoverCode = h?.Code,
            ExtrasCoverCode = x?.Code,
            CoverFullName = FullName(h, x),
            IsHospitalCoverActive = h != null && active,
            IsExtrasCoverActive = x != null && active,
        };
    }

    static int? Tier(int? requested) => requested is >= 0 and < 4 ? requested : null;

    /// <summary>The price of one cover part at the member's class and frequency, for the given income tier.</summary>
    public static double PartPrice(Store s, Member m, string hospital, string extras, int? tier) =>
        (double)Store.PerFrequency(s.YearlyPremium(m, hospital, extras, m.MembershipClassCode, Tier(tier)), m.Frequency);

    public static List<HospitalProductGroup> HospitalGroups(Store s, Member m, EligibleHospitalProductRequest r)
    {
        if (r?.CoverType == ChangeCoverType.ExtraOnly)
        {
            return new List<HospitalProductGroup>();
        }
        var tier = r?.IncomeTier ?? m.IncomeTier;
        return s.Fund.HospitalGroups
            .Where(g => !g.IsClosed || s.Hospital(m.HospitalCode)?.GroupId == g.GroupId)
            .Select(g => new HospitalProductGroup
            {
                GroupId = g.GroupId,
                GroupName = g.GroupName,
                Description = g.Description,
                MaxServices = g.MaxServices,
                IsClosed = g.IsClosed,
                Products = s.Fund.HospitalProducts.Where(p => p.GroupId == g.GroupId).Select(p => new HospitalProduct
                {
                    Code = p.Code,
                    Name = p.Name,
                    Webpage = p.Webpage,
                    HospitalSetCode = p.SetCode,
                    Excess = p.Excess,
                    HealthRateCode = Store.RateCode(p.Code, m.MembershipClassCode),
                    HospitalCode = p.Code,
                    IsCurrent = string.Equals(p.Code, m.HospitalCode, StringComparison.OrdinalIgnoreCase),
                    IsReal = true,
                    NetAmount = PartPrice(s, m, p.Code, null, tier),
                    Frequency = m.Frequency,
                }).ToList(),
                IncludedCategories = Categories(s, g.Included, ClinicalCategoryCoverStatus.Included),
                ExcludedCategories = Categories(s, g.Excluded, ClinicalCategoryCoverStatus.Excluded),
                RestrictedCategories = Categories(s, g.Restricted, ClinicalCategoryCoverStatus.Restricted),
            }).ToList();
    }

    public static List<ClinicalCategory> Categories(Store s, List<string> codes, ClinicalCategoryCoverStatus status) =>
        codes.Select(c => s.Fund.ClinicalCategories.FirstOrDefault(k => k.Code == c))
            .Where(k => k != null)
            .Select(k => new ClinicalCategory { Code = k.Code, Name = k.Name, Description = k.Description, CoverStatus = status })
            .ToList();

    public static List<ExtrasProduct> ExtrasFor(Store s, Member m, string hospitalSetCode) =>
        s.Fund.ExtrasProducts
            .Where(x => string.IsNullOrWhiteSpace(hospitalSetCode) ? x.StandaloneAllowed : x.EligibleHospitalSets.Count == 0 || x.EligibleHospitalSets.Contains(hospitalSetCode, StringComparer.OrdinalIgnoreCase))
            .Select(x => new ExtrasProduct
            {
                Code = x.Code,
                Name = x.Name,
                Webpage = x.Webpage,
                AncillarySetCode = x.SetCode,
                ProductRateCode = Store.RateCode(x.Code, m.MembershipClassCode),
                ExtrasCode = x.Code,
                MaxServices = x.MaxServices,
                IsCurrent = string.Equals(x.Code, m.ExtrasCode, StringComparison.OrdinalIgnoreCase),
                IsReal = true,
                NetAmount = PartPrice(s, m, null, x.Code, m.IncomeTier),
                Frequency = m.Frequency,
                IncludedExtrasOptions = x.Options,
            }).ToList();

    public static HealthProductQuote Quote(Store s, Member m, MemberProductQuoteRequest r)
    {
        var h = s.Hospital(r.HospitalCode);
        var x = s.Extras(r.ExtrasCode);
        var ch = s.Hospital(m.HospitalCode);
        var cx = s.Extras(m.ExtrasCode);
        return new HealthProductQuote
        {
            HealthRateCode = h == null ? null : Store.RateCode(h.Code, m.MembershipClassCode),
            OtherRateCode = x == null ? null : Store.RateCode(x.Code, m.MembershipClassCode),
            EffectiveDate = r.EffectiveDate,
            NewContributionAmount = Store.PerFrequency(s.YearlyPremium(m, h?.Code, x?.Code, m.MembershipClassCode, Tier(r.IncomeTier ?? m.IncomeTier)), m.Frequency),
            CurrentContributionAmount = Store.PerFrequency(s.YearlyPremium(m), m.Frequency),
            NewContributionFrequency = m.Frequency,
            CurrentContributionFrequency = m.Frequency,
            CurrentHospitalProduct = ch?.Name,
            CurrentExtrasProduct = cx?.Name,
            NewHospitalProduct = h?.Name,
            NewExtrasProduct = x?.Name,
            Webpage = h?.Webpage ?? x?.Webpage,
            CurrentProductFullName = FullName(ch, cx),
            NewProductFullName = FullName(h, x),
        };
    }
}
