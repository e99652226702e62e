/*
 * Builds access control lists of Windows security identifiers from stored SID strings and checks a
 * ClaimsPrincipal against them. Each stored string becomes an entry through FromSid. Strings that
 * cannot be parsed or mapped to an account are kept as entries whose SID is the raw string, so
 * they still round-trip through GetSids. IsMatch grants access when the list is empty, when any
 * claim value equals an entry's SID, or when a name claim translates to the SID of an entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;

namespace PelroLor.Downloader.Service.Authorization
{
    public class AccessControlEntry
    {
        private readonly SecurityIdentifier principal;
        private string invalidSID;

        /// <summary>
        /// An entry is valid only when it holds a resolved identifier; otherwise SID falls back to
        /// the raw string kept by FromSid.
        /// </summary>
        public bool IsValid => principal != null; 
        public string SID => principal?.Value ?? invalidSID;
        public string DisplayName { get; private set; }

        /// <summary>
        /// Resolves an account name to its SID; an unmapped name leaves principal null, so the
        /// entry reports IsValid false and its SID is null.
        /// </summary>
        public AccessControlEntry(string principalName)
        {
            var userAccount = new NTAccount(principalName);
            if (userAccount.IsValidTargetType(typeof(SecurityIdentifier)))
            {
                try
                {
                    principal = userAccount.Translate(typeof(SecurityIdentifier)) as SecurityIdentifier;
                }
                catch (IdentityNotMappedException) { }
                DisplayName = principalName;
            }

        }

        /// <summary>
        /// Any exception, whether from a malformed string or from the account lookup in the private
        /// constructor, yields an invalid entry named after the input, so this never returns null.
        /// </summary>
        public static AccessControlEntry FromSid(string sid)
        {
            try
            {
                var principal = new SecurityIdentifier(sid);
                return new AccessControlEntry(principal);
            }
            catch (Exception) {
                return new AccessControlEntry() { DisplayName = sid, invalidSID = sid };
            }
            
        }

        private AccessControlEntry(SecurityIdentifier securityIdentifier)
        {
            this.principal = securityIdentifier;
            var user = securityIdentifier.Translate(typeof(NTAccount)) as NTAccount;
            this.DisplayName = user.Value;
        }

        private AccessControlEntry() { }
    }


    public class AccessControlList : IEnumerable<AccessControlEntry>
    {
        private IList<AccessControlEntry> accessControlEntries;

        public AccessControlList(IEnumerable<string> aceSids)
        {
            this.accessControlEntries = new List<AccessControlEntry>();
            foreach (var aceSid in aceSids)
            {
                var aceSidNtAccount = AccessControlEntry.FromSid(aceSid);
                if (aceSidNtAccount != null) this.accessControlEntries.Add(aceSidNtAccount);
            }

        }

        /// <summary>
        /// Worked case: an entry holding a SID matches a user with any claim whose value is that
        /// same SID string; a name or name identifier claim is also translated to its account SID
        /// and compared. The first hit ends the scan.
        /// </summary>
        public bool IsMatch(ClaimsPrincipal user)
        {
            // An empty list places no restriction, so every user matches.
            if (this.accessControlEntries.Count == 0) return true;

            var aclMatch = false;
            foreach (var claim in user.Claims)
            {
                if (this.accessControlEntries.Any(ace => ace.SID == claim.Value))
                {
                    aclMatch = true;
                    break;
                }
                else
                {
                    if (claim.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name" || claim.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier") {
                        var userAccount = new NTAccount(claim.Value);
                        if (userAccount.IsValidTargetType(typeof(SecurityIdentifier)))
                        {
                            // A name that maps to no account matches no entry.
                            SecurityIdentifier userSecurityIdentifier = null;
                            try
                            {
                                userSecurityIdentifier = userAccount.Translate(typeof(SecurityIdentifier)) as SecurityIdentifier;
                            }
                            catch (IdentityNotMappedException) { }
                            if (userSecurityIdentifier != null && this.accessControlEntries.Any(ace => ace.SID == userSecurityIdentifier.Value))
                            {
                                aclMatch = true;
                                break;
                            }
                        }
                    }
                }
            }

            return aclMatch;
        }

        public void Add(AccessControlEntry ace)
        {
            this.accessControlEntries.Add(ace);
        }

        public void Remove(AccessControlEntry ace)
        {
            this.accessControlEntries.Remove(ace);
        }

        public List<string> GetSids()
        {
            return this.accessControlEntries.Select(ace => ace.SID).ToList();
        }

        public IEnumerator<AccessControlEntry> GetEnumerator()
        {
            return this.accessControlEntries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.accessControlEntries.GetEnumerator();
        }
    }
}
