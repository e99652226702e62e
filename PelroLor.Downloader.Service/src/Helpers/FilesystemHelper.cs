using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;

namespace PelroLor.Downloader.Service.Helpers
{
    /// <summary>
    /// Lets a signed-in client browse the service's file system and check that the service can
    /// write to a folder.
    /// </summary>
    public static class FilesystemHelper
    {
        /// <summary>
        /// The parent first (empty for a root, which lists the drives), then the subdirectories by
        /// name. An empty path lists the drives.
        /// </summary>
        /// <exception cref="ArgumentException">The path is not absolute or does not exist.</exception>
        /// <exception cref="UnauthorizedAccessException">The user is not signed in or the folder cannot be read.</exception>
        public static IEnumerable<string> GetDirectoryListing(string path, ClaimsPrincipal user)
        {
            RequireAuthenticatedUser(user);
            if (string.IsNullOrWhiteSpace(path))
            {
                return Directory.GetLogicalDrives();
            }

            var directory = GetExistingDirectory(path);
            var listing = new List<string> { directory.Parent?.FullName ?? string.Empty };
            listing.AddRange(directory.GetDirectories().Select(d => d.FullName).OrderBy(d => d, StringComparer.OrdinalIgnoreCase));
            return listing;
        }

        /// <summary>
        /// Creates and removes a temporary folder in the folder.
        /// </summary>
        /// <exception cref="ArgumentException">The path is not absolute or does not exist.</exception>
        /// <exception cref="UnauthorizedAccessException">The user is not signed in.</exception>
        public static bool IsDirectoryWritable(string path, ClaimsPrincipal user)
        {
            RequireAuthenticatedUser(user);
            var directory = GetExistingDirectory(path);
            try
            {
                Directory.CreateDirectory(Path.Combine(directory.FullName, Path.GetRandomFileName())).Delete();
                return true;
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
            {
                return false;
            }
        }

        private static DirectoryInfo GetExistingDirectory(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !Path.IsPathFullyQualified(path))
            {
                throw new ArgumentException("The path is not absolute.");
            }

            var directory = new DirectoryInfo(path);
            if (!directory.Exists)
            {
                throw new ArgumentException("The folder does not exist.");
            }

            return directory;
        }

        private static void RequireAuthenticatedUser(ClaimsPrincipal user)
        {
            if (!(user?.Identity?.IsAuthenticated ?? false))
            {
                throw new UnauthorizedAccessException("Access denied");
            }
        }
    }
}
