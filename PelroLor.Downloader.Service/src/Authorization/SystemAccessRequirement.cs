/*
 * Authorization requirement carrying the system access key whose stored access list
 * SystemAccessHandler checks.
 */
using PelroLor.Downloader.Data.Models;
using Microsoft.AspNetCore.Authorization;

namespace PelroLor.Downloader.Service.Authorization
{
    public class SystemAccessRequirement : IAuthorizationRequirement
    {
        public SystemAccess.SysKeys Key { get; private set; }

        public SystemAccessRequirement(SystemAccess.SysKeys key)
        {
            this.Key = key;
        }
    }
}
