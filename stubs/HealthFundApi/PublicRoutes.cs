// Stand-in for the fund's member API: the signed-out routes (IHealthFundApi): token endpoint, MFA,
// registration, reset password and the fund's own data.
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.AddPeople;

namespace HealthFundApi;

public static class PublicRoutes
{
    public static void Map(RouteGroupBuilder api, Store s)
    {
        MapToken(api, s);
        MapRegisterAndReset(api, s);
        MapFundData(api, s);
    }

    static void MapToken(RouteGroupBuilder api, Store s)
    {
        api.MapPost("/Token", (AuthRequest r) =>
        {
            var now = DateTimeOffset.UtcNow;
            var m = s.FindByUsername(r.Username);
            switch (r.GrantType)
            {
                case "password":
                    if (m != null && m.LockedUntil > now)
                    {
                        return Api.Error(429, "too_many_attempts", "Too many sign-in attempts. Please try again in 15 minutes or reset your password.");
                    }
                    if (m == null || !s.CheckPassword(m, r.Password))
                    {
                        if (m != null && ++m.FailedSignIns >= Store.MaxFailures)
                        {
                            m.FailedSignIns = 0;
                            m.LockedUntil = now.AddMinutes(15);
                            return Api.Error(429, "too_many_attempts", "Too many sign-in attempts. Please try again in 15 minutes or reset your password.");
                        }
                        return Api.Error(401, "invalid_grant", "The membership number or password is incorrect.");
                    }
                    m.FailedSignIns = 0;
                    var remembered = s.RememberMfaValid(m, r.RememberMfaToken);
                    if (m.MfaEnabled && !remembered)
                    {
                        var mfaToken = Store.NewToken();
                        s.MfaTokens[mfaToken] = new MfaPending { MembershipId = m.MembershipId, Expires = now.AddMinutes(10) };
                        return Api.Error(403, "mfa_required", "Multi-factor authentication is required.", mfaToken);
                    }
                    return Results.Json(s.IssueTokens(m, remembered ? r.RememberMfaToken : null));

                case "refresh_token":
                    if (string.IsNullOrEmpty(r.RefreshToken) || !s.RefreshTokens.Remove(r.RefreshToken, out var id) || (m != null && m.MembershipId != id))
                    {
                        return Api.Error(401, "invalid_grant", "Your session has expired. Please sign in again.");
                    }
                    var owner = s.Members[id];
                    foreach (var t in s.AccessTokens.Where(t => t.Value.RefreshToken == r.RefreshToken).Select(t => t.Key).ToList())
                    {
                        s.AccessTokens.Remove(t);
                    }
                    return Results.Json(s.IssueTokens(owner, s.RememberMfaValid(owner, r.RememberMfaToken) ? r.RememberMfaToken : null));

                case "mfa_oob":
                    if (string.IsNullOrEmpty(r.MfaToken) || !s.MfaTokens.TryGetValue(r.MfaToken, out var pending) || pending.Expires < now || (m != null && m.MembershipId != pending.MembershipId))
                    {
                        return Api.Error(403, "expired_token", "Your sign-in has expired. Please sign in again.");
                    }
                    if (pending.Failures >= Store.MaxFailures)
                    {
                        return Api.Error(429, "too_many_attempts", "Too many incorrect codes. Please sign in again later.");
                    }
                    if (r.OobCode == null || !pending.Challenges.TryGetValue(r.OobCode, out var code) || code != r.BindingCode?.Trim())
                    {
                        return ++pending.Failures >= Store.MaxFailures
                            ? Api.Error(429, "too_many_attempts", "Too many incorrect codes. Please sign in again later.")
                            : Api.Error(401, "invalid_grant", "The code you entered doesn't match the code we sent.");
                    }
                    s.MfaTokens.Remove(r.MfaToken);
                    var signedIn = s.Members[pending.MembershipId];
                    return Results.Json(s.IssueTokens(signedIn, s.NewRememberMfaToken(signedIn)));

                default:
                    return Api.Error(400, "unsupported_grant_type", "Unsupported grant type.");
            }
        });

        api.MapGet("/Mfa/Authenticators", (HttpContext c) =>
        {
            var header = c.Request.Headers.Authorization.ToString();
            var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : "";
            if (!s.MfaTokens.TryGetValue(token, out var pending) || pending.Expires < DateTimeOffset.UtcNow)
            {
                return Api.Error(401, "invalid_token", "Your sign-in has expired. Please sign in again.");
            }
            var m = s.Members[pending.MembershipId];
            var list = new List<MfaAuthenticator>();
            if (m.Mobile != null)
            {
                list.Add(new MfaAuthenticator { Id = "sms|" + m.MembershipId, AuthenticatorType = "oob", OobChannel = "sms", Name = m.Mobile });
            }
            if (m.Email != null)
            {
                list.Add(new MfaAuthenticator { Id = "email|" + m.MembershipId, AuthenticatorType = "oob", OobChannel = "email", Name = m.Email });
            }
            return Results.Json(list);
        });

        api.MapPost("/Mfa/Challenge", (MfaChallengeRequest r) =>
        {
            if (r.MfaToken == null || !s.MfaTokens.TryGetValue(r.MfaToken, out var pending) || pending.Expires < DateTimeOffset.UtcNow)
            {
                return Api.Error(401, "invalid_token", "Your sign-in has expired. Please sign in again.");
            }
            if (pending.Challenges.Count >= Store.MaxFailures)
            {
                return Api.Error(429, "too_many_attempts", "Too many codes requested. Please sign in again later.");
            }
            var m = s.Members[pending.MembershipId];
            var email = r.AuthenticatorId?.StartsWith("email", StringComparison.OrdinalIgnoreCase) == true;
            var to = email ? m.Email : m.Mobile;
            if (to == null || r.AuthenticatorId?.EndsWith("|" + m.MembershipId, StringComparison.Ordinal) != true)
            {
                return Api.BadRequest("That way of sending the code is not available.");
            }
            var oob = Store.NewToken();
            var code = Store.NewCode();
            pending.Challenges[oob] = code;
            Store.Notify(email ? "email" : "sms", to, $"Your sign-in code is {code}. It expires in 10 minutes.");
            return Results.Json(new MfaChallengeResponse { ChallengeType = "oob", OobCode = oob, BindingMethod = "prompt" });
        });
    }

    static void MapRegisterAndReset(RouteGroupBuilder api, Store s)
    {
        // Checks membership number, surname and date of birth; counts failures per username.
        (Member, IResult) Check(MembershipVerification v, bool wantRegistered)
        {
            var key = "verify:" + v?.Username?.Trim();
            if (s.FailedUnknownUsers.GetValueOrDefault(key) >= Store.MaxFailures)
            {
                return (null, Api.Error(429, "too_many_attempts", "Too many attempts. Please call us."));
            }
            var m = s.Verify(v);
            if (m == null)
            {
                s.FailedUnknownUsers[key] = s.FailedUnknownUsers.GetValueOrDefault(key) + 1;
                return (null, Api.BadRequest("We couldn't verify your details. Please check your membership number, last name and date of birth."));
            }
            s.FailedUnknownUsers.Remove(key);
            if (m.Registered != wantRegistered)
            {
                return (null, Api.BadRequest(wantRegistered
                    ? "You haven't registered for online access yet. Please register first."
                    : "You're already registered. Please sign in, or reset your password if you've forgotten it."));
            }
            return (m, null);
        }

        IResult SendCode(Member m, Communication wanted, string purpose, string what, Func<Communication, object> reply)
        {
            var method = wanted?.Method is CommunicationMethod.Email or CommunicationMethod.Sms ? wanted.Method : (m.Mobile != null ? CommunicationMethod.Sms : CommunicationMethod.Email);
            var chosen = s.Communications(m).FirstOrDefault(c => c.Method == method);
            if (chosen == null)
            {
                return Api.BadRequest("We don't have contact details to send you a code. Please call us.");
            }
            if (!s.SendCode(purpose, m, method, what))
            {
                return Api.Error(429, "too_many_requests", "You have requested too many codes. Please try again later.");
            }
            return Results.Json(reply(chosen));
        }

        api.MapPost("/Register/Communications", (RegisterCommunicationRequest r) =>
        {
            var (m, error) = Check(r, false);
            return error ?? Results.Json(s.Communications(m));
        });

        api.MapPost("/Register/Request", (RegisterRequest r) =>
        {
            var (m, error) = Check(r, false);
            return error ?? SendCode(m, r.Communication, "register", "registration", c => new RegisterResponse { Communication = c });
        });

        api.MapPost("/Register/ValidateCode", (RegisterValidate r) =>
        {
            var m = s.FindByUsername(r.Username);
            var result = m == null ? Store.CodeCheck.Invalid : s.CheckCode("register", m, r.Code);
            return result switch
            {
                Store.CodeCheck.TooMany => Api.Error(429, "too_many_attempts", "Too many incorrect codes. Please request a new code later."),
                Store.CodeCheck.Valid => Results.Json(new PasswordValidateCodeResponse { CodeStatus = PasswordCodeStatus.Valid, Token = s.NewCodeToken("register:" + m.MembershipId) }),
                Store.CodeCheck.Expired => Results.Json(new PasswordValidateCodeResponse { CodeStatus = PasswordCodeStatus.Expired }),
                _ => Results.Json(new PasswordValidateCodeResponse { CodeStatus = PasswordCodeStatus.Invalid }),
            };
        });

        api.MapPost("/Register/Submit", (RegisterSubmission r) =>
        {
            var m = s.FindByUsername(r.Username);
            if (m?.Registered == true)
            {
                return Api.BadRequest("An account already exists for this membership.");
            }
            var problem = Api.PasswordProblem(s, r.NewPassword);
            if (problem != null)
            {
                return Api.Error(422, "invalid_password", problem);
            }
            if (m == null || !s.UseCodeToken(r.Token, "register:" + m.MembershipId))
            {
                return Api.Error(401, "invalid_token", "Your verification has expired. Please start again.");
            }
            s.SetPassword(m, r.NewPassword);
            Store.Notify("email", m.Email, $"Welcome! Online access for membership {m.MembershipId} is now set up.");
            return Results.Json(new RegisterSubmissionResponse { PasswordChangeVerified = true, RememberMfaToken = m.MfaEnabled ? s.NewRememberMfaToken(m) : null });
        });

        api.MapPost("/ResetPassword/Communications", (ResetPasswordCommunicationRequest r) =>
        {
            var (m, error) = Check(r, true);
            return error ?? Results.Json(s.Communications(m));
        });

        api.MapPost("/ResetPassword/Request", (ResetPasswordRequest r) =>
        {
            var (m, error) = Check(r, true);
            return error ?? SendCode(m, r.Communication, "reset", "password reset", c => new ResetPasswordResponse { Communication = c });
        });

        api.MapPost("/ResetPassword/ValidateCode", (ResetPasswordValidate r) =>
        {
            var m = s.FindByUsername(r.Username);
            var result = m == null ? Store.CodeCheck.Invalid : s.CheckCode("reset", m, r.Code);
            return result switch
            {
                Store.CodeCheck.TooMany => Api.Error(429, "too_many_attempts", "Too many incorrect codes. Please request a new code later."),
                Store.CodeCheck.Valid => Results.Json(new ResetPasswordValidateCodeResponse { CodeStatus = ResetPasswordCodeStatus.Valid, Token = s.NewCodeToken("reset:" + m.MembershipId) }),
                Store.CodeCheck.Expired => Results.Json(new ResetPasswordValidateCodeResponse { CodeStatus = ResetPasswordCodeStatus.Expired }),
                _ => Results.Json(new ResetPasswordValidateCodeResponse { CodeStatus = ResetPasswordCodeStatus.Invalid }),
            };
        });

        api.MapPost("/ResetPassword/Submit", (ResetPasswordSubmission r) =>
        {
            var m = s.FindByUsername(r.Username);
            var problem = Api.PasswordProblem(s, r.NewPassword);
            if (problem != null)
            {
                return Api.BadRequest(problem);
            }
            if (m == null || !s.UseCodeToken(r.Token, "reset:" + m.MembershipId))
            {
                return Api.Error(401, "invalid_token", "Your verification has expired. Please start again.");
            }
            s.SetPassword(m, r.NewPassword);
            s.RevokeAll(m);
            m.FailedSignIns = 0;
            m.LockedUntil = default;
            Store.Notify("email", m.Email, $"The password for membership {m.MembershipId} was changed.");
            return Results.Json(new ResetPasswordSubmissionResponse { PasswordChangeVerified = true });
        });
    }

    static void MapFundData(RouteGroupBuilder api, Store s)
    {
        var f = s.Fund;
        api.MapGet("/Settings", () => Results.Json(f.Settings));
        api.MapGet("/ContactDetails", () => Results.Json(f.ContactDetails));
        api.MapGet("/Locations", () => Results.Json(f.Locations));
        api.MapGet("/Alerts", () => Results.Json(f.Alerts.Where(a => (a.DateFrom == null || a.DateFrom <= DateTimeOffset.UtcNow) && (a.DateTo == null || a.DateTo >= DateTimeOffset.UtcNow)).ToList()));
        api.MapGet("/DowntimeAlerts", (HttpContext c) =>
        {
            var feature = Api.Q(c, "appFeature");
            return Results.Json(f.DowntimeAlerts.Where(a => feature == null || string.Equals(a.AppFeature, feature, StringComparison.OrdinalIgnoreCase)).ToList());
        });
        api.MapGet("/Content/{contentType}", (string contentType) =>
        {
            var item = Api.TryEnum<ContentType>(contentType, out var type) ? f.Content.FirstOrDefault(t => t.Type == type) : null;
            return item == null ? Api.NotFound("No content of that type.") : Results.Json(item);
        });
        api.MapGet("/ContentBlocks/{contentBlockType}", (string contentBlockType) =>
        {
            var key = Api.TryEnum<ContentBlockType>(contentBlockType, out var type) ? type.ToString() : contentBlockType;
            return f.ContentBlocks.TryGetValue(key, out var block) ? Results.Json(block) : Api.NotFound("No content block of that type.");
        });
        api.MapGet("/SearchTerms", () => Results.Json(f.SearchTerms));
        api.MapGet("/ClaimableItems", () => Results.Json(f.ClaimableItems));
        api.MapGet("/DocumentTypes", () => Results.Json(f.DocumentTypes));
        api.MapGet("/MessageTypes", () => Results.Json(f.MessageTypes));
        api.MapGet("/Titles", () => Results.Json(f.Titles));
        api.MapGet("/Relationships", () => Results.Json(f.Relationships));
        api.MapGet("/HealthFunds", () => Results.Json(f.HealthFunds));
        api.MapGet("/Articles", (HttpContext c) =>
        {
            var skip = Math.Max(Api.QInt(c, "skip") ?? 0, 0);
            var take = Api.QInt(c, "take") is > 0 and var t ? t : 10;
            return Results.Json(f.Articles.OrderByDescending(a => a.Date).Skip(skip).Take(take).ToList());
        });
        api.MapGet("/Bsb/{bsb}", (string bsb) =>
        {
            var digits = new string(bsb.Where(char.IsDigit).ToArray());
            var found = f.Bsbs.FirstOrDefault(b => new string(b.Bsb.Where(char.IsDigit).ToArray()) == digits);
            return found == null ? Api.NotFound("We couldn't find that BSB.") : Results.Json(found);
        });
        api.MapGet("/ProductRates/{productRateCode}", (string productRateCode) =>
        {
            var rate = Covers.Rate(s, Uri.UnescapeDataString(productRateCode));
            return rate == null ? Api.NotFound("Unknown product rate.") : Results.Json(rate);
        });
        api.MapGet("/Products/{productCode}", (string productCode) =>
        {
            var product = Covers.Product(s, Uri.UnescapeDataString(productCode));
            return product == null ? Api.NotFound("Unknown product.") : Results.Json(product);
        });
        api.MapGet("/MembershipClasses/{membershipClassCode}", (string membershipClassCode) =>
        {
            var c = s.Class(Uri.UnescapeDataString(membershipClassCode));
            return c == null ? Api.NotFound("Unknown membership class.") : Results.Json(new MembershipClass { Code = c.Code, Description = c.Description });
        });

        // Shared with the signed-in interface: a valid bearer token ties the entry to the member.
        api.MapPost("/Feedback", (HttpContext c, Feedback feedback) =>
        {
            var m = s.FromBearer(c.Request.Headers.Authorization.ToString());
            s.Feedback.Add(new { MembershipId = m?.MembershipId, feedback.Type, feedback.Name, feedback.Contact, feedback.Message, feedback.DeviceInfo, Date = DateTimeOffset.UtcNow });
            Console.WriteLine($"[feedback {feedback.Type} from {(m == null ? "a visitor" : "member " + m.MembershipId)}] {feedback.Message}");
            return Results.Ok();
        });
        api.MapPost("/Events", (AuditLog log) =>
        {
            s.Events.Add(log);
            return Results.Ok();
        });
    }
}
