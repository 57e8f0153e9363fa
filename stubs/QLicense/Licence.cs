// Stands in for the QLicense licensing library (not served by any registry): the licence
// information, its status and the machine's user ID that the licence launcher reads.
using System;
using System.Security.Cryptography;
using System.Text;

namespace QLicense
{
    public enum LicenceStatus
    {
        Undefined,
        Valid,
        Invalid
    }

    public enum LicenceTypes
    {
        None,
        SSI
    }

    public class InvalidLicenceException : Exception
    {
    }

    public static class LicenceHandler
    {
        /// <summary>
        /// SHA256 of the application name and this machine's description, as hex.
        /// </summary>
        public static string GenerateUID(string applicationName)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(applicationName + "|" + GetUserPcInfo()));
            return Convert.ToHexString(hash);
        }

        public static string GetUserPcInfo()
        {
            return string.Join(";", Environment.MachineName, Environment.UserName, Environment.OSVersion, Environment.ProcessorCount);
        }
    }

    /// <summary>
    /// What a licence grants; it is valid only on the machine whose user ID it names.
    /// </summary>
    public class LicenseInfo
    {
        private readonly string applicationName;
        private readonly string uid;

        public LicenceStatus Status { get; private set; } = LicenceStatus.Undefined;
        public DateTime? ValidUntil { get; }
        public LicenceTypes LicenseType { get; }
        public int ChallengeCodeType { get; }

        internal LicenseInfo(string applicationName, string uid, DateTime? validUntil, LicenceTypes licenseType, int challengeCodeType)
        {
            this.applicationName = applicationName;
            this.uid = uid;
            ValidUntil = validUntil;
            LicenseType = licenseType;
            ChallengeCodeType = challengeCodeType;
        }

        public void DoExtraValidation()
        {
            Status = uid == LicenceHandler.GenerateUID(applicationName) ? LicenceStatus.Valid : LicenceStatus.Invalid;
        }
    }
}
