// Stands in for the QLicense licensing library (not served by any registry): the RSA and AES
// services that the licence launcher calls, done with System.Security.Cryptography.
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace QLicense.CryproServices
{
    /// <summary>
    /// RSA with a certificate's key: OAEP-SHA256 encryption and SHA256 PKCS#1 signatures.
    /// </summary>
    public class RSAcsprovider
    {
        private readonly X509Certificate2 certificate;

        public RSAcsprovider(X509Certificate2 certificate)
        {
            this.certificate = certificate;
        }

        public byte[] EncryptData(byte[] data)
        {
            using RSA rsa = certificate.GetRSAPublicKey();
            return rsa.Encrypt(data, RSAEncryptionPadding.OaepSHA256);
        }

        public byte[] DecryptData(byte[] data)
        {
            using RSA rsa = certificate.GetRSAPrivateKey();
            return rsa.Decrypt(data, RSAEncryptionPadding.OaepSHA256);
        }

        public byte[] GetSignature(byte[] data)
        {
            using RSA rsa = certificate.GetRSAPrivateKey();
            return rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        /// <summary>
        /// Reads a PEM private key file (PKCS#1 or PKCS#8).
        /// </summary>
        public static RSAParameters LoadRsaKeyParametersFromFile(string path)
        {
            using RSA rsa = RSA.Create();
            rsa.ImportFromPem(File.ReadAllText(path));
            return rsa.ExportParameters(true);
        }
    }

    /// <summary>
    /// AES-CBC with PKCS#7 padding and a fresh random key.
    /// </summary>
    public class AEScsprovider
    {
        private readonly Aes aes = Aes.Create();

        public byte[] Key
        {
            get => aes.Key;
            set => aes.Key = value;
        }

        public byte[] IV
        {
            get => aes.IV;
            set => aes.IV = value;
        }

        public byte[] EncryptData(byte[] data)
        {
            return aes.EncryptCbc(data, aes.IV);
        }
    }
}
