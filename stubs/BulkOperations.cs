// Stand-in for Z.EntityFramework.Extensions, a paid bulk library that no registry here serves.
// It has only the members that MainDBContext and EFRepository call. No licence key exists, so
// ValidateLicense answers false and every bulk call refuses before it touches the database.
using System;
using System.Collections.Generic;
using System.Data.Common;
using Z.EntityFramework.Extensions;

namespace Z.BulkOperations
{
    /// <summary>
    /// The database provider a licence is validated for.
    /// </summary>
    public enum ProviderType
    {
        SqlServer
    }
}

namespace Z.EntityFramework.Extensions
{
    /// <summary>
    /// Licence check of the bulk library.
    /// </summary>
    public static class LicenseManager
    {
        /// <summary>
        /// Whether a valid licence is registered for the provider: no key exists, so never.
        /// </summary>
        public static bool ValidateLicense(Z.BulkOperations.ProviderType providerType)
        {
            return false;
        }

        internal static void ThrowIfNotLicensed()
        {
            if (!ValidateLicense(Z.BulkOperations.ProviderType.SqlServer))
                throw new InvalidOperationException("Bulk operations need a valid licence for the bulk library; none is registered.");
        }
    }

    /// <summary>
    /// Options of a bulk save.
    /// </summary>
    public class BulkSaveChangesOptions
    {
        /// <summary>
        /// The transaction the bulk save runs in.
        /// </summary>
        public DbTransaction Transaction { get; set; }
    }
}

namespace Microsoft.EntityFrameworkCore
{
    /// <summary>
    /// Bulk extensions on contexts and sets; each refuses without a licence.
    /// </summary>
    public static class BulkOperationExtensions
    {
        /// <summary>
        /// Saves the context's changes in bulk.
        /// </summary>
        public static void BulkSaveChanges(this DbContext context)
        {
            LicenseManager.ThrowIfNotLicensed();
        }

        /// <summary>
        /// Saves the context's changes in bulk with the given options.
        /// </summary>
        public static void BulkSaveChanges(this DbContext context, Action<BulkSaveChangesOptions> options)
        {
            LicenseManager.ThrowIfNotLicensed();
        }

        /// <summary>
        /// Deletes the given entities straight in the database.
        /// </summary>
        public static void BulkDelete<T>(this DbSet<T> set, IEnumerable<T> entities) where T : class
        {
            LicenseManager.ThrowIfNotLicensed();
        }
    }
}
