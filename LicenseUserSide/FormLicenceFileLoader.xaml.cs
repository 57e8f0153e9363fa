/*
 * Activation window that shows the user's activation code and imports a key file and then a
 * license file. When the window loads, it reads two certificates embedded in the assembly and
 * builds the code into txtUID, and clicking the code copies it to the clipboard. Importing a key
 * copies the chosen .key file to a fixed path under the roaming AppData folder. Importing a
 * license requires that key: the license is opened with it and the issuer certificate, checked,
 * and copied as license.lic beside the entry assembly, which is where Program.Main looks for it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows;
using Microsoft.Win32;
using QLicense;
using QLicense.CryproServices;

namespace LicenseUserSide
{
    /// <summary>
    /// Логика взаимодействия для FormLicenceFileLoader.xaml
    /// </summary>
    public partial class FormLicenseFileLoader : Window
    {
        /// <summary>
        /// Passed to LicenceHandler.GenerateUID, so the activation code depends on it.
        /// </summary>
        private readonly string applicationName;
        /// <summary>
        /// Both certificate fields stay null until Event__Loaded__Window assigns them, so
        /// GetEncodedUserIdString must not run before the window has loaded.
        /// </summary>
        private X509Certificate2 x509UserPrivateCertificate;
        private X509Certificate2 x509IssuerPublicCertificate;
        private readonly RSA userIndividualRSA;

        private readonly string programDataDirectory;
        /// <summary>
        /// This is the same key path that Program.Main checks on startup and that ClearLicFileList
        /// deletes.
        /// </summary>
        private readonly string keyFileName;
        
        public FormLicenseFileLoader(string applicationName)
        {
            InitializeComponent();
            this.applicationName = applicationName;

            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            programDataDirectory = Path.Combine(appData, "Braretia");
            // The folder is created up front so that File.Copy in the key import has an existing
            // target directory.
            if(!Directory.Exists(programDataDirectory))
            {
                Directory.CreateDirectory(programDataDirectory);
            }

            keyFileName = Path.Combine(programDataDirectory, "mxKey");

            userIndividualRSA = RSA.Create();
        }
        /// <summary>
        /// Генерация кода активации пользователя
        /// </summary>
        /// <returns></returns>
        private string GetEncodedUserIdString()
        {
            // Builds the activation code. It AES-encrypts the UID and PC info with a fresh session
            // key, RSA-encrypts that key, signs the envelope and returns it as Base64.
            var uid = LicenceHandler.GenerateUID(applicationName);
            var pcInfo = LicenceHandler.GetUserPcInfo();

            RSAcsprovider RSAkey = new RSAcsprovider(x509UserPrivateCertificate);
            RSAcsprovider RSAkey2 = new RSAcsprovider(x509IssuerPublicCertificate);
            AEScsprovider sessionKey = new AEScsprovider();

            // The IV is the UTF-8 bytes of a fixed string, resized to the provider's IV length;
            // for example, a 16-byte IV takes the 8 bytes plus 8 trailing zero bytes, and a
            // shorter IV truncates them.
            byte[] iv = Encoding.UTF8.GetBytes("DormeMex");
            Array.Resize(ref iv, sessionKey.IV.Length);
            sessionKey.IV = iv;

            MemoryStream stream = new MemoryStream();
            BinaryWriter outFile = new BinaryWriter(stream);

            // The plaintext is the uid followed by pcInfo, in BinaryWriter's encoding for their
            // types.
            outFile.Write(uid);
            outFile.Write(pcInfo);

            var dataBytes = stream.ToArray();

            dataBytes = sessionKey.EncryptData(dataBytes);

            // Truncating the stream lets the same writer build the outer envelope from an empty
            // buffer.
            stream.SetLength(0);

            // The envelope is an int32 length, the session key encrypted with the issuer
            // certificate's provider, and then the AES ciphertext.
            byte[] encryptedData = RSAkey2.EncryptData(sessionKey.Key);
            outFile.Write(encryptedData.Length);
            outFile.Write(encryptedData);
            outFile.Write(dataBytes);

            dataBytes = stream.ToArray();
            // The signature covers everything written so far and uses the user private
            // certificate. It is appended without a length prefix, so it is always the trailing
            // bytes of the envelope.
            byte[] signature = RSAkey.GetSignature(dataBytes);
            outFile.Write(signature);

            dataBytes = stream.ToArray();

            // The writer and stream are closed only after the final ToArray has copied the full
            // envelope.
            outFile.Close();
            stream.Close();

            return Convert.ToBase64String(dataBytes);
        }


        private void Event__MouseDown__TextBlock(object sender, System.Windows.Input.MouseButtonEventArgs args)
        {
            // Copies the activation code, and marking the event handled stops it from routing
            // further.
            Clipboard.SetDataObject(txtUID.Text);
            args.Handled = true;

            //В ClipBoard
        }

        /// <summary>
        /// Импорт файла лицензии
        /// </summary>
        private void Event__Click__Button_ImportLicense(object sender, RoutedEventArgs args)
        {
            try
            {
                // The license can only be opened with the RSA key stored in this file, so the key
                // has to be imported first.
                if(!File.Exists(keyFileName))
                {
                    MessageBox.Show("User key not imported");
                    return;
                }

                string srcFile = String.Empty;

                var dlg = new OpenFileDialog
                {
                    Title = "Select file",
                    Filter = "License files (*.lic) | *.lic"
                };

                if(dlg.ShowDialog() == true)
                {
                    srcFile = dlg.FileName;
                }

                // If the dialog is cancelled, srcFile stays empty and nothing changes.
                if(String.IsNullOrEmpty(srcFile)) return;


                // Program.Main checks for license.lic in this same directory on startup.
                var currDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

                var licFile = Path.Combine(currDirectory, "license.lic");

                RSAParameters privateKey = RSAcsprovider.LoadRsaKeyParametersFromFile(keyFileName);
                var rsa = RSA.Create(privateKey);

                UserFileContainer fileContainer = null;
                // The container uses the key read from the key file, not the userIndividualRSA
                // field.
                fileContainer = new UserFileContainer(rsa, x509IssuerPublicCertificate);
                fileContainer.LoadLicenceFile(srcFile);

                var licence = fileContainer.LicenseInfo;
                if(licence == null)
                    throw new ArgumentNullException("licence", "Licence file can't be processed");
                licence.DoExtraValidation();

                // A license whose status is not Valid after DoExtraValidation is rejected here, so
                // it is never copied into place.
                if(licence.Status != LicenceStatus.Valid)
                    throw new InvalidLicenceException();

                // File.Copy without overwrite throws if the target exists, so any old license is
                // removed first.
                if(File.Exists(licFile))
                {
                    File.Delete(licFile);
                }
                File.Copy(srcFile, licFile);
                MessageBox.Show("The program activated successfully");
                Close();
            }
            catch(InvalidLicenceException ex)
            {
                MessageBox.Show($"Invalid key/licence content");
            }
            catch(ArgumentNullException ex)
            {
                MessageBox.Show("Licence file import and initialization data\n" + ex.Message);
            }
            catch(Exception ex)
            {
                MessageBox.Show("Licence file import error\n" + ex.Message);
            }
        }

        /// <summary>
        /// Импорт приватного ключа
        /// </summary>
        private void Event__Click__Button_ImportUserKey(object sender, RoutedEventArgs args)
        {
            try
            {
                string srcFile = String.Empty;

                var dlg = new OpenFileDialog
                {
                    Title = "Select file",
                    Filter = "User key files (*.key) | *.key"
                };

                if(dlg.ShowDialog() == true)
                {
                    srcFile = dlg.FileName;
                }

                if(String.IsNullOrEmpty(srcFile)) return;

                // As with the license, the old key is deleted so that the copy does not fail on an
                // existing file.
                if(File.Exists(keyFileName))
                {
                    File.Delete(keyFileName);
                }
                File.Copy(srcFile, keyFileName);
                MessageBox.Show("User key imported");
            }
            catch
            {
                MessageBox.Show("An error occured during the key import");
            }
        }


        private void Event__Loaded__Window(object sender, RoutedEventArgs args)
        {
            // The password and resource names are the same as in Program.InitCsp, so both load the
            // same two certificates.
            SecureString passSecureString = new SecureString();
            foreach(char c in "CERTIFICATE_PASSWORD_PLACEHOLDER")
                passSecureString.AppendChar(c);

            byte[] bin;
            byte[] bin1;

            var assembly = Assembly.GetExecutingAssembly();
            using(var ftps = new MemoryStream())
            {
                assembly.GetManifestResourceStream("LicenseFileLoader.crt.UserPrivateCert").CopyTo(ftps);
                bin = ftps.ToArray();
            }

            using(var memStreamNew = new MemoryStream())
            {
                assembly.GetManifestResourceStream("LicenseFileLoader.crt.IssuerPublicCert").CopyTo(memStreamNew);
                bin1 = memStreamNew.ToArray();
            }

            // The private certificate is loaded Exportable from PFX-style bytes with the password,
            // while the issuer certificate needs none.
            x509UserPrivateCertificate = new X509Certificate2(bin, passSecureString, X509KeyStorageFlags.Exportable);
            x509IssuerPublicCertificate = new X509Certificate2(bin1);

            // The stored key is imported only when a key file already exists from an earlier
            // import.
            if(File.Exists(keyFileName))
            {
                userIndividualRSA.ImportParameters(RSAcsprovider.LoadRsaKeyParametersFromFile(keyFileName));
            }

            // The code is generated last because it needs both certificates assigned above.
            txtUID.Text = GetEncodedUserIdString();
        }
    }
}
