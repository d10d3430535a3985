// Stand-in for the fund's member API: the in-memory state (fund data, memberships, sessions, codes,
// payments), seeded from seed.json at start, and the rules that work on it (passwords, codes,
// premiums, paid-to dates).
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.AddPeople;
using Fusion.MobileHealthFund.Core.Models.ChangeCover;
using Fusion.MobileHealthFund.Core.Models.PaymentDetail;

namespace HealthFundApi;

/// <summary>Fund-wide data and the memberships, as read from seed.json.</summary>
public class Seed
{
    public string FundName;
    public FundSettings Settings;
    public FundContactDetails ContactDetails;
    public List<FundLocation> Locations = new();
    public List<TextContent> Content = new();
    public Dictionary<string, ContentBlock> ContentBlocks = new();
    public List<Alert> Alerts = new();
    public List<DowntimeAlert> DowntimeAlerts = new();
    public List<Article> Articles = new();
    public List<Title> Titles = new();
    public List<Relationship> Relationships = new();
    public List<HealthFund> HealthFunds = new();
    public List<DocumentType> DocumentTypes = new();
    public List<MessageType> MessageTypes = new();
    public List<ClaimableItem> ClaimableItems = new();
    public List<SearchTerm> SearchTerms = new();
    public List<BsbDetails> Bsbs = new();
    public List<ClassInfo> MembershipClasses = new();
    public List<TierInfo> RebateTiers = new();
    public string RebateIncomeType;
    public string RebateDisclaimer;
    public List<ClinicalCategory> ClinicalCategories = new();
    public List<GroupInfo> HospitalGroups = new();
    public List<CoverInfo> HospitalProducts = new();
    public List<CoverInfo> ExtrasProducts = new();
    public List<DigitalCardFaq> DigitalCardFaqs = new();
    public int MaxDaysAheadForCoverChange = 30;
    public int MaxMonthsPaidAhead = 12;
    public decimal DirectDebitDiscountPercent;
    public List<string> BankFrequencies = new();
    public List<string> CardFrequencies = new();
    public List<Member> Memberships = new();
}

public class ClassInfo
{
    public string Code, Description;
    public decimal Multiplier = 1;
    public int Adults = 1;
    public bool HasDependants;
}

public class TierInfo
{
    public int TierId;
    public string Name, SingleIncome, FamilyIncome;
    public decimal RebatePercent;
}

public class GroupInfo
{
    public string GroupId, GroupName, Description;
    public int MaxServices;
    public bool IsClosed;
    public List<string> Included = new(), Excluded = new(), Restricted = new();
}

/// <summary>A hospital or extras cover; premiums are yearly, for one adult, before any rebate.</summary>
public class CoverInfo
{
    public string Code, Name, SetCode, GroupId, Excess, Webpage;
    public decimal YearlyPremium;
    public int MaxServices;
    public bool StandaloneAllowed = true;
    public List<string> EligibleHospitalSets = new();
    public List<ExtrasOptions> Options = new();
    public List<LimitInfo> Limits = new();
}

/// <summary>A yearly benefit limit of an extras cover; claims whose service class is Code use it up.</summary>
public class LimitInfo
{
    public string Code, Name, Disclaimer;
    public double Total;
    public BenefitLimitLevel Level;
    public BenefitLimitType Type;
}

public class StoredFile
{
    public string Name, ContentType;
    public byte[] Data;
    public string Text;
}

public class SeedAttachment : InboxMessageAttachment
{
    public string ContentType { get; set; }
    public string Text { get; set; }
}

/// <summary>An inbox message as seeded: Files are its attachments with their text (PDFs are made from it).</summary>
public class SeedMessage : InboxMessage
{
    public List<SeedAttachment> Files { get; set; } = new();
}

public class StoredCallback
{
    public CallbackType Type;
    public int? PersonId;
    public DateTimeOffset DateTimeInitiated;
    public string Reference;
}

public class PaymentEntry
{
    public string ReferenceId, Kind; // Kind: "payment" or "card"
    public int MembershipId;
    public decimal Amount;
    public DateTime? PaidTo;
    public bool UseRedirect, Done;
    public List<string> Receipts = new();
    public PaymentResult Result;
}

/// <summary>One membership: what the seed gives, plus what the server keeps about it while running.</summary>
public class Member
{
    public int MembershipId;
    public string Password; // seed only; hashed at start, then cleared
    public bool MfaEnabled;
    public CoverStatus Status;
    public string StatusReasonCode;
    public bool IsRebateDeclarationViewed, IsRebateRegistered;
    public List<Person> People = new();
    public string HospitalCode, ExtrasCode, MembershipClassCode;
    public ContributionFrequency Frequency;
    public DateTime PaidTo;
    public int? IncomeTier;
    public List<Address> Addresses = new();
    public List<EmailAddress> Emails = new();
    public List<PhoneNumber> Phones = new();
    public Dictionary<int, CommsPrefs> CommsPrefs = new();
    public ContributionAccount ContributionAccount;
    public BenefitAccount BenefitAccount;
    public MedicareDetails Medicare;
    public List<Claim> Claims = new();
    public List<SeedMessage> Messages = new();
    public List<TaxStatement> TaxStatements = new();
    public List<NotificationMessage> Notifications = new();
    public List<StoredCallback> Callbacks = new();
    public string CardNumber;
    public PaymentRecord LastPayment;

    [JsonIgnore] public byte[] PasswordSalt, PasswordHash;
    [JsonIgnore] public int FailedSignIns;
    [JsonIgnore] public DateTimeOffset LockedUntil;
    [JsonIgnore] public Dictionary<string, StoredFile> Files = new();
    [JsonIgnore] public DeviceDetails Device;
    [JsonIgnore] public bool PersonVerified; // by a person verification code; the digital card needs it
    [JsonIgnore] public Person Holder => People.FirstOrDefault(p => p.IsPolicyHolder);
    [JsonIgnore] public bool Registered => PasswordHash != null;
    [JsonIgnore] public string Mobile => Phones.FirstOrDefault(p => p.Type == PhoneNumberType.Mobile1 || p.Type == PhoneNumberType.Mobile2)?.Number;
    [JsonIgnore] public string Email => Emails.FirstOrDefault(e => e.IsActive)?.Email;
}

public class Session { public int MembershipId; public DateTimeOffset Expires; public string RefreshToken; }
public class MfaPending { public int MembershipId; public DateTimeOffset Expires; public int Failures; public Dictionary<string, string> Challenges = new(); }
public class OneTimeCode { public int MembershipId; public string Code; public DateTimeOffset Expires; public int Failures; public List<DateTimeOffset> Sent = new(); }

public class Store
{
    public const int MaxFailures = 5;
    public static readonly TimeSpan AccessTokenLife = TimeSpan.FromHours(1);

    public Seed Fund;
    public Dictionary<int, Member> Members = new();
    public Dictionary<string, Session> AccessTokens = new();
    public Dictionary<string, int> RefreshTokens = new();
    public Dictionary<string, MfaPending> MfaTokens = new();
    public Dictionary<string, (int MembershipId, DateTimeOffset Expires)> RememberMfaTokens = new();
    public Dictionary<string, OneTimeCode> Codes = new();          // key: purpose + ":" + membership id
    public Dictionary<string, (string Key, DateTimeOffset Expires)> CodeTokens = new(); // token -> purpose key
    public Dictionary<string, PaymentEntry> Payments = new();
    public Dictionary<string, (int MembershipId, string Target, DateTimeOffset Expires)> WebTokens = new();
    public Dictionary<string, int> FailedUnknownUsers = new();
    public List<object> Feedback = new();
    public List<AuditLog> Events = new();
    int _nextClaim = 880001, _nextMessage = 5001;

    public static JsonSerializerOptions ApiJson(JsonSerializerOptions o)
    {
        // The same settings DataService gives Refit: camelCase and the app's date converters.
        o.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
        o.Converters.Add(new Fusion.MobileHealthFund.Core.Helpers.DateTimeJsonConverter());
        o.Converters.Add(new Fusion.MobileHealthFund.Core.Helpers.DateTimeNullableJsonConverter());
        return o;
    }

    public static Store Load(string path)
    {
        var options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            IncludeFields = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        };
        options.Converters.Add(new RelativeDateConverter());
        options.Converters.Add(new RelativeNullableDateConverter());
        options.Converters.Add(new RelativeOffsetConverter());
        options.Converters.Add(new JsonStringEnumConverter());
        var store = new Store { Fund = JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), options) };
        foreach (var m in store.Fund.Memberships)
        {
            if (!string.IsNullOrEmpty(m.Password))
            {
                store.SetPassword(m, m.Password);
            }
            m.Password = null;
            foreach (var message in m.Messages)
            {
                message.Attachments = message.Files.Select(a => new InboxMessageAttachment { AttachmentId = a.AttachmentId, Name = a.Name, Type = a.Type }).ToList();
                foreach (var a in message.Files)
                {
                    var data = a.ContentType == "application/pdf" ? Pdf.Make(message.Subject, a.Text.Split('\n')) : Encoding.UTF8.GetBytes(a.Text);
                    m.Files[message.MessageId + "/" + a.AttachmentId] = new StoredFile { Name = a.Name, ContentType = a.ContentType, Data = data };
                }
            }
            store.Members[m.MembershipId] = m;
        }
        return store;
    }

    // ---- passwords and tokens

    public void SetPassword(Member m, string password)
    {
        m.PasswordSalt = RandomNumberGenerator.GetBytes(16);
        m.PasswordHash = Rfc2898DeriveBytes.Pbkdf2(password, m.PasswordSalt, 10000, HashAlgorithmName.SHA256, 32);
    }

    public bool CheckPassword(Member m, string password) =>
        m.Registered && password != null &&
        CryptographicOperations.FixedTimeEquals(m.PasswordHash, Rfc2898DeriveBytes.Pbkdf2(password, m.PasswordSalt, 10000, HashAlgorithmName.SHA256, 32));

    public static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

    public static string NewCode() => RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6", CultureInfo.InvariantCulture);

    public AuthResponse IssueTokens(Member m, string rememberMfaToken)
    {
        var access = NewToken();
        var refresh = NewToken();
        AccessTokens[access] = new Session { MembershipId = m.MembershipId, Expires = DateTimeOffset.UtcNow + AccessTokenLife, RefreshToken = refresh };
        RefreshTokens[refresh] = m.MembershipId;
        return new AuthResponse
        {
            Username = m.MembershipId.ToString(CultureInfo.InvariantCulture),
            MembershipId = m.MembershipId,
            AccessToken = access,
            RefreshToken = refresh,
            TokenType = "Bearer",
            ExpiresIn = (int)AccessTokenLife.TotalSeconds,
            RememberMfaToken = rememberMfaToken,
        };
    }

    public string NewRememberMfaToken(Member m)
    {
        var token = NewToken();
        RememberMfaTokens[token] = (m.MembershipId, DateTimeOffset.UtcNow.AddDays(30));
        return token;
    }

    public bool RememberMfaValid(Member m, string token) =>
        !string.IsNullOrEmpty(token) && RememberMfaTokens.TryGetValue(token, out var r) && r.MembershipId == m.MembershipId && r.Expires > DateTimeOffset.UtcNow;

    public Member FromBearer(string header)
    {
        if (header == null || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        var token = header.Substring(7).Trim();
        if (AccessTokens.TryGetValue(token, out var s) && s.Expires > DateTimeOffset.UtcNow)
        {
            return Members[s.MembershipId];
        }
        return null;
    }

    public void SignOut(string header)
    {
        var token = header?.Length > 7 ? header.Substring(7).Trim() : "";
        // Only the access token ends: the refresh token the app keeps behind the fingerprint
        // signs the member in again.
        AccessTokens.Remove(token);
    }

    public void RevokeAll(Member m)
    {
        foreach (var t in AccessTokens.Where(t => t.Value.MembershipId == m.MembershipId).Select(t => t.Key).ToList())
        {
            AccessTokens.Remove(t);
        }
        foreach (var t in RefreshTokens.Where(t => t.Value == m.MembershipId).Select(t => t.Key).ToList())
        {
            RefreshTokens.Remove(t);
        }
    }

    public Member FindByUsername(string username) =>
        int.TryParse(username?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) && Members.TryGetValue(id, out var m) ? m : null;

    // ---- one-time codes, "sent" by printing them on the console

    /// <summary>Sends a new code for the purpose; false when too many were sent in the last 15 minutes.</summary>
    public bool SendCode(string purpose, Member m, CommunicationMethod method, string what)
    {
        var key = purpose + ":" + m.MembershipId;
        if (!Codes.TryGetValue(key, out var c))
        {
            Codes[key] = c = new OneTimeCode { MembershipId = m.MembershipId };
        }
        c.Sent.RemoveAll(t => t < DateTimeOffset.UtcNow.AddMinutes(-15));
        if (c.Sent.Count >= MaxFailures)
        {
            return false;
        }
        c.Sent.Add(DateTimeOffset.UtcNow);
        c.Code = NewCode();
        c.Expires = DateTimeOffset.UtcNow.AddMinutes(10);
        c.Failures = 0;
        Notify(method == CommunicationMethod.Email ? "email" : "sms", method == CommunicationMethod.Email ? m.Email : m.Mobile, $"Your {what} code is {c.Code}. It expires in 10 minutes.");
        return true;
    }

    public enum CodeCheck { Valid, Invalid, Expired, TooMany }

    public CodeCheck CheckCode(string purpose, Member m, string code)
    {
        if (!Codes.TryGetValue(purpose + ":" + m.MembershipId, out var c) || c.Code == null)
        {
            return CodeCheck.Invalid;
        }
        if (c.Failures >= MaxFailures)
        {
            return CodeCheck.TooMany;
        }
        if (c.Expires < DateTimeOffset.UtcNow)
        {
            return CodeCheck.Expired;
        }
        if (!string.Equals(c.Code, code?.Trim(), StringComparison.Ordinal))
        {
            c.Failures++;
            return c.Failures >= MaxFailures ? CodeCheck.TooMany : CodeCheck.Invalid;
        }
        c.Code = null;
        return CodeCheck.Valid;
    }

    public static void Notify(string channel, string to, string text)
    {
        Console.WriteLine($"[{channel} to {to ?? "(none on file)"}] {text}");
    }

    public static string Mask(string contact, CommunicationMethod method)
    {
        if (string.IsNullOrEmpty(contact))
        {
            return contact;
        }
        if (method == CommunicationMethod.Email)
        {
            var at = contact.IndexOf('@');
            return at <= 1 ? contact : contact[0] + new string('*', at - 1) + contact.Substring(at);
        }
        var digits = new string(contact.Where(char.IsDigit).ToArray());
        return digits.Length < 4 ? contact : new string('x', digits.Length - 3) + digits.Substring(digits.Length - 3);
    }

    public List<Communication> Communications(Member m)
    {
        var list = new List<Communication>();
        if (m.Mobile != null)
        {
            list.Add(new Communication { Method = CommunicationMethod.Sms, Contact = Mask(m.Mobile, CommunicationMethod.Sms), MaskContact = Mask(m.Mobile, CommunicationMethod.Sms), Enabled = true });
        }
        if (m.Email != null)
        {
            list.Add(new Communication { Method = CommunicationMethod.Email, Contact = Mask(m.Email, CommunicationMethod.Email), MaskContact = Mask(m.Email, CommunicationMethod.Email), Enabled = true });
        }
        return list;
    }

    /// <summary>Checks membership number, surname and date of birth against the policy holder.</summary>
    public Member Verify(MembershipVerification v)
    {
        var m = FindByUsername(v?.Username);
        var h = m?.Holder;
        if (h == null || v.DateOfBirth == null || !string.Equals(h.Surname?.Trim(), v.LastName?.Trim(), StringComparison.OrdinalIgnoreCase) || h.DateOfBirth.Date != v.DateOfBirth.Value.Date)
        {
            return null;
        }
        return m;
    }

    public string NewCodeToken(string key)
    {
        var token = NewToken();
        CodeTokens[token] = (key, DateTimeOffset.UtcNow.AddMinutes(15));
        return token;
    }

    public bool UseCodeToken(string token, string key)
    {
        if (token != null && CodeTokens.TryGetValue(token, out var t) && t.Key == key && t.Expires > DateTimeOffset.UtcNow)
        {
            CodeTokens.Remove(token);
            return true;
        }
        return false;
    }

    // ---- ids

    public string NextClaimId() => "C" + (_nextClaim++).ToString(CultureInfo.InvariantCulture);
    public string NextMessageId() => (_nextMessage++).ToString(CultureInfo.InvariantCulture);
    public int NextPersonId() => Members.Values.SelectMany(m => m.People).Select(p => p.PersonId).DefaultIfEmpty(0).Max() + 1;

    // ---- covers and premiums

    public CoverInfo Hospital(string code) => Fund.HospitalProducts.FirstOrDefault(p => string.Equals(p.Code, code, StringComparison.OrdinalIgnoreCase));
    public CoverInfo Extras(string code) => Fund.ExtrasProducts.FirstOrDefault(p => string.Equals(p.Code, code, StringComparison.OrdinalIgnoreCase));
    public ClassInfo Class(string code) => Fund.MembershipClasses.FirstOrDefault(c => string.Equals(c.Code, code, StringComparison.OrdinalIgnoreCase));

    public static string ProductCode(string hospital, string extras) => string.Join("-", new[] { hospital, extras }.Where(c => !string.IsNullOrEmpty(c)));
    public static string RateCode(string productCode, string classCode) => productCode + "." + classCode;

    public decimal RebatePercent(Member m, int? tier)
    {
        if (!m.IsRebateRegistered || tier == null)
        {
            return 0;
        }
        return Fund.RebateTiers.FirstOrDefault(t => t.TierId == tier)?.RebatePercent ?? 0;
    }

    /// <summary>Yearly premium after rebate and any direct debit discount.</summary>
    public decimal YearlyPremium(Member m, string hospital, string extras, string classCode, int? tier)
    {
        var gross = (Hospital(hospital)?.YearlyPremium ?? 0) + (Extras(extras)?.YearlyPremium ?? 0);
        gross *= Class(classCode)?.Multiplier ?? 1;
        var net = gross * (1 - RebatePercent(m, tier) / 100m);
        if (m.ContributionAccount?.AccountType == AccountType.BankAccount)
        {
            net *= 1 - Fund.DirectDebitDiscountPercent / 100m;
        }
        return net;
    }

    public decimal YearlyPremium(Member m) => YearlyPremium(m, m.HospitalCode, m.ExtrasCode, m.MembershipClassCode, m.IncomeTier);

    public static decimal PerFrequency(decimal yearly, ContributionFrequency f) => Math.Round(f switch
    {
        ContributionFrequency.Weekly => yearly / 365m * 7,
        ContributionFrequency.Fortnightly => yearly / 365m * 14,
        ContributionFrequency.FourWeekly => yearly / 365m * 28,
        ContributionFrequency.Monthly => yearly / 12,
        ContributionFrequency.Bimonthly => yearly / 6,
        ContributionFrequency.Quarterly => yearly / 4,
        ContributionFrequency.SixMonthly => yearly / 2,
        _ => yearly,
    }, 2, MidpointRounding.AwayFromZero);

    /// <summary>The amount that moves the paid-to date from the current one to the given date.</summary>
    public decimal AmountTo(Member m, DateTime paidTo)
    {
        var days = (paidTo.Date - m.PaidTo.Date).Days;
        return days <= 0 ? 0 : Math.Round(YearlyPremium(m) / 365m * days, 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>The paid-to date an amount buys: whole days only.</summary>
    public DateTime PaidToFor(Member m, decimal amount)
    {
        var daily = YearlyPremium(m) / 365m;
        return daily <= 0 ? m.PaidTo : m.PaidTo.Date.AddDays((int)Math.Floor(amount / daily));
    }

    public DateTime MaxPaidTo() => DateTime.UtcNow.Date.AddMonths(Fund.MaxMonthsPaidAhead);

    public decimal Arrears(Member m) => AmountTo(m, DateTime.UtcNow.Date);

    public static DateTime NextContribution(Member m)
    {
        var today = DateTime.UtcNow.Date;
        return m.PaidTo.Date >= today ? m.PaidTo.Date.AddDays(1) : today;
    }

    public ClassInfo ClassFor(int adults, int dependants) =>
        Fund.MembershipClasses.FirstOrDefault(c => c.Adults == Math.Min(adults, 2) && c.HasDependants == (dependants > 0))
        ?? Fund.MembershipClasses.First();
}

/// <summary>Seed dates may be written relative to today: "today", "today-30d", "today+2m", "today-22y".</summary>
public class RelativeDateConverter : JsonConverter<DateTime>
{
    public static DateTime Parse(string s)
    {
        s = s.Trim();
        if (!s.StartsWith("today", StringComparison.OrdinalIgnoreCase))
        {
            return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
        }
        var d = DateTime.UtcNow.Date;
        var rest = s.Substring(5);
        if (rest.Length == 0)
        {
            return d;
        }
        var unit = char.IsLetter(rest[^1]) ? rest[^1] : 'd';
        var n = int.Parse(char.IsLetter(rest[^1]) ? rest[..^1] : rest, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
        return unit switch { 'y' => d.AddYears(n), 'm' => d.AddMonths(n), 'h' => d.AddHours(n), _ => d.AddDays(n) };
    }

    public override DateTime Read(ref Utf8JsonReader reader, Type t, JsonSerializerOptions o) => Parse(reader.GetString());
    public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions o) => writer.WriteStringValue(value);
}

public class RelativeNullableDateConverter : JsonConverter<DateTime?>
{
    public override DateTime? Read(ref Utf8JsonReader reader, Type t, JsonSerializerOptions o) =>
        reader.TokenType == JsonTokenType.Null || string.IsNullOrWhiteSpace(reader.GetString()) ? null : RelativeDateConverter.Parse(reader.GetString());
    public override void Write(Utf8JsonWriter writer, DateTime? value, JsonSerializerOptions o) => writer.WriteStringValue(value?.ToString("o"));
}

public class RelativeOffsetConverter : JsonConverter<DateTimeOffset>
{
    public override DateTimeOffset Read(ref Utf8JsonReader reader, Type t, JsonSerializerOptions o) =>
        new DateTimeOffset(DateTime.SpecifyKind(RelativeDateConverter.Parse(reader.GetString()), DateTimeKind.Utc));
    public override void Write(Utf8JsonWriter writer, DateTimeOffset value, JsonSerializerOptions o) => writer.WriteStringValue(value);
}

/// <summary>Makes a one-page PDF with lines of text (statements and letters).</summary>
public static class Pdf
{
    public static byte[] Make(string title, IEnumerable<string> lines)
    {
        static string Esc(string s) => s.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
        var text = new StringBuilder("BT /F1 16 Tf 56 780 Td (" + Esc(title ?? "") + ") Tj /F1 11 Tf 0 -28 Td");
        foreach (var line in lines)
        {
            text.Append(" (" + Esc(line.TrimEnd('\r')) + ") Tj 0 -16 Td");
        }
        text.Append(" ET");
        var objects = new[]
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            $"<< /Length {Encoding.ASCII.GetByteCount(text.ToString())} >>\nstream\n{text}\nendstream",
        };
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Length; i++)
        {
            offsets.Add(Encoding.ASCII.GetByteCount(pdf.ToString()));
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = Encoding.ASCII.GetByteCount(pdf.ToString());
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (var o in offsets)
        {
            pdf.Append(o.ToString("D10", CultureInfo.InvariantCulture) + " 00000 n \n");
        }
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }
}
