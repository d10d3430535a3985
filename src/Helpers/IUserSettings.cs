/*
 * Declares per-user state: flags for registration, biometric sign-in, remembered MFA, seen tips
 * and intro cards, cookie consent and membership conditions, along with dates for terms, password
 * change, inbox access and token expiry. Tokens, username, membership id and person id go through
 * async get and set pairs instead of properties, so callers must await each read and write. The
 * device id can be read synchronously and has no setter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.ViewModels;

namespace Fusion.MobileHealthFund.Core.Helpers
{
    public interface IUserSettings
    {
        bool IsMediaInitialized { get; set; }

        bool IsMembershipSuspended { get; set; }

        /// <summary>
        /// Whether the signed-in person may act for the other people on the membership, as
        /// AuthorizationHelper's checks take it. Kept in memory only, so it reads false until set.
        /// </summary>
        bool HasAuthority { get; set; }

        bool HasRegistered { get; set; }

        bool HasBiometricLogin { get; set; }

        bool HasUserTurnedOnRememberMfa { get; set; }

        bool HasSeenBenefitLimitsSwipeIntro { get; set; }

        bool HasSeenIntroCards { get; set; }

        bool HasSeenPdfTooltip { get; set; }

        bool DontShowSignInFasterAgain { get; set; }

        bool HasCookieConsent { get; set; }

        int DismissedAlertId { get; set; }

        IList<DependantManagementAlert> DismissedDependantManagementAlerts { get; set; }

        bool IsSecondaryFund { get; set; }

        bool IsFundDetermined { get; set; }

        DateTimeOffset TermsAndConditionsDate { get; set; }

        DateTimeOffset ChangedPasswordDate { get; set; }

        /// <summary>
        /// This is the only nullable date here, so readers must handle null, which the other three
        /// dates cannot hold.
        /// </summary>
        DateTimeOffset? InboxAccessedDate { get; set; }

        DateTimeOffset TokenExpires { get; set; }

        bool IsHospitalOnly { get; set; }

        Task<string> GetAccessToken();

        Task SetAccessToken(string accessToken);

        Task<string> GetRefreshToken();

        Task SetRefreshToken(string refreshToken);

        Task<string> GetUsername();

        Task SetUsername(string username);

        Task<int> GetMembershipId();

        Task SetMembershipId(int membershipId);

        Task<int> GetPersonId();

        Task SetPersonId(int personId);

        string GetDeviceId();
    }
}
