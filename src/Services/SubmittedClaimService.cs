/*
 * Keeps an index of submitted claims in one JSON file and copies each claim's files into a folder
 * of its own under the same root. Listing and adding first drop claims past the day limit,
 * together with their folders, then read or append and save. Every public method runs under one
 * lock, so calls on this instance don't interleave writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Fusion.MobileHealthFund.Core.Models;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.Services
{
    /// <summary>
    /// Stores the submitted claims in SubmittedClaims/claims.json under the app data directory and
    /// each claim's files in a folder of their own beside it.
    /// </summary>
    public class SubmittedClaimService : ISubmittedClaimService
    {
        /// <summary>
        /// This is an instance lock: it orders calls on this object only, so a second instance
        /// could still write claims.json at the same time.
        /// </summary>
        private readonly object _lock = new object();

        class StoredClaim
        {
            public int MembershipId { get; set; }
            public string ReferenceNumber { get; set; }
            public string ReferenceText { get; set; }
            public DateTime DateSubmittedUtc { get; set; }
            /// <summary>
            /// A 32-digit GUID without dashes, new for each claim, so claims with the same
            /// reference number never share files.
            /// </summary>
            public string Folder { get; set; }
            /// <summary>
            /// These are names relative to Folder. The full path is rebuilt from RootFolder on each
            /// read.
            /// </summary>
            public List<string> Files { get; set; } = new List<string>();
        }

        string RootFolder => Path.Combine(FileSystem.AppDataDirectory, "SubmittedClaims");

        string IndexFile => Path.Combine(RootFolder, "claims.json");

        public IList<FileModel> GetSubmittedFiles(string referenceNumber)
        {
            lock (_lock)
            {
                // Matching is ordinal and case-sensitive. If two claims share a reference, the
                // first one in the index wins. No expiry is applied on this path.
                var claim = Load().FirstOrDefault(c => string.Equals(c.ReferenceNumber, referenceNumber, StringComparison.Ordinal));
                if (claim == null)
                {
                    return new List<FileModel>();
                }

                // Files deleted from disk since are skipped, and FileName is set to the full
                // stored path.
                return claim.Files
                    .Select(f => Path.Combine(RootFolder, claim.Folder, f))
                    .Where(File.Exists)
                    .Select(path =>
                    {
                        var data = File.ReadAllBytes(path);
                        return new FileModel { FileName = path, Data = data, FileSize = data.LongLength };
                    })
                    .ToList();
            }
        }

        public IList<ClaimPhotoSubmitted> GetCachedSubmittedClaims(int membershipId, int numOfDays)
        {
            lock (_lock)
            {
                // Pruning on read means an expired claim leaves the list even if no claim has been
                // added since.
                var claims = RemoveExpired(Load(), numOfDays);
                return claims
                    .Where(c => c.MembershipId == membershipId)
                    .OrderByDescending(c => c.DateSubmittedUtc)
                    .Select(c => new ClaimPhotoSubmitted
                    {
                        ReferenceNumber = c.ReferenceNumber,
                        ReferenceText = c.ReferenceText,
                        DateSubmittedUtc = c.DateSubmittedUtc
                    })
                    .ToList();
            }
        }

        public void AddSubmittedClaim(int membershipId, ClaimPhotoSubmitted claim, IList<FileModel> files, int numOfDays)
        {
            lock (_lock)
            {
                var claims = RemoveExpired(Load(), numOfDays);

                var stored = new StoredClaim
                {
                    MembershipId = membershipId,
                    ReferenceNumber = claim.ReferenceNumber,
                    ReferenceText = claim.ReferenceText,
                    DateSubmittedUtc = claim.DateSubmittedUtc,
                    Folder = Guid.NewGuid().ToString("N")
                };

                var folderPath = Path.Combine(RootFolder, stored.Folder);
                Directory.CreateDirectory(folderPath);

                var index = 0;
                // A null files list stores the claim with no files. Names come from the position
                // in the list, and the index advances before the checks below. For example, a.jpg,
                // a skipped b.png and c.pdf become 0.jpg and 2.pdf.
                foreach (var file in files ?? new List<FileModel>())
                {
                    // The files are copies, so the claim keeps them after the sources are deleted.
                    var name = $"{index++}{Path.GetExtension(file.FileName ?? string.Empty)}";
                    // In-memory data wins over the source path when both are set.
                    if (file.Data != null)
                    {
                        File.WriteAllBytes(Path.Combine(folderPath, name), file.Data);
                    }
                    else if (!string.IsNullOrEmpty(file.FileName) && File.Exists(file.FileName))
                    {
                        File.Copy(file.FileName, Path.Combine(folderPath, name), true);
                    }
                    else
                    {
                        continue;
                    }
                    stored.Files.Add(name);
                }

                claims.Add(stored);
                Save(claims);
            }
        }

        List<StoredClaim> RemoveExpired(List<StoredClaim> claims, int numOfDays)
        {
            // For example, numOfDays 30 keeps claims submitted from this moment 30 days ago
            // onwards, while numOfDays 0 drops every claim submitted before now.
            var cutOff = DateTime.UtcNow.AddDays(-numOfDays);
            var expired = claims.Where(c => c.DateSubmittedUtc < cutOff).ToList();
            if (expired.Count == 0)
            {
                return claims;
            }

            foreach (var claim in expired)
            {
                // Delete failures are ignored, so the entry still leaves the index while its
                // folder may stay on disk.
                try
                {
                    var folderPath = Path.Combine(RootFolder, claim.Folder);
                    if (Directory.Exists(folderPath))
                    {
                        Directory.Delete(folderPath, true);
                    }
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }

            // Except matches by reference here, which works because expired holds the same objects
            // taken from claims.
            var kept = claims.Except(expired).ToList();
            // The index is rewritten only when something expired.
            Save(kept);
            return kept;
        }

        List<StoredClaim> Load()
        {
            if (!File.Exists(IndexFile))
            {
                return new List<StoredClaim>();
            }

            try
            {
                // A file holding JSON null also gives an empty list.
                return JsonSerializer.Deserialize<List<StoredClaim>>(File.ReadAllText(IndexFile)) ?? new List<StoredClaim>();
            }
            catch (JsonException)
            {
                // An unreadable index is started afresh rather than blocking the claims list.
                return new List<StoredClaim>();
            }
        }

        void Save(List<StoredClaim> claims)
        {
            // Creates the folder when it is missing, so the first save works when nothing has been
            // stored yet.
            Directory.CreateDirectory(RootFolder);
            File.WriteAllText(IndexFile, JsonSerializer.Serialize(claims));
        }
    }
}
