// Stand-in for the LicenseSpring licensing SDK's licence types. The licence server it stands for
// grants no licence, so no instance of ILicense is ever handed out; these types give the shape
// that callers use.
using System;

namespace LicenseSpring
{
    public enum LicenseStatus
    {
        Unknown,
        Active,
        Inactive,
        Disabled,
        Expired
    }

    public static class LicenseStatusExtensions
    {
        public static bool IsActive(this LicenseStatus status)
        {
            return status == LicenseStatus.Active;
        }
    }

    /// <summary>
    /// The customer a licence belongs to.
    /// </summary>
    public class Customer
    {
        public string Reference { get; set; }
    }

    /// <summary>
    /// A feature that a licence includes.
    /// </summary>
    public class LicenseFeature
    {
        public string Code { get; set; }
    }

    public interface ILicense
    {
        string Key();
        LicenseStatus Status();
        bool IsValid();
        bool IsExpired();
        int DaysRemaining();
        int DaysPassedSinceLastCheck();
        DateTime LastCheckDateUTC();
        DateTime ValidityPeriod();
        DateTime ValidityPeriodUTC();
        Customer Owner();
        LicenseFeature Feature(string featureCode);
        void Check();
        void Deactivate(bool removeLocalData);
    }
}
