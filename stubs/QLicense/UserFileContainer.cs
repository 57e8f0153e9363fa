// Stands in for the QLicense licensing library (not served by any registry): reads a licence
// file, which only the issuer's private key can sign. Nothing here writes one.
//
// Layout: Int32 length and the AES key encrypted with the user's public key (OAEP-SHA256),
// Int32 length and the AES IV, Int32 length and the AES-CBC encrypted content, then the issuer's
// SHA256 PKCS#1 signature over all of that as the trailing bytes. Content: application name,
// user ID, whether an expiry follows and its ticks, licence type, challenge code type, Int32 file
// count, then per file its name, RunIfNotLicensed, RunFromMemory, EnableFileRewrite, Int32 length
// and data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace QLicense
{
    public class LicenseFileModel
    {
        public string FileName { get; init; }
        public bool RunIfNotLicensed { get; init; }
        public bool RunFromMemory { get; init; }
        public bool EnableFileRewrite { get; init; }
        internal byte[] Data { get; init; }
    }

    public class UserFileContainer
    {
        private readonly RSA userKey;
        private readonly X509Certificate2 issuerCertificate;

        public LicenseInfo LicenseInfo { get; private set; }
        public List<LicenseFileModel> FilesModelList { get; } = new List<LicenseFileModel>();
        public int FileCount => FilesModelList.Count;

        public UserFileContainer(X509Certificate2 user, X509Certificate2 issuer)
            : this(user.GetRSAPrivateKey(), issuer)
        {
        }

        public UserFileContainer(RSA user, X509Certificate2 issuer)
        {
            userKey = user;
            issuerCertificate = issuer;
        }

        /// <summary>
        /// Throws InvalidLicenceException when the issuer's signature does not match.
        /// </summary>
        public void LoadLicenceFile(string path)
        {
            byte[] file = File.ReadAllBytes(path);
            using RSA issuerKey = issuerCertificate.GetRSAPublicKey();
            int signatureLength = issuerKey.KeySize / 8;
            if (file.Length <= signatureLength) throw new InvalidLicenceException();
            byte[] signed = file[..^signatureLength];
            if (!issuerKey.VerifyData(signed, file[^signatureLength..], HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                throw new InvalidLicenceException();

            var reader = new BinaryReader(new MemoryStream(signed));
            using Aes aes = Aes.Create();
            aes.Key = userKey.Decrypt(reader.ReadBytes(reader.ReadInt32()), RSAEncryptionPadding.OaepSHA256);
            byte[] iv = reader.ReadBytes(reader.ReadInt32());
            byte[] content = aes.DecryptCbc(reader.ReadBytes(reader.ReadInt32()), iv);

            reader = new BinaryReader(new MemoryStream(content));
            string applicationName = reader.ReadString();
            string uid = reader.ReadString();
            DateTime? validUntil = reader.ReadBoolean() ? new DateTime(reader.ReadInt64()) : null;
            LicenseInfo = new LicenseInfo(applicationName, uid, validUntil, (LicenceTypes)reader.ReadInt32(), reader.ReadInt32());

            FilesModelList.Clear();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                FilesModelList.Add(new LicenseFileModel
                {
                    FileName = reader.ReadString(),
                    RunIfNotLicensed = reader.ReadBoolean(),
                    RunFromMemory = reader.ReadBoolean(),
                    EnableFileRewrite = reader.ReadBoolean(),
                    Data = reader.ReadBytes(reader.ReadInt32())
                });
            }
        }

        public byte[] GetFileData(string name)
        {
            return FilesModelList.Find(f => f.FileName == name)?.Data;
        }
    }
}
