/*
 * Authorization handler that looks up the access list stored for a requirement's system key and
 * succeeds or fails that requirement by matching the current user against it.
 */
using PelroLor.Downloader.Service.ConnectionServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace PelroLor.Downloader.Service.Authorization
{
    public class SystemAccessHandler : AuthorizationHandler<SystemAccessRequirement>
    {
        private IDataService repository;
        private readonly ILogger<SystemAccessHandler> logger;

        public SystemAccessHandler(ILogger<SystemAccessHandler> logger, IDataService repository)
        {
            this.logger = logger;
            this.repository = repository;
        }

        protected override async Task HandleRequirementAsync(AuthorizationHandlerContext context, SystemAccessRequirement requirement)
        {
            // Another handler has already failed the request, so no lookup is needed.
            if (context.HasFailed) return;

            var sysaccess = await this.repository.GetSystemAccessAsync(requirement.Key);
            // A missing record or list yields an empty ACL, which IsMatch treats as open to every
            // user.
            var userAccessControl = new AccessControlList(sysaccess?.AccessList ?? new System.Collections.Generic.List<string>());

            if (userAccessControl.IsMatch(context.User))
            {
                context.Succeed(requirement);
            }
            else
            {
                // Fail makes authorization fail even if other handlers succeed.
                context.Fail();
                this.logger.LogWarning($"Access denied by {requirement.Key.ToString()} ACL for user {context.User.Identity.Name}.");
            }
        }
    }
}
