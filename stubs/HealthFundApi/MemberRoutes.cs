// Stand-in for the fund's member API: the signed-in routes of IAuthenticatedHealthFundApi (bearer token
// required) other than payments: membership and contact details, claims, documents, inbox,
// notifications, tax statements, government rebate, dependants, callbacks, change of cover, adding
// people, digital card, person verification and web view links.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.AddPeople;
using Fusion.MobileHealthFund.Core.Models.ChangeCover;
using Fusion.MobileHealthFund.Core.Models.PersonVerification;
using static Api;

namespace HealthFundApi;

public static class MemberRoutes
{
    static readonly string[] States = { "ACT", "NSW", "NT", "QLD", "SA", "TAS", "VIC", "WA" };

    public static void Map(RouteGroupBuilder g, Store s)
    {
        MapAccount(g, s);
        MapDetails(g, s);
        MapClaimsAndInbox(g, s);
        MapRebateAndStatements(g, s);
        MapPeopleAndCover(g, s);
    }

    static Person PersonOf(Member m, int personId) => m.People.FirstOrDefault(p => p.PersonId == personId);

    static void MapAccount(RouteGroupBuilder g, Store s)
    {
        g.MapGet("/Token/SignOut", (HttpContext c) =>
        {
            s.SignOut(c.Request.Headers.Authorization.ToString());
            return Results.Ok();
        });

        g.MapPost("/UpdatePassword", (HttpContext c, UpdatePasswordRequest r) =>
        {
            var m = Me(c);
            if (!s.CheckPassword(m, r.CurrentPassword))
            {
                return BadRequest("Your current password is incorrect.");
            }
            var problem = PasswordProblem(s, r.NewPassword);
            if (problem != null)
            {
                return BadRequest(problem);
            }
            s.SetPassword(m, r.NewPassword);
            s.RevokeAll(m);
            Store.Notify("email", m.Email, $"The password for membership {m.MembershipId} was changed.");
            return Results.Json(new UpdatePasswordResponse { PasswordChangeVerified = true });
        });

        // Person verification: a one-time code to the member's mobile (else email), checked here.
        g.MapPost("/PersonVerification/Code", (HttpContext c) =>
        {
            var m = Me(c);
            var method = m.Mobile != null ? CommunicationMethod.Sms : CommunicationMethod.Email;
            if (m.Mobile == null && m.Email == null)
            {
                return BadRequest("We don't have contact details to send you a code. Please call us.");
            }
            if (!s.SendCode("person", m, method, "verification"))
            {
                return Error(429, "too_many_requests", "You have requested too many codes. Please try again later.");
            }
            return Results.Json(new PersonVerificationCodeResponse { Method = method, Contact = Store.Mask(method == CommunicationMethod.Sms ? m.Mobile : m.Email, method) });
        });
        g.MapPost("/PersonVerification/Validate", (HttpContext c, PersonVerificationRequest r) =>
        {
            var m = Me(c);
            var check = s.CheckCode("person", m, r.Code);
            m.PersonVerified |= check == Store.CodeCheck.Valid;
            return check switch
            {
                Store.CodeCheck.Valid => Results.Json(new PersonVerificationResponse { Token = s.NewCodeToken("person-verified:" + m.MembershipId) }),
                Store.CodeCheck.TooMany => Error(429, "too_many_attempts", "Too many incorrect codes. Please request a new code later."),
                Store.CodeCheck.Expired => Error(401, "expired_code", "That code has expired. Please request a new one."),
                _ => Error(401, "invalid_code", "The code you entered doesn't match the code we sent."),
            };
        });

        g.MapGet("/WebView", (HttpContext c) =>
        {
            var m = Me(c);
            if (!TryEnum<WebViewTarget>(Q(c, "webViewTarget"), out var target))
            {
                return BadRequest("Unknown web view target.");
            }
            var token = Store.NewToken();
            s.WebTokens[token] = (m.MembershipId, target.ToString(), DateTimeOffset.UtcNow.AddMinutes(5));
            var path = target switch
            {
                WebViewTarget.BenefitLimits => "benefit-limits",
                WebViewTarget.ViewEnquiries => "enquiries",
                WebViewTarget.SubmitEnquiry => "enquiries/new",
                _ => "product-sheet/" + Store.ProductCode(m.HospitalCode, m.ExtrasCode),
            };
            return Results.Json(new WebViewResponse
            {
                Url = $"https://www.example.org/members/{path}?token={token}",
                HttpMethod = "GET",
                SuccessUrl = target == WebViewTarget.SubmitEnquiry ? "https://www.example.org/members/enquiries/sent" : null,
                LogoutUrl = "https://www.example.org/members/signed-out",
                ExternalLinkDomain = "www.example.org",
                UseDirectPdfDownload = target == WebViewTarget.ViewProductSheet,
            });
        });
    }

    static void MapDetails(RouteGroupBuilder g, Store s)
    {
        g.MapGet("/Membership", (HttpContext c) =>
        {
            var m = Me(c);
            return Results.Json(new Membership
            {
                MembershipId = m.MembershipId,
                Status = m.Status,
                StatusReasonCode = m.StatusReasonCode,
                People = m.People,
                IsRebateDeclarationViewed = m.IsRebateDeclarationViewed,
                IsRebateRegistered = m.IsRebateRegistered,
            });
        });
        g.MapGet("/Membership/Plan", (HttpContext c) => Results.Json(Covers.Plan(s, Me(c))));
        g.MapGet("/Membership/Product", (HttpContext c) => Results.Json(Covers.Product(s, Store.ProductCode(Me(c).HospitalCode, Me(c).ExtrasCode))));
        g.MapGet("/Membership/GetCurrentCoverDetails", (HttpContext c) => Results.Json(Covers.Details(s, Me(c))));
        g.MapGet("/Membership/ClinicalCategories", (HttpContext c) =>
        {
            var group = s.Fund.HospitalGroups.FirstOrDefault(x => x.GroupId == s.Hospital(Me(c).HospitalCode)?.GroupId);
            if (group == null)
            {
                return Results.Json(new List<ClinicalCategory>());
            }
            return Results.Json(Covers.Categories(s, group.Included, ClinicalCategoryCoverStatus.Included)
                .Concat(Covers.Categories(s, group.Restricted, ClinicalCategoryCoverStatus.Restricted))
                .Concat(Covers.Categories(s, group.Excluded, ClinicalCategoryCoverStatus.Excluded)).ToList());
        });

        g.MapGet("/Membership/Addresses", (HttpContext c) => Results.Json(Me(c).Addresses));
        g.MapPost("/Membership/Address", (HttpContext c, Address a) =>
        {
            var m = Me(c);
            if (string.IsNullOrWhiteSpace(a.Line1) || string.IsNullOrWhiteSpace(a.Suburb))
            {
                return BadRequest("Please enter the street address and suburb.");
            }
            if (!a.IsOverseas && (!States.Contains(a.StateCode) || a.Postcode == null || !Regex.IsMatch(a.Postcode, "^[0-9]{4}$")))
            {
                return BadRequest("Please enter a valid state and 4-digit postcode.");
            }
            a.IsActive = true;
            a.EffectiveDate ??= DateTime.UtcNow.Date;
            m.Addresses.RemoveAll(x => x.Type == a.Type);
            m.Addresses.Add(a);
            Store.Notify("email", m.Email, $"Your {a.Type.ToString().ToLowerInvariant()} address was updated to {a.ToSingleLineString()}.");
            return Results.Json(new UpdateAddressResponse { Address = a });
        });

        g.MapGet("/Membership/EmailAddresses", (HttpContext c) => Results.Json(Me(c).Emails));
        g.MapPost("/Membership/EmailAddress", (HttpContext c, EmailAddress e) =>
        {
            var m = Me(c);
            if (e.Email == null || !Regex.IsMatch(e.Email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            {
                return BadRequest("Please enter a valid email address.");
            }
            m.Emails.RemoveAll(x => string.Equals(x.Type, e.Type, StringComparison.OrdinalIgnoreCase));
            m.Emails.Insert(0, e);
            Store.Notify("email", e.Email, "This is now the email address on your membership.");
            return Results.Ok();
        });

        g.MapGet("/Membership/PhoneNumbers", (HttpContext c) => Results.Json(Me(c).Phones));
        g.MapPost("/Membership/PhoneNumber/Validate", (PhoneNumber p) => Results.Json(Phones.Validate(p)));
        g.MapPost("/Membership/PhoneNumber", (HttpContext c, PhoneNumber p) =>
        {
            var m = Me(c);
            var check = Phones.Validate(p);
            if (!check.IsValidForCountry || !check.IsValidForType)
            {
                return BadRequest("Please enter a valid phone number of that type.");
            }
            m.Phones.RemoveAll(x => x.Type == p.Type);
            m.Phones.Add(p);
            return Results.Ok();
        });

        g.MapPost("/Membership/DeviceDetails", (HttpContext c, DeviceDetails d) =>
        {
            Me(c).Device = d;
            return Results.Ok();
        });

        g.MapPost("/Membership/RequestCard", (HttpContext c, [Microsoft.AspNetCore.Mvc.FromBody] List<int> personIds) =>
        {
            var m = Me(c);
            var postal = m.Addresses.FirstOrDefault(a => a.Type == AddressType.Postal) ?? m.Addresses.FirstOrDefault();
            return Results.Json((personIds ?? new List<int>()).Select(id =>
            {
                var p = PersonOf(m, id);
                if (p != null)
                {
                    Store.Notify("post", postal?.ToSingleLineString(), $"New membership card {m.CardNumber} for {p.GivenName} {p.Surname}.");
                }
                return new RequestCardResponse { PersonId = id, IsSuccess = p != null };
            }).ToList());
        });

        g.MapGet("/Persons/{personId}/CommsPrefs", (HttpContext c, int personId) =>
        {
            var m = Me(c);
            if (PersonOf(m, personId) == null)
            {
                return NotFound("No such person on this membership.");
            }
            return Results.Json(m.CommsPrefs.GetValueOrDefault(personId) ?? new CommsPrefs { MshipEmail = true });
        });
        g.MapPost("/Persons/{personId}/CommsPrefs", (HttpContext c, int personId, CommsPrefs prefs) =>
        {
            var m = Me(c);
            if (PersonOf(m, personId) == null)
            {
                return NotFound("No such person on this membership.");
            }
            m.CommsPrefs[personId] = prefs;
            return Results.Ok();
        });

        g.MapGet("/Membership/DigitalCard", (HttpContext c) =>
        {
            var m = Me(c);
            if (!m.PersonVerified)
            {
                return Error(403, "verification_required", "Please verify who you are to see your digital card.");
            }
            var expires = DateTime.UtcNow.Date.AddYears(2);
            var active = m.Status is CoverStatus.Active or CoverStatus.Joined;
            return Results.Json(new DigitalCard
            {
                CardNumber = m.CardNumber,
                ExpiryMonth = expires.Month,
                ExpiryYear = expires.Year,
                IsActive = active,
                Status = active ? "Active" : m.Status == CoverStatus.Suspended ? "Redundant" : "NoCard",
                Title = Covers.FullName(s.Hospital(m.HospitalCode), s.Extras(m.ExtrasCode)),
                Description = $"Membership {m.MembershipId}",
                People = m.People.Where(p => !p.NotCovered).Select((p, i) => new DigitalCardPeople
                {
                    PersonId = p.PersonId,
                    PatientId = (i + 1).ToString(CultureInfo.InvariantCulture),
                    DisplyName = $"{p.GivenName} {p.Surname}",
                    IsSuspended = p.Status == CoverStatus.Suspended,
                }).ToList(),
            });
        });
        g.MapGet("/DigitalCard/Faq", (HttpContext c) =>
        {
            var type = Q(c, "faqType") ?? "";
            var android = type.Contains("android", StringComparison.OrdinalIgnoreCase) || type == "1";
            return Results.Json(s.Fund.DigitalCardFaqs.Where(f => f.Type == (android ? FaqType.DigitalCardAndroid : FaqType.DigitalCardiOS)).ToList());
        });
    }

    static void MapClaimsAndInbox(RouteGroupBuilder g, Store s)
    {
        g.MapGet("/Claims", (HttpContext c) =>
        {
            var m = Me(c);
            IEnumerable<Claim> list = m.Claims;
            var type = Q(c, "claimTypeCode");
            if (type != null && !type.Equals("All", StringComparison.OrdinalIgnoreCase))
            {
                list = list.Where(x => string.Equals(ClaimType(x), type, StringComparison.OrdinalIgnoreCase));
            }
            if (QInt(c, "personId") is { } personId)
            {
                list = list.Where(x => x.PersonId == personId);
            }
            if (QDate(c, "dateFrom") is { } from)
            {
                list = list.Where(x => x.ServiceDate.Date >= from.Date);
            }
            if (QDate(c, "dateTo") is { } to)
            {
                list = list.Where(x => x.ServiceDate.Date <= to.Date);
            }
            if (Q(c, "status") is { } status)
            {
                list = list.Where(x => string.Equals(x.Status.ToString(), status, StringComparison.OrdinalIgnoreCase));
            }
            return Results.Json(Page(c, list.OrderByDescending(x => x.ServiceDate).ThenByDescending(x => x.ReceivedDate)));
        });

        g.MapPost("/Claims", async (HttpContext c) =>
        {
            var m = Me(c);
            var form = await c.Request.ReadFormAsync();
            if (form.Files.Count == 0)
            {
                return BadRequest("Please attach at least one photo or PDF of your invoice.");
            }
            var itemCode = form["claimableItem"].ToString();
            var item = s.Fund.ClaimableItems.FirstOrDefault(i => string.Equals(i.Code, itemCode, StringComparison.OrdinalIgnoreCase) || string.Equals(i.Name, itemCode, StringComparison.OrdinalIgnoreCase));
            if (item == null && itemCode.Length > 0)
            {
                return BadRequest("Please choose what you are claiming for.");
            }
            var given = form["givenName"].ToString();
            var surname = form["surname"].ToString();
            var person = m.People.FirstOrDefault(p => string.Equals(p.GivenName, given, StringComparison.OrdinalIgnoreCase) && string.Equals(p.Surname, surname, StringComparison.OrdinalIgnoreCase)) ?? m.Holder;
            var id = s.NextClaimId();
            // Not listed in GET /Claims: the fund lists a claim once it is assessed; the app lists its sent ones itself.
            var now = DateTime.UtcNow;
            var names = await KeepFiles(m, form.Files, "claim/" + id);
            var email = string.IsNullOrWhiteSpace(form["emailAddress"]) ? null : form["emailAddress"].ToString();
            var third = bool.TryParse(form["isThirdPartyClaim"], out var t) && t;
            AddLetter(s, m, person, "CLM", $"We've received your claim {id}",
                $"<p>Claim {id}{(item == null ? "" : " for " + WebUtility.HtmlEncode(item.Name))} ({WebUtility.HtmlEncode(person.GivenName)} {WebUtility.HtmlEncode(person.Surname)}) was received {now:d MMM yyyy}.</p>" +
                $"<p>Your reference: {WebUtility.HtmlEncode(form["reference"].ToString())}{(third ? " (paid to a third party)" : "")}</p><p>Files: {WebUtility.HtmlEncode(string.Join(", ", names))}</p>");
            if (email != null)
            {
                Store.Notify("email", email, $"We've received your claim {id} with {names.Count} file(s).");
            }
            return Results.Json(new ClaimAddPhotoResponse { ReferenceNumber = id, ReceiptSentToMember = email != null });
        });

        g.MapGet("/Membership/ClaimableServices", (HttpContext c) =>
        {
            var x = s.Extras(Me(c).ExtrasCode);
            var codes = x == null ? new HashSet<string>() : x.Limits.Select(l => l.Code).Concat(x.Options.Select(o => o.Code)).ToHashSet(StringComparer.OrdinalIgnoreCase);
            return Results.Json(s.Fund.ClaimableItems.Where(i => codes.Contains(i.Code)).ToList());
        });

        g.MapGet("/BenefitLimits", (HttpContext c) => Results.Json(BenefitLimits(s, Me(c))));

        g.MapPost("/Documents", async (HttpContext c) =>
        {
            var m = Me(c);
            var form = await c.Request.ReadFormAsync();
            var typeName = form["documentType"].ToString();
            var type = s.Fund.DocumentTypes.FirstOrDefault(d => string.Equals(d.Name, typeName, StringComparison.OrdinalIgnoreCase));
            if (type == null)
            {
                return BadRequest("Please choose the type of document.");
            }
            if (form.Files.Count == 0)
            {
                return BadRequest("Please attach at least one file.");
            }
            var id = "D" + s.NextMessageId();
            var names = await KeepFiles(m, form.Files, "document/" + id);
            var email = string.IsNullOrWhiteSpace(form["emailAddress"]) ? null : form["emailAddress"].ToString();
            AddLetter(s, m, m.Holder, "DOC", $"We've received your document {id}",
                $"<p>Your {WebUtility.HtmlEncode(type.Name)} ({WebUtility.HtmlEncode(string.Join(", ", names))}) was received {DateTime.UtcNow:d MMM yyyy}.</p><p>Your reference: {WebUtility.HtmlEncode(form["reference"].ToString())}</p>");
            if (email != null)
            {
                Store.Notify("email", email, $"We've received your {type.Name} ({id}).");
            }
            return Results.Json(new DocumentSubmissionResponse { ReferenceNumber = id, ReceiptSentToMember = email != null });
        });

        g.MapGet("/Messages", (HttpContext c) =>
        {
            var m = Me(c);
            IEnumerable<SeedMessage> list = m.Messages;
            if (QDate(c, "dateFrom") is { } from)
            {
                list = list.Where(x => x.DateCreated >= from);
            }
            if (QDate(c, "dateTo") is { } to)
            {
                list = list.Where(x => x.DateCreated <= to);
            }
            if (Q(c, "typeCode") is { } type)
            {
                list = list.Where(x => string.Equals(x.TypeCode, type, StringComparison.OrdinalIgnoreCase));
            }
            if (Q(c, "messageId") is { } id)
            {
                list = list.Where(x => x.MessageId == id);
            }
            return Results.Json(Page(c, list.OrderByDescending(x => x.DateCreated).Cast<InboxMessage>()));
        });

        g.MapGet("/Messages/{messageId}/Attachments/{attachmentId}", (HttpContext c, string messageId, string attachmentId) =>
        {
            var m = Me(c);
            if (!m.Files.TryGetValue(messageId + "/" + attachmentId, out var file))
            {
                return NotFound("No such attachment.");
            }
            var message = m.Messages.FirstOrDefault(x => x.MessageId == messageId);
            if (message != null)
            {
                message.IsRead = true;
            }
            return Results.File(file.Data, file.ContentType, file.Name);
        });

        g.MapGet("/Notifications", (HttpContext c) =>
        {
            var m = Me(c);
            var history = QBool(c, "includeHistory") == true;
            return Results.Json(Page(c, m.Notifications.Where(n => history || n.Dismissed != true)));
        });
        g.MapPut("/Notifications", (HttpContext c, NotificationMessage n) =>
        {
            var stored = Me(c).Notifications.FirstOrDefault(x => x.NotificationId == n.NotificationId);
            if (stored == null)
            {
                return NotFound("No such notification.");
            }
            stored.Dismissed = n.Dismissed ?? stored.Dismissed;
            stored.Read = n.Read ?? stored.Read;
            stored.Reaction = n.Reaction ?? stored.Reaction;
            stored.PrimaryAction = n.PrimaryAction ?? stored.PrimaryAction;
            stored.SecondaryAction = n.SecondaryAction ?? stored.SecondaryAction;
            return Results.Ok();
        });
    }

    static string ClaimType(Claim c) => c.Hospital != null ? "Hos" : c.Medical != null ? "Med" : "Anc";

    static async Task<List<string>> KeepFiles(Member m, IFormFileCollection files, string prefix)
    {
        var names = new List<string>();
        for (var i = 0; i < files.Count; i++)
        {
            using var ms = new MemoryStream();
            await files[i].CopyToAsync(ms);
            m.Files[$"{prefix}/{i}"] = new StoredFile { Name = files[i].FileName, ContentType = files[i].ContentType, Data = ms.ToArray() };
            names.Add($"{files[i].FileName} ({ms.Length / 1024.0:0.#} KB)");
        }
        return names;
    }

    /// <summary>Puts a letter in the member's inbox with an HTML attachment.</summary>
    internal static void AddLetter(Store s, Member m, Person p, string typeCode, string subject, string html)
    {
        var id = s.NextMessageId();
        m.Messages.Add(new SeedMessage
        {
            MessageId = id,
            GivenName = p?.GivenName,
            MiddleName = p?.MiddleName,
            Surname = p?.Surname,
            Subject = subject,
            TypeCode = typeCode,
            DateCreated = DateTimeOffset.UtcNow,
            Attachments = new List<InboxMessageAttachment> { new() { AttachmentId = "1", Name = subject + ".html", Type = InboxMessageAttachmentType.Primary } },
        });
        m.Files[id + "/1"] = new StoredFile { Name = subject + ".html", ContentType = "text/html", Data = Encoding.UTF8.GetBytes($"<html><body><h1>{WebUtility.HtmlEncode(subject)}</h1>{html}</body></html>") };
    }

    /// <summary>Yearly limits of the member's extras cover, less the benefits paid this calendar year.</summary>
    static List<PersonWithBenefitLimits> BenefitLimits(Store s, Member m)
    {
        var x = s.Extras(m.ExtrasCode);
        var yearStart = new DateTime(DateTime.UtcNow.Year, 1, 1);
        var yearEnd = yearStart.AddYears(1).AddDays(-1);
        var counted = m.Claims.Where(cl => cl.Status != ClaimStatus.Cancelled && cl.ServiceDate >= yearStart && cl.ServiceDate <= yearEnd).ToList();
        return m.People.Where(p => !p.NotCovered).Select(p => new PersonWithBenefitLimits
        {
            PersonId = p.PersonId,
            BenefitLimitSpecialities = x == null ? new List<BenefitLimitSpeciality>() : x.Limits.Select(l =>
            {
                var used = counted.Where(cl => string.Equals(cl.Service?.ServiceClassCode, l.Code, StringComparison.OrdinalIgnoreCase) && (l.Level == BenefitLimitLevel.Membership || cl.PersonId == p.PersonId))
                    .Sum(cl => l.Type == BenefitLimitType.Service ? cl.NumberOfServices : (double)cl.BenefitAmount);
                return new BenefitLimitSpeciality
                {
                    Code = l.Code,
                    Name = l.Name,
                    Disclaimer = l.Disclaimer,
                    BenefitLimits = new List<BenefitLimit>
                    {
                        new()
                        {
                            Code = l.Code,
                            Name = l.Name,
                            Total = l.Total,
                            Available = Math.Max(0, l.Total - used),
                            Type = l.Type,
                            Level = l.Level,
                            DateFrom = yearStart,
                            DateTo = yearEnd,
                        },
                    },
                };
            }).ToList(),
        }).ToList();
    }

    static void MapRebateAndStatements(RouteGroupBuilder g, Store s)
    {
        g.MapGet("/TaxStatements", (HttpContext c) =>
        {
            var m = Me(c);
            if (QInt(c, "personId") is { } pid && PersonOf(m, pid) == null)
            {
                return NotFound("No such person on this membership.");
            }
            return Results.Json(m.TaxStatements.OrderByDescending(t => t.Year).ToList());
        });
        g.MapGet("/TaxStatements/{year}", (HttpContext c, int year) =>
        {
            var m = Me(c);
            var statement = m.TaxStatements.FirstOrDefault(t => t.Year == year);
            var person = QInt(c, "personId") is { } pid ? PersonOf(m, pid) : m.Holder;
            if (statement == null || person == null)
            {
                return NotFound("No tax statement for that year.");
            }
            var premium = s.YearlyPremium(m);
            var tier = s.Fund.RebateTiers.FirstOrDefault(t => t.TierId == m.IncomeTier);
            var lines = new[]
            {
                $"Membership {m.MembershipId}: {person.GivenName} {person.Surname}",
                $"Period: 1 July {year - 1} to 30 June {year}",
                $"Cover: {Covers.FullName(s.Hospital(m.HospitalCode), s.Extras(m.ExtrasCode))}",
                $"Premiums paid: ${premium.ToString("0.00", CultureInfo.InvariantCulture)}",
                $"Australian Government Rebate: {(m.IsRebateRegistered && tier != null ? tier.Name + ", " + tier.RebatePercent + "%" : "not claimed")}",
                $"People covered: {string.Join(", ", m.People.Where(p => !p.NotCovered).Select(p => p.GivenName + " " + p.Surname))}",
            };
            return Results.File(Pdf.Make(statement.Description ?? $"Tax statement {year}", lines), "application/pdf", $"{year}TaxStatement.pdf");
        });

        g.MapGet("/GovernmentRebate/IncomeDetails", (HttpContext c) =>
        {
            var m = Me(c);
            var cls = s.Class(m.MembershipClassCode);
            var single = cls == null || (cls.Adults == 1 && !cls.HasDependants);
            return Results.Json(new RebateIncomeDetails
            {
                CurrentTier = m.IncomeTier,
                IncomeType = single ? "Single" : "Family",
                Disclaimer = s.Fund.RebateDisclaimer,
                Tiers = s.Fund.RebateTiers.Select(t => new RebateIncomeTier
                {
                    TierId = t.TierId,
                    Name = t.Name,
                    Description = single ? t.SingleIncome : t.FamilyIncome,
                    RebatePercentage = t.RebatePercent,
                }).ToList(),
            });
        });
        g.MapPost("/GovernmentRebate/IncomeDetails", (HttpContext c, UpdateRebateIncomeTierRequest r) =>
        {
            var m = Me(c);
            if (s.Fund.RebateTiers.All(t => t.TierId != r.TierId))
            {
                return BadRequest("Please choose an income tier.");
            }
            m.IncomeTier = r.TierId;
            return Results.Json(new RebateDeclarationResponse { ContributionAmount = Store.PerFrequency(s.YearlyPremium(m), m.Frequency), ContributionFrequency = m.Frequency });
        });
        g.MapGet("/GovernmentRebate/MedicareDetails", (HttpContext c) => Results.Json(Me(c).Medicare ?? new MedicareDetails()));
        g.MapPost("/GovernmentRebate/MedicareDetails", (HttpContext c, MedicareDetails d) =>
        {
            var problem = MedicareProblem(d);
            if (problem != null)
            {
                return BadRequest(problem);
            }
            Me(c).Medicare = d;
            return Results.Ok();
        });
        g.MapGet("/GovernmentRebate/DeclarationDetails", (HttpContext c) =>
        {
            var m = Me(c);
            RebateDeclarationPerson P(Person p) => p == null ? null : new RebateDeclarationPerson { GivenName = p.GivenName, Surname = p.Surname, Gender = p.Gender.ToString(), DateOfBirth = p.DateOfBirth, IsDependant = p.IsDependant };
            m.IsRebateDeclarationViewed = true;
            return Results.Json(new RebateDeclarationDetails
            {
                PolicyHolder = P(m.Holder),
                Partner = P(m.People.FirstOrDefault(p => p.IsPartner)),
                Dependants = m.People.Where(p => p.IsDependant).Select(P).ToList(),
                HomeAddress = m.Addresses.FirstOrDefault(a => a.Type == AddressType.Home),
                PostalAddress = m.Addresses.FirstOrDefault(a => a.Type == AddressType.Postal),
                PhoneNumber = m.Phones.FirstOrDefault(p => p.Number == m.Mobile) ?? m.Phones.FirstOrDefault(),
                FundName = s.Fund.FundName,
                PolicyJoinDate = m.Holder?.JoinDate,
                DatePremiumReductionToCommence = DateTime.UtcNow.Date,
            });
        });
        g.MapPost("/GovernmentRebate/Declaration", (HttpContext c, RebateDeclarationSubmission r) =>
        {
            var m = Me(c);
            if (s.Fund.RebateTiers.All(t => t.TierId != r.IncomeTier))
            {
                return BadRequest("Please choose an income tier.");
            }
            if (r.MedicareDetails != null && MedicareProblem(r.MedicareDetails) is { } problem)
            {
                return BadRequest(problem);
            }
            if (r.PolicyHolder == null || string.IsNullOrWhiteSpace(r.PolicyHolder.GivenName) || string.IsNullOrWhiteSpace(r.PolicyHolder.Surname))
            {
                return BadRequest("Please enter the policy holder's name.");
            }
            m.IncomeTier = r.IncomeTier;
            m.Medicare = r.MedicareDetails ?? m.Medicare;
            m.IsRebateRegistered = true;
            m.IsRebateDeclarationViewed = true;
            foreach (var a in new[] { r.HomeAddress, r.PostalAddress }.Where(a => a != null && !string.IsNullOrWhiteSpace(a.Line1)))
            {
                m.Addresses.RemoveAll(x => x.Type == a.Type);
                m.Addresses.Add(a);
            }
            Store.Notify("email", m.Email, $"Your rebate declaration was received; the rebate applies from {r.DatePremiumReductionToCommence:d MMM yyyy}.");
            return Results.Json(new RebateDeclarationResponse { ContributionAmount = Store.PerFrequency(s.YearlyPremium(m), m.Frequency), ContributionFrequency = m.Frequency });
        });
    }

    /// <summary>Medicare card: 10 digits with its check digit, a reference 1-9 and an expiry (MM/yyyy) not in the past.</summary>
    static string MedicareProblem(MedicareDetails d)
    {
        var digits = new string((d?.CardNumber ?? "").Where(char.IsDigit).ToArray());
        int[] weights = { 1, 3, 7, 9, 1, 3, 7, 9 };
        if (digits.Length != 10 || digits[0] < '2' || digits[0] > '6' || Enumerable.Range(0, 8).Sum(i => (digits[i] - '0') * weights[i]) % 10 != digits[8] - '0')
        {
            return "Please enter a valid Medicare card number.";
        }
        if (d.ReferenceNumber is not (>= 1 and <= 9))
        {
            return "Please enter the number next to your name on the Medicare card.";
        }
        if (!DateTime.TryParseExact(d.ExpiryDate, "MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var expiry) || expiry.AddMonths(1) <= DateTime.UtcNow.Date)
        {
            return "Please enter a valid Medicare expiry date (MM/YYYY) that has not passed.";
        }
        return null;
    }

    static void MapPeopleAndCover(RouteGroupBuilder g, Store s)
    {
        IResult PersonRequest(HttpContext c, int personId, CallbackType type, string what)
        {
            var m = Me(c);
            var p = PersonOf(m, personId);
            if (p == null)
            {
                return NotFound("No such person on this membership.");
            }
            m.Callbacks.Add(new StoredCallback { Type = type, PersonId = personId, DateTimeInitiated = DateTimeOffset.UtcNow });
            Store.Notify("fund staff", "member services", $"Membership {m.MembershipId}: {what} for {p.GivenName} {p.Surname}; please call back.");
            return Results.Ok();
        }

        g.MapPost("/Persons/{personId}/ExtendedCover", (HttpContext c, int personId, ExtendedCoverRequest r) =>
            r.StartDate.Date < DateTime.UtcNow.Date.AddDays(-30) ? BadRequest("The start date is too far in the past.") : PersonRequest(c, personId, CallbackType.ExtendedCover, $"extended cover from {r.StartDate:d MMM yyyy}"));
        g.MapPost("/Persons/{personId}/TransferCover", (HttpContext c, int personId, TransferCoverRequest r) =>
            string.IsNullOrWhiteSpace(r.GivenName) || string.IsNullOrWhiteSpace(r.Surname) ? BadRequest("Please enter the name for the new membership.")
            : PersonRequest(c, personId, CallbackType.TransferCover, $"transfer to own membership ({r.CoverType}, {r.EmailAddress}, {r.PhoneNumber})"));
        g.MapPost("/Persons/{personId}/EndCover", (HttpContext c, int personId, EndCoverRequest r) => PersonRequest(c, personId, CallbackType.EndCover, "end of cover"));
        g.MapPost("/Persons/{personId}/StudentDetails", (HttpContext c, int personId, StudentDeclaration d) =>
        {
            var m = Me(c);
            var p = PersonOf(m, personId);
            if (p == null || !p.IsDependant)
            {
                return NotFound("No such dependant on this membership.");
            }
            if (string.IsNullOrWhiteSpace(d.Institution) || d.Year < DateTime.UtcNow.Year - 1)
            {
                return BadRequest("Please enter the place of study and the year.");
            }
            var age = DateTime.UtcNow.Year - p.DateOfBirth.Year;
            if (age >= (s.Fund.Settings.DependantManagementSettings?.StudentEndAge ?? 25))
            {
                return BadRequest("Student cover ends at the maximum student age.");
            }
            p.IsStudent = true;
            p.StudentDeclarationYear = d.Year;
            p.DateStudentDeclarationExpires = new DateTime((d.ConcludesYear ?? d.Year), 12, 31);
            p.RequiresStudentDeclarationRenewal = false;
            p.NotCovered = false;
            Store.Notify("email", m.Email, $"Student declaration for {p.GivenName} ({d.Institution}, {d.Year}) received.");
            return Results.Ok();
        });

        g.MapGet("/Persons/{personId}/Callbacks", (HttpContext c, int personId) =>
        {
            var m = Me(c);
            if (PersonOf(m, personId) == null)
            {
                return NotFound("No such person on this membership.");
            }
            var typed = TryEnum<CallbackType>(Q(c, "callbackType"), out var type);
            return Results.Json(m.Callbacks.Where(x => x.PersonId == personId && (!typed || x.Type == type)).OrderByDescending(x => x.DateTimeInitiated)
                .Select(x => new Callback { DateTimeInitiated = x.DateTimeInitiated }).ToList());
        });
        g.MapGet("/Membership/Callbacks", (HttpContext c) =>
        {
            var typed = TryEnum<CallbackType>(Q(c, "callbackType"), out var type);
            return Results.Json(Me(c).Callbacks.Where(x => x.PersonId == null && (!typed || x.Type == type)).OrderByDescending(x => x.DateTimeInitiated)
                .Select(x => new Callback { DateTimeInitiated = x.DateTimeInitiated }).ToList());
        });
        g.MapPost("/Membership/Callbacks", (HttpContext c, CallbackRequest r) =>
        {
            var m = Me(c);
            m.Callbacks.Add(new StoredCallback { Type = r.CallbackType, DateTimeInitiated = DateTimeOffset.UtcNow, Reference = r.Reference });
            Store.Notify("fund staff", "member services", $"Membership {m.MembershipId} asked for a call back about {r.CallbackType} ({r.Reference}).");
            return Results.Ok();
        });

        // Change of cover
        g.MapPost("/Membership/GetEligibleHospitalProductGroups", (HttpContext c, EligibleHospitalProductRequest r) => Results.Json(Covers.HospitalGroups(s, Me(c), r)));
        // The app sends the chosen hospital product's code as hospitalSetCode; its set code decides.
        g.MapGet("/Membership/GetEligibleExtrasProducts", (HttpContext c) => Results.Json(Covers.ExtrasFor(s, Me(c), s.Hospital(Q(c, "hospitalSetCode"))?.SetCode ?? Q(c, "hospitalSetCode"))));
        g.MapPost("/Membership/GetMemberProductQuote", (HttpContext c, MemberProductQuoteRequest r) =>
        {
            if (!CoverChoiceValid(s, r.HospitalCode, r.ExtrasCode))
            {
                return BadRequest("Please choose a hospital and/or extras cover.");
            }
            return Results.Json(Covers.Quote(s, Me(c), r));
        });
        g.MapPost("/Membership/ValidateChangeCoverDate", (HttpContext c, ValidateChangeCoverDateRequest r) =>
            Results.Json(new ValidateChangeCoverDateResponse { CanChangeCover = ChangeDateProblem(s, Me(c), r.ChangeCoverDate) == null }));
        g.MapPost("/Membership/UpdateMembershipPlanCover", (HttpContext c, MembershipPlanCover r) =>
        {
            var m = Me(c);
            if (!r.TermsAccepted)
            {
                return BadRequest("Please accept the terms to change your cover.");
            }
            if (!CoverChoiceValid(s, r.HospitalCode, r.ExtrasCode))
            {
                return BadRequest("Please choose a hospital and/or extras cover.");
            }
            if (ChangeDateProblem(s, m, r.EffectiveDate) is { } problem)
            {
                return BadRequest(problem);
            }
            var before = Covers.FullName(s.Hospital(m.HospitalCode), s.Extras(m.ExtrasCode));
            m.HospitalCode = s.Hospital(r.HospitalCode)?.Code;
            m.ExtrasCode = s.Extras(r.ExtrasCode)?.Code;
            if (r.IncomeTier is >= 0 and < 4)
            {
                m.IncomeTier = r.IncomeTier;
            }
            var after = Covers.FullName(s.Hospital(m.HospitalCode), s.Extras(m.ExtrasCode));
            AddLetter(s, m, m.Holder, "COV", "Your cover has changed", $"<p>From {r.EffectiveDate:d MMM yyyy} your cover changes from {WebUtility.HtmlEncode(before)} to {WebUtility.HtmlEncode(after)}.</p>");
            Store.Notify("email", m.Email, $"Your cover is now {after} from {r.EffectiveDate:d MMM yyyy}.");
            var arrears = s.Arrears(m);
            return Results.Json(new UpdateMembershipPlanCoverResponse
            {
                IsSucessful = true,
                ArrearsAmount = arrears > 0 ? (double)arrears : null,
                PaidToDate = m.PaidTo,
                NextContribution = Store.NextContribution(m),
            });
        });

        // Adding people
        g.MapGet("/Membership/GetAddPersonRules", (HttpContext c) =>
        {
            var m = Me(c);
            return Results.Json(new AddPersonRules
            {
                MinimumNewbornBirthdate = DateTime.UtcNow.Date.AddMonths(-12),
                DefaultMaleTitleCode = s.Fund.Titles.FirstOrDefault(t => t.IsMale && !t.IsFemale)?.Code,
                DefaultFemaleTitleCode = s.Fund.Titles.FirstOrDefault(t => t.IsFemale && !t.IsMale)?.Code,
                HospitalSetCode = s.Hospital(m.HospitalCode)?.SetCode,
                AncillarySetCode = s.Extras(m.ExtrasCode)?.SetCode,
            });
        });
        g.MapPost("/Membership/ReviewAddPeople", (HttpContext c, AddMembershipPeopleRequest r) =>
        {
            var m = Me(c);
            var (cls, effective, problem) = ReviewPeople(s, m, r);
            if (problem != null)
            {
                return BadRequest(problem);
            }
            var yearly = s.YearlyPremium(m, m.HospitalCode, m.ExtrasCode, cls.Code, m.IncomeTier);
            return Results.Json(new AddMembershipPeopleReviewResponse
            {
                CoverChanges = new List<AddMembershipPeopleCoverDetail>
                {
                    new()
                    {
                        EffectiveDate = effective,
                        HealthRateCode = m.HospitalCode == null ? null : Store.RateCode(m.HospitalCode, cls.Code),
                        OtherRateCode = m.ExtrasCode == null ? null : Store.RateCode(m.ExtrasCode, cls.Code),
                        NewContributionAmount = (double)Store.PerFrequency(yearly, m.Frequency),
                        NewContributionFrequency = m.Frequency,
                        MembershipClassCode = cls.Code,
                        MembershipClassName = cls.Description,
                        People = r.People,
                    },
                },
            });
        });
        g.MapPost("/Membership/AddPeople", (HttpContext c, AddMembershipPeopleRequest r) =>
        {
            var m = Me(c);
            var (cls, effective, problem) = ReviewPeople(s, m, r);
            if (problem != null)
            {
                return Results.Json(new AddMembershipPeopleResponse { IsSuccess = false, ErrorMessage = problem });
            }
            if (!r.TermsAccepted)
            {
                return Results.Json(new AddMembershipPeopleResponse { IsSuccess = false, ErrorMessage = "Please accept the terms to add people." });
            }
            var childEnd = s.Fund.Settings.DependantManagementSettings?.ChildEndAge ?? 21;
            var studentEnd = s.Fund.Settings.DependantManagementSettings?.StudentEndAge ?? 25;
            foreach (var np in r.People.Where(p => p.IsNew || p.PersonId == null))
            {
                var child = s.Fund.Relationships.First(x => x.Code == np.RelationshipCode).RelationshipType == RelationshipType.Child;
                var birth = np.BirthDate.Value.Date;
                var person = new Person
                {
                    PersonId = s.NextPersonId(),
                    GivenName = np.GivenName,
                    MiddleName = np.MiddleName,
                    Surname = np.Surname,
                    Gender = np.Gender,
                    DateOfBirth = birth,
                    JoinDate = effective,
                    IsDependant = child,
                    IsStudent = child && np.IsStudent,
                    StudentDeclarationYear = child && np.IsStudent ? np.StudentDeclarationYear : null,
                    DateChildCoverExpires = child ? birth.AddYears(childEnd) : null,
                    DateStudentCoverExpires = child ? birth.AddYears(studentEnd) : null,
                    IsRebateApplicant = np.IsRebateApplicant,
                    Status = CoverStatus.Active,
                };
                m.People.Add(person);
                if (!child && !string.IsNullOrWhiteSpace(np.EmailAddress))
                {
                    Store.Notify("email", np.EmailAddress, $"Welcome to membership {m.MembershipId}, {np.GivenName}.");
                }
                if (np.TransferringHealthFund)
                {
                    Store.Notify("fund staff", "transfers", $"Request a clearance certificate for {np.GivenName} {np.Surname} from {np.PreviousHealthFundCode} member {np.PreviousHealthFundMemberNumber}.");
                }
                if (np.CardRequested)
                {
                    Store.Notify("post", m.Addresses.FirstOrDefault(a => a.Type == AddressType.Postal)?.ToSingleLineString(), $"New membership card for {np.GivenName} {np.Surname}.");
                }
            }
            m.MembershipClassCode = cls.Code;
            AddLetter(s, m, m.Holder, "MEM", "People added to your membership",
                $"<p>From {effective:d MMM yyyy}: {WebUtility.HtmlEncode(string.Join(", ", r.People.Where(p => p.IsNew || p.PersonId == null).Select(p => p.GivenName + " " + p.Surname)))}. Your membership is now {WebUtility.HtmlEncode(cls.Description)}.</p>");
            var arrears = s.Arrears(m);
            return Results.Json(new AddMembershipPeopleResponse { IsSuccess = true, ArrearsAmount = arrears > 0 ? (double)arrears : null });
        });
    }

    static bool CoverChoiceValid(Store s, string hospital, string extras) =>
        (!string.IsNullOrEmpty(hospital) || !string.IsNullOrEmpty(extras))
        && (string.IsNullOrEmpty(hospital) || s.Hospital(hospital) != null)
        && (string.IsNullOrEmpty(extras) || s.Extras(extras) != null);

    static string ChangeDateProblem(Store s, Member m, DateTime date)
    {
        var today = DateTime.UtcNow.Date;
        if (m.Status is CoverStatus.Suspended or CoverStatus.Terminated)
        {
            return "Cover can't be changed while the membership is suspended or ended.";
        }
        if (date.Date < today)
        {
            return "The change of cover date can't be in the past.";
        }
        if (date.Date > today.AddDays(s.Fund.MaxDaysAheadForCoverChange))
        {
            return $"The change of cover date must be within {s.Fund.MaxDaysAheadForCoverChange} days.";
        }
        return null;
    }

    /// <summary>Checks the people to add and works out the membership class they lead to.</summary>
    static (ClassInfo, DateTime, string) ReviewPeople(Store s, Member m, AddMembershipPeopleRequest r)
    {
        var adding = r?.People?.Where(p => p.IsNew || p.PersonId == null).ToList() ?? new List<AddMembershipPeoplePerson>();
        if (adding.Count == 0)
        {
            return (null, default, "Please add at least one person.");
        }
        var adults = m.People.Count(p => !p.IsDependant && !p.NotCovered);
        var dependants = m.People.Count(p => p.IsDependant && !p.NotCovered);
        var today = DateTime.UtcNow.Date;
        var effective = today;
        foreach (var p in adding)
        {
            var rel = s.Fund.Relationships.FirstOrDefault(x => x.Code == p.RelationshipCode);
            if (string.IsNullOrWhiteSpace(p.GivenName) || string.IsNullOrWhiteSpace(p.Surname))
            {
                return (null, default, "Please enter each person's given name and surname.");
            }
            if (rel == null)
            {
                return (null, default, $"Please choose {p.GivenName}'s relationship to the policy holder.");
            }
            if (p.BirthDate == null || p.BirthDate.Value.Date > today)
            {
                return (null, default, $"Please enter a valid date of birth for {p.GivenName}.");
            }
            if (rel.RelationshipType == RelationshipType.Partner)
            {
                if (adults >= 2)
                {
                    return (null, default, "This membership already has a partner.");
                }
                if (p.BirthDate.Value.AddYears(16) > today)
                {
                    return (null, default, "A partner must be at least 16 years old.");
                }
                adults++;
            }
            else if (rel.RelationshipType == RelationshipType.Child)
            {
                var limit = p.IsStudent ? s.Fund.Settings.DependantManagementSettings?.StudentEndAge ?? 25 : s.Fund.Settings.DependantManagementSettings?.ChildEndAge ?? 21;
                if (p.BirthDate.Value.AddYears(limit) <= today)
                {
                    return (null, default, $"{p.GivenName} is too old to be covered as a dependant.");
                }
                dependants++;
            }
            else
            {
                return (null, default, $"{p.GivenName} can't be added with that relationship.");
            }
            if (p.EffectiveDate is { } e)
            {
                if (e.Date < today.AddDays(-60))
                {
                    return (null, default, "People can't be added more than 60 days back.");
                }
                effective = e.Date < effective ? e.Date : effective;
            }
        }
        return (s.ClassFor(adults, dependants), effective, null);
    }
}

/// <summary>Australian phone numbers: mobiles 04xx xxx xxx, landlines 0[2378] xxxx xxxx (or +61 forms).</summary>
public static class Phones
{
    public static PhoneNumberValidateResult Validate(PhoneNumber p)
    {
        var digits = new string((p?.Number ?? "").Where(char.IsDigit).ToArray());
        if (p?.Number?.TrimStart().StartsWith("+") == true && digits.StartsWith("61"))
        {
            digits = "0" + digits.Substring(2);
        }
        var mobile = Regex.IsMatch(digits, "^04[0-9]{8}$");
        var landline = Regex.IsMatch(digits, "^0[2378][0-9]{8}$");
        var overseas = p?.Type == PhoneNumberType.Overseas;
        var validCountry = overseas ? digits.Length is >= 6 and <= 15 : mobile || landline;
        var validType = p?.Type switch
        {
            PhoneNumberType.Mobile1 or PhoneNumberType.Mobile2 => mobile,
            PhoneNumberType.Overseas => validCountry,
            _ => landline || mobile,
        };
        return new PhoneNumberValidateResult { IsValidForCountry = validCountry, IsValidForType = validType };
    }
}
