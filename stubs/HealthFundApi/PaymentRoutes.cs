// Stand-in for the fund's member API: payments (amounts and paid-to dates worked out from the
// membership's premium), contribution and benefit accounts, contribution frequency, and the card
// payment page the app posts card details to (PaymentGateway, on this same server).
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.Payment;
using Fusion.MobileHealthFund.Core.Models.PaymentDetail;
using static Api;

namespace HealthFundApi;

public static class PaymentRoutes
{
    const string Merchant = "FUNDMERCHANT01";
    const string DeclinedCard = "4000000000000002";

    static string Money(decimal d) => d.ToString("0.00", CultureInfo.InvariantCulture);

    public static void Map(RouteGroupBuilder api, RouteGroupBuilder g, Store s)
    {
        g.MapPost("/Payment/Form", (HttpContext c, PaymentFormRequest r) =>
        {
            var m = Me(c);
            if (m.Status == CoverStatus.Terminated)
            {
                return BadRequest("Payments can't be made to an ended membership.");
            }
            var max = s.MaxPaidTo();
            decimal amount;
            DateTime paidTo;
            if (r.PaidTo is { } to)
            {
                if (PaidToProblem(m, to, max) is { } problem)
                {
                    return BadRequest(problem);
                }
                amount = s.AmountTo(m, to);
                paidTo = to.Date;
            }
            else if (r.Amount is > 0 and { } a)
            {
                if (AmountProblem(s, m, a, max) is { } problem)
                {
                    return BadRequest(problem);
                }
                amount = a;
                paidTo = s.PaidToFor(m, a);
            }
            else
            {
                return BadRequest("Please enter an amount or the date to pay to.");
            }
            var entry = new PaymentEntry { ReferenceId = "P" + Store.NewToken()[..10].ToUpperInvariant(), Kind = "payment", MembershipId = m.MembershipId, Amount = amount, PaidTo = paidTo, UseRedirect = r.UseRedirect };
            if (r.ReceiptMethods.HasFlag(PaymentReceiptMethods.Email) && !string.IsNullOrWhiteSpace(r.EmailAddress))
            {
                entry.Receipts.Add("email:" + r.EmailAddress);
            }
            if (r.ReceiptMethods.HasFlag(PaymentReceiptMethods.Sms) && !string.IsNullOrWhiteSpace(r.MobileNumber))
            {
                entry.Receipts.Add("sms:" + r.MobileNumber);
            }
            s.Payments[entry.ReferenceId] = entry;
            return Results.Json(Form(c, entry, true));
        });

        g.MapGet("/Payment/Result", (HttpContext c) =>
        {
            var id = Q(c, "referenceId");
            if (id == null || !s.Payments.TryGetValue(id, out var entry) || entry.MembershipId != Me(c).MembershipId)
            {
                return NotFound("No payment with that reference.");
            }
            return Results.Json(entry.Result ?? new PaymentResult { IsSuccess = false, ReferenceId = id, Message = "The payment was not completed." });
        });

        g.MapPost("/Payment/CalculatePaidToDate", (HttpContext c, CalculatePaidToDateRequest r) =>
        {
            var m = Me(c);
            return AmountProblem(s, m, r.Amount, s.MaxPaidTo()) is { } problem ? BadRequest(problem) : Results.Json(new CalculatePaidToDateResponse { PaidTo = s.PaidToFor(m, r.Amount) });
        });
        g.MapPost("/Payment/CalculatePaymentAmount", (HttpContext c, CalculatePaymentAmountRequest r) =>
        {
            var m = Me(c);
            return PaidToProblem(m, r.PaidTo, s.MaxPaidTo()) is { } problem ? BadRequest(problem) : Results.Json(new CalculatePaymentAmountResponse { Amount = s.AmountTo(m, r.PaidTo) });
        });
        g.MapGet("/Payment/CalculateMaximumPaymentAmount", (HttpContext c) =>
        {
            var max = s.MaxPaidTo();
            return Results.Json(new CalculateMaximumPaymentAmountResponse { Amount = s.AmountTo(Me(c), max), NumberOfMonths = s.Fund.MaxMonthsPaidAhead, Date = max });
        });

        g.MapGet("/Membership/ContributionAccount", (HttpContext c) => Results.Json(Me(c).ContributionAccount ?? new ContributionAccount { AccountType = AccountType.Invoice, CanUpdate = true, Description = "Paid on invoice" }));
        g.MapPost("/Membership/ContributionAccount", (HttpContext c, UpdateContributionAccount r) =>
        {
            var m = Me(c);
            if (BankProblem(s, r.BankAccount) is { } problem)
            {
                return BadRequest(problem);
            }
            m.ContributionAccount = new ContributionAccount { AccountType = AccountType.BankAccount, BankAccount = r.BankAccount, CanUpdate = true, Description = Describe(r.BankAccount) };
            if (r.UpdateBenefitAccount)
            {
                m.BenefitAccount = new BenefitAccount { BankAccount = r.BankAccount };
            }
            var note = FixFrequency(s, m);
            var amount = Store.PerFrequency(s.YearlyPremium(m), m.Frequency);
            Store.Notify("email", m.Email, $"Your contributions will be paid by direct debit from {Describe(r.BankAccount)}.");
            return Results.Json(new UpdateContributionAccountResponse
            {
                BenefitAccountUpdated = r.UpdateBenefitAccount,
                ReceiptSentTo = Receipt(m),
                Information = new Information { Title = "Direct debit", Message = $"${Money(amount)} will be debited {m.Frequency.ToString().ToLowerInvariant()} from {Describe(r.BankAccount)}.{note}" },
            });
        });
        g.MapGet("/Membership/ValidContributionFrequencies", (HttpContext c) => Results.Json(Frequencies(s, Me(c))));
        g.MapPost("/Membership/CalculateContributionAmount", (HttpContext c, ContributionAmountRequest r) =>
            Results.Json(new ContributionAmountResponse { Amount = Store.PerFrequency(s.YearlyPremium(Me(c)), r.Frequency ?? Me(c).Frequency) }));
        g.MapPost("/Membership/UpdateContributionFrequency", (HttpContext c, UpdateContributionFrequencyRequest r) =>
        {
            var m = Me(c);
            if (!Frequencies(s, m).Contains(r.Frequency.ToString()))
            {
                return BadRequest("That frequency isn't available for your payment method.");
            }
            m.Frequency = r.Frequency;
            Store.Notify("email", m.Email, $"Your contributions are now ${Money(Store.PerFrequency(s.YearlyPremium(m), m.Frequency))} {m.Frequency}.");
            return Results.Ok();
        });
        g.MapGet("/Membership/ContributionCreditCardForm", (HttpContext c) =>
        {
            var m = Me(c);
            if (m.ContributionAccount?.AccountType == AccountType.BankAccount && s.Fund.DirectDebitDiscountPercent > 0 && QBool(c, "hasAcceptedDiscountChange") != true)
            {
                return Results.Json(new PaymentForm { AcceptMessage = $"Paying by credit card ends your {s.Fund.DirectDebitDiscountPercent}% direct debit discount. Do you want to continue?", Fields = new List<PaymentFormField>() });
            }
            var entry = new PaymentEntry { ReferenceId = "K" + Store.NewToken()[..10].ToUpperInvariant(), Kind = "card", MembershipId = m.MembershipId };
            s.Payments[entry.ReferenceId] = entry;
            return Results.Json(Form(c, entry, false));
        });
        g.MapGet("/Membership/BenefitAccount", (HttpContext c) => Results.Json(Me(c).BenefitAccount ?? new BenefitAccount()));
        g.MapPost("/Membership/BenefitAccount", (HttpContext c, BenefitAccount b) =>
        {
            var m = Me(c);
            if (BankProblem(s, b.BankAccount) is { } problem)
            {
                return BadRequest(problem);
            }
            m.BenefitAccount = new BenefitAccount { BankAccount = b.BankAccount };
            Store.Notify("email", m.Email, $"Your claim benefits will be paid into {Describe(b.BankAccount)}.");
            return Results.Json(new UpdateBenefitAccountResponse { ReceiptSentTo = Receipt(m) });
        });

        // The card page: posted to by the app's payment client, without a bearer token; the
        // reference id issued with the form identifies the payment.
        api.MapPost("/PaymentGateway/Pay", async (HttpContext c) =>
        {
            var form = await c.Request.ReadFormAsync();
            var id = form["referenceId"].ToString();
            if (!s.Payments.TryGetValue(id, out var entry) || entry.Done || form["merchant"] != Merchant)
            {
                return Results.Content("<html><body><p>This payment page has expired.</p></body></html>", "text/html", statusCode: 400);
            }
            var m = s.Members[entry.MembershipId];
            var pan = new string(form["pan"].ToString().Where(char.IsDigit).ToArray());
            var problem = CardProblem(pan, form["expirymonth"], form["expiryyear"], entry.Kind == "payment" ? form["cvv"].ToString() : null, form["cardholdername"]);
            if (problem == null && pan == DeclinedCard)
            {
                problem = "Your card was declined by your bank.";
            }
            entry.Done = true;
            if (problem != null)
            {
                entry.Result = new PaymentResult { IsSuccess = false, ReferenceId = id, Message = problem };
            }
            else if (entry.Kind == "payment")
            {
                m.PaidTo = entry.PaidTo.Value;
                m.LastPayment = new PaymentRecord { Amount = (double)entry.Amount, Date = DateTime.UtcNow };
                var text = $"Payment of ${Money(entry.Amount)} received for membership {m.MembershipId} (ref {id}); paid to {m.PaidTo:d MMM yyyy}.";
                foreach (var to in entry.Receipts)
                {
                    Store.Notify(to.Split(':')[0], to.Substring(to.IndexOf(':') + 1), text);
                }
                MemberRoutes.AddLetter(s, m, m.Holder, "PAY", "Payment receipt", $"<p>{WebUtility.HtmlEncode(text)}</p><p>Card ending {pan[^4..]}.</p>");
                entry.Result = new PaymentResult
                {
                    IsSuccess = true,
                    ReferenceId = id,
                    Message = $"Thank you. Your payment of ${Money(entry.Amount)} was successful. You're now paid to {m.PaidTo:d MMM yyyy}.",
                    ReceiptSentTo = entry.Receipts.Select(r => r.Substring(r.IndexOf(':') + 1)).ToList(),
                };
            }
            else
            {
                var card = new CreditCard { CardHolderName = form["cardholdername"], MaskedCardNumber = "xxxx xxxx xxxx " + pan[^4..] };
                m.ContributionAccount = new ContributionAccount { AccountType = AccountType.CreditCard, CreditCard = card, CanUpdate = true, Description = "Credit card ending " + pan[^4..] };
                var note = FixFrequency(s, m);
                Store.Notify("email", m.Email, $"Your contributions will now be charged to the card ending {pan[^4..]}.{note}");
                entry.Result = new PaymentResult
                {
                    IsSuccess = true,
                    ReferenceId = id,
                    Message = "Your credit card details were updated." + note,
                    ReceiptSentTo = Receipt(m),
                    Information = note.Length > 0 ? new Information { Title = "Contribution frequency", Message = note.Trim() } : null,
                };
            }
            var done = $"{c.Request.Scheme}://{c.Request.Host}/api/v1/PaymentGateway/Done?referenceId={id}";
            if (entry.UseRedirect)
            {
                // The provider's redirect carries card details the app strips before following it.
                return Results.Redirect($"{done}&pan={pan[..Math.Min(6, pan.Length)]}xxxxxx&merchant={Merchant}&expirydate={form["expirymonth"]}{form["expiryyear"]}");
            }
            return Results.Content(DonePage(entry), "text/html");
        });
        api.MapGet("/PaymentGateway/Done", (HttpContext c) =>
            s.Payments.TryGetValue(Q(c, "referenceId") ?? "", out var entry) ? Results.Content(DonePage(entry), "text/html") : Results.NotFound());
    }

    static string DonePage(PaymentEntry e) =>
        $"<html><body><p>{WebUtility.HtmlEncode(e.Result?.Message ?? "Processing")}</p><p>Reference {e.ReferenceId}</p></body></html>";

    static PaymentForm Form(HttpContext c, PaymentEntry e, bool withCvv)
    {
        var fields = new List<PaymentFormField>
        {
            new() { Key = "referenceId", DefaultValue = e.ReferenceId, Type = PaymentFieldType.ReferenceId },
            new() { Key = "merchant", DefaultValue = Merchant },
            new() { Key = "cardholdername", Display = true, Type = PaymentFieldType.CardHolderName },
            new() { Key = "pan", Display = true, Type = PaymentFieldType.CreditCardNumber },
            new() { Key = "expirymonth", Display = true, Type = PaymentFieldType.CreditCardExpiryMonth },
            new() { Key = "expiryyear", Display = true, Type = PaymentFieldType.CreditCardExpiryYear },
        };
        if (withCvv)
        {
            fields.Add(new() { Key = "cvv", Display = true, Type = PaymentFieldType.Cvv });
            fields.Add(new() { Key = "amount", DefaultValue = Money(e.Amount), Display = true });
        }
        return new PaymentForm { ActionUrl = $"{c.Request.Scheme}://{c.Request.Host}/api/v1/PaymentGateway/Pay", Fields = fields };
    }

    static string PaidToProblem(Member m, DateTime to, DateTime max) =>
        to.Date <= m.PaidTo.Date ? $"Please choose a date after your current paid-to date ({m.PaidTo:d MMM yyyy})."
        : to.Date > max ? $"You can pay up to {max:d MMM yyyy}." : null;

    static string AmountProblem(Store s, Member m, decimal amount, DateTime max)
    {
        var most = s.AmountTo(m, max);
        return amount <= 0 ? "Please enter an amount."
            : amount > most ? $"The most you can pay is ${Money(most)}, which pays to {max:d MMM yyyy}." : null;
    }

    static string CardProblem(string pan, string month, string year, string cvv, string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return "Please enter the name on the card.";
        }
        if (pan.Length is < 13 or > 19 || !Luhn(pan))
        {
            return "The card number is not valid.";
        }
        if (!int.TryParse(month, NumberStyles.Integer, CultureInfo.InvariantCulture, out var mm) || mm is < 1 or > 12
            || !int.TryParse(year, NumberStyles.Integer, CultureInfo.InvariantCulture, out var yy))
        {
            return "The card expiry date is not valid.";
        }
        yy = yy < 100 ? 2000 + yy : yy;
        if (new DateTime(yy, mm, 1).AddMonths(1) <= DateTime.UtcNow.Date)
        {
            return "The card has expired.";
        }
        if (cvv != null && !Regex.IsMatch(cvv, "^[0-9]{3,4}$"))
        {
            return "The card security code (CVV) is not valid.";
        }
        return null;
    }

    static bool Luhn(string digits)
    {
        var sum = 0;
        for (var i = 0; i < digits.Length; i++)
        {
            var d = digits[digits.Length - 1 - i] - '0';
            if (i % 2 == 1)
            {
                d = d * 2 > 9 ? d * 2 - 9 : d * 2;
            }
            sum += d;
        }
        return sum % 10 == 0;
    }

    static string BankProblem(Store s, BankAccount b)
    {
        var bsb = new string((b?.Bsb ?? "").Where(char.IsDigit).ToArray());
        if (string.IsNullOrWhiteSpace(b?.AccountName))
        {
            return "Please enter the account name.";
        }
        if (!s.Fund.Bsbs.Any(x => new string(x.Bsb.Where(char.IsDigit).ToArray()) == bsb))
        {
            return "We couldn't find that BSB.";
        }
        if (b.AccountNumber == null || !Regex.IsMatch(b.AccountNumber, "^[0-9]{5,9}$"))
        {
            return "The account number must be 5 to 9 digits.";
        }
        return null;
    }

    static string Describe(BankAccount b) => $"account ending {b.AccountNumber[^Math.Min(3, b.AccountNumber.Length)..]} ({b.Bsb})";

    static List<string> Receipt(Member m) => m.Email == null ? new List<string>() : new List<string> { Store.Mask(m.Email, CommunicationMethod.Email) };

    static List<string> Frequencies(Store s, Member m) =>
        m.ContributionAccount?.AccountType == AccountType.CreditCard ? s.Fund.CardFrequencies : s.Fund.BankFrequencies;

    /// <summary>After a change of payment method, moves an unavailable frequency to monthly; returns a note saying so.</summary>
    static string FixFrequency(Store s, Member m)
    {
        if (Frequencies(s, m).Contains(m.Frequency.ToString()))
        {
            return "";
        }
        m.Frequency = ContributionFrequency.Monthly;
        return " Your contributions are now paid monthly.";
    }
}
