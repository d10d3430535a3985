using System.Collections.Generic;
using Fusion.MobileHealthFund.Core.Models;

namespace Fusion.MobileHealthFund.Core.Services
{
    /// <summary>
    /// Keeps the claims submitted from this device, with copies of their files, per membership for
    /// a number of calendar days, so they show in the history before the server lists them.
    /// </summary>
    public interface ISubmittedClaimService
    {
        IList<FileModel> GetSubmittedFiles(string referenceNumber);

        /// <summary>
        /// Claims older than numOfDays are dropped, with their files, before the list is returned.
        /// </summary>
        IList<ClaimPhotoSubmitted> GetCachedSubmittedClaims(int membershipId, int numOfDays);

        void AddSubmittedClaim(int membershipId, ClaimPhotoSubmitted claim, IList<FileModel> files, int numOfDays);
    }
}
