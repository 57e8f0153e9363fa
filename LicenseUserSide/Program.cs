/*
 * Startup entry point that decides whether to run the licensed program or the activation window.
 * Main builds its paths, loads the embedded certificates and the user key, and then reads two
 * containers. The common container is opened with the private certificate, and license.lic is
 * opened with the imported key. If a file is missing, a container fails validation or the license
 * has expired, ClearLicFileList removes the extracted files, license, key and level file, and the
 * activation window opens. Otherwise both containers' files are written into the work directory
 * and recorded in an encrypted list for later cleanup. The file marked RunFromMemory is then
 * started and waited on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows;
using QLicense;
using QLicense.CryproServices;

namespace LicenseUserSide
{
    public partial class App : Application
    {
        //При запуске проверяет наличие файлов лицензий
        //Если файлы есть, и верны, то происходит запуск программы
        //Если файлы не найдены и не верны, то вызов окна активации

        /// <summary>
        /// Закрытый ключ
        /// </summary>
        private static X509Certificate2 x509UserPrivateCertificate;
        /// <summary>
        /// Открытый ключ
        /// </summary>
        private static X509Certificate2 x509IssuerPublicCertificate;
        /// <summary>
        /// This key is loaded from keyFileName and used only to open the user's license.lic.
        /// </summary>
        private static RSA alternativeUserRSA;

        private static string workDirectory;
        private static string commonFileName;//Общий файл лицензии
        /// <summary>
        /// The list holds the names of files extracted by ParseLicFiles, so ClearLicFileList can
        /// delete them later.
        /// </summary>
        private static string listFileName;//Файл, в котором лежит список кусочков лицензии 
        private static string licenseFileName;//Кусочек лицензии лежит в user
        /// <summary>
        /// Holds the challenge code type of an SSI license, written once by ParseLicFiles.
        /// </summary>
        private static string licenseLevelFile;
        private static string keyFileName;

        [STAThread]
        public static void Main()
        {
            workDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            commonFileName = Path.Combine(workDirectory, "common");
            listFileName = Path.Combine(workDirectory, "list");

            licenseFileName = Path.Combine(workDirectory, "license.lic");
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var programDataDirectory = Path.Combine(appData, "Braretia");

            keyFileName = Path.Combine(programDataDirectory, "mxKey");
            licenseLevelFile = Path.Combine(programDataDirectory, "braretia.dat");

            // InitCsp reads the key file, so it must run after keyFileName is set.
            InitCsp();

            // Both license.lic and the key file are required, and if either is missing any earlier
            // installation is cleared before activation.
            if(!File.Exists(licenseFileName) || !File.Exists(keyFileName))
            {
                ClearLicFileList();
                RunActivationWindow();
            }
            else
            {
                UserFileContainer user;
                UserFileContainer common;

                try
                {
                    // The common container is read before the user license, and a failure in
                    // either goes to the catch blocks below.
                    common = ReadFiles(commonFileName, true);
                    user = ReadFiles(licenseFileName, false);

                }
                catch(InvalidLicenceException ex)
                {
                    ClearLicFileList();
                    RunActivationWindow();
                    return;
                }
                catch(Exception ex)
                {
                    ClearLicFileList();
                    RunActivationWindow();
                    return;
                }

                if(user == null || common == null)
                {
                    ClearLicFileList();
                    RunActivationWindow();
                }
                else
                {
                    ParseLicFiles(common);
                    var ui_license = user.LicenseInfo;

                    if(ui_license == null)
                    {
                        ClearLicFileList();
                        // Without a user license, common may still supply a file marked
                        // RunIfNotLicensed to start instead of the activation window.
                        var runIfNotLicensed_File = common.FilesModelList.Find(f => f.RunIfNotLicensed == true);

                        if(runIfNotLicensed_File == null)
                        {
                            RunActivationWindow();
                        }
                        else
                        {
                            var data = common.GetFileData(runIfNotLicensed_File.FileName);
                            Run(runIfNotLicensed_File.FileName);
                        }
                    }
                    else
                    {
                        //Если лиценция просрочена
                        //Не показывать сообщение
                        if(ui_license.ValidUntil != null)
                        {
                            // Expiry is checked against the local clock, and an expired license
                            // clears everything just like a missing one.
                            if(ui_license.ValidUntil.Value < DateTime.Now)
                            {
                                ClearLicFileList();
                                RunActivationWindow();
                                return;
                            }
                        }


                        ParseLicFiles(user);

                        // Common's RunFromMemory file takes precedence over the user's. If neither
                        // container has one, Main returns without starting anything.
                        var common_file = common.FilesModelList.Find(f => f.RunFromMemory == true);
                        var user_file = user.FilesModelList.Find(f => f.RunFromMemory == true);

                        if(common_file != null)
                        {
                            Run(common_file.FileName);
                        }
                        else if(user_file != null)
                        {
                            Run(user_file.FileName);
                        }
                    }
                }
            }
        }

        private static void Run(string fileName)
        {
            // UseShellExecute is false, so FileName is started directly as an executable.
            ProcessStartInfo p = new ProcessStartInfo();
            p.CreateNoWindow = false;
            p.UseShellExecute = false;
            p.FileName = fileName;
            p.WindowStyle = ProcessWindowStyle.Hidden;
            
            try
            {
                // Main blocks here until the started program exits, and any failure to start is
                // caught and ignored.
                using(Process process = Process.Start(p))
                {
                    process.WaitForExit();
                }

            }
            catch(Exception ex)
            {
            }
        }

        /// <summary>
        /// Чтение списка файлов, установленных в процессе работы программы
        /// </summary>
        /// <returns></returns>
        private static List<string> ReadLicFileList()
        {
            // List file format: an int32 count, then for each entry an int32 length and the
            // RSA-encrypted UTF-8 file name.
            List<string> files = new List<string>();

            // listFileName is already absolute, so Path.Combine returns it unchanged.
            var fullWay = Path.Combine(workDirectory, listFileName);

            // A missing list yields an empty list rather than an error.
            if(!File.Exists(fullWay)) return files;

            try
            {
                var csp = new RSAcsprovider(x509UserPrivateCertificate);
                FileStream fs = new FileStream(listFileName, FileMode.Open, FileAccess.Read);
                BinaryReader br = new BinaryReader(fs);

                int count = br.ReadInt32();

                // Entries are added one by one, so a read or decrypt error returns the names
                // decoded before it.
                for(int i = 0; i < count; i++)
                {
                    int length = br.ReadInt32();
                    byte[] encryptedFile = br.ReadBytes(length);
                    byte[] file = csp.DecryptData(encryptedFile);

                    string fileName = Encoding.UTF8.GetString(file);
                    files.Add(fileName);
                }

                br.Close();
                fs.Close();
            }
            catch
            {
            }

            return files;
        }

        /// <summary>
        /// Запись списка файлов, чтобы потом при очистке их удалить.
        /// </summary>
        /// <param name="lstFiles"></param>
        private static void WriteLicFileList(List<string> lstFiles)
        {
            try
            {
                var csp = new RSAcsprovider(x509UserPrivateCertificate);
                // FileMode.Create truncates any existing list, so the whole list is rewritten each
                // time.
                FileStream fs = new FileStream(listFileName, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(fs);

                bw.Write(lstFiles.Count);

                foreach(var fileName in lstFiles)
                {
                    byte[] file = Encoding.UTF8.GetBytes(fileName);
                    var encrFile = csp.EncryptData(file);
                    bw.Write(encrFile.Length);
                    bw.Write(encrFile);
                }

                bw.Close();
                fs.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Очистка
        /// </summary>
        private static void ClearLicFileList()
        {
            // Only names that resolve inside the work directory are deleted, so a bad list entry
            // cannot remove files elsewhere.
            var files = ReadLicFileList();
            foreach(var f in files)
            {
                if(!TryGetPathInWorkDirectory(f, out var fullPath))
                    continue;
                if(File.Exists(fullPath))
                    File.Delete(fullPath);
            }

            if(File.Exists(listFileName))
                File.Delete(listFileName);
        
                        
            if(File.Exists(licenseFileName))
                File.Delete(licenseFileName);
            
            // The key is removed as well, so after clearing, the user has to import the key again
            // before importing a license.
            if(File.Exists(keyFileName))
                File.Delete(keyFileName);

            
            if(File.Exists(licenseLevelFile))
                File.Delete(licenseLevelFile);
        }


        private static void ClearMemory()
        {
            // Resets the static certificates, key and paths, then forces a collection before a
            // window opens. The loader window reloads its own certificates, so it does not depend
            // on these fields.
            x509IssuerPublicCertificate = null;
            x509IssuerPublicCertificate = null;
            alternativeUserRSA = null;

            workDirectory = null;
            commonFileName = null;
            listFileName = null;
            licenseFileName = null;
            keyFileName = null;

            GC.Collect();
        }

        /// <summary>
        /// Копирует все файлы контейнера в папку запуска
        /// </summary>
        /// <param name="fileContainer"></param>
        private static void ParseLicFiles(UserFileContainer fileContainer)
        {
            // Writes the container's files into the work directory and records newly written names
            // in the list file.
            if(fileContainer == null) return;

            try
            {
                // The level file is created only when it does not already exist (CreateNew), so
                // the first SSI license's level is kept. Errors here are ignored so that file
                // extraction still goes ahead.
                if(fileContainer.LicenseInfo.LicenseType == LicenceTypes.SSI)
                {
                    if(!File.Exists(licenseLevelFile))
                    {
                        int level = fileContainer.LicenseInfo.ChallengeCodeType;
                        FileStream fs = new FileStream(licenseLevelFile, FileMode.CreateNew);
                        BinaryWriter bw = new BinaryWriter(fs);
                        bw.Write(level);

                        bw.Close();
                        fs.Close();
                    }
                }
            }
            catch { }

            if(fileContainer.FileCount > 0)
            {
                // Starting from the existing list keeps names from earlier runs, so cleanup still
                // reaches them.
                var deletedFiles = ReadLicFileList();

                foreach(var file in fileContainer.FilesModelList)
                {
                    if(!TryGetPathInWorkDirectory(file.FileName, out var fullWay))
                    {
                        continue;
                    }

                    // Files flagged for rewrite are deleted so the block below writes them fresh;
                    // other existing files are left untouched.
                    if(file.EnableFileRewrite)
                    {
                        File.Delete(fullWay);
                    }

                    //нет файла - то запись
                    if(!File.Exists(fullWay))
                    {
                        File.WriteAllBytes(fullWay, fileContainer.GetFileData(file.FileName));

                        // Checking Contains keeps duplicate names out of the list.
                        if(!deletedFiles.Contains(file.FileName))
                        {
                            deletedFiles.Add(file.FileName);
                        }
                    }
                }

                WriteLicFileList(deletedFiles);
            }
        }

        private static bool TryGetPathInWorkDirectory(string fileName, out string fullPath)
        {
            // Resolves fileName against the work directory and accepts it only if the result stays
            // inside it. For example, with workDirectory C:\App, "..\x.dll" resolves to C:\x.dll
            // and is rejected.
            var basePath = Path.GetFullPath(workDirectory);
            // The trailing separator stops a sibling such as C:\AppOther from passing the prefix
            // check for C:\App.
            if(!basePath.EndsWith(Path.DirectorySeparatorChar))
                basePath += Path.DirectorySeparatorChar;

            // A rooted fileName makes Path.Combine return it as is, and the prefix check then
            // rejects it unless it lies under the work directory.
            fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private static void InitCsp()
        {
            try
            {
                //приватный ключ
                SecureString passSecureString = new SecureString();
                foreach(char c in "CERTIFICATE_PASSWORD_PLACEHOLDER")
                    passSecureString.AppendChar(c);

                byte[] bin;
                byte[] bin1;

                var assembly = Assembly.GetExecutingAssembly();
                using(var ftps = new MemoryStream())
                {
                    // The resource names match those in FormLicenseFileLoader, so both sides use
                    // the same certificates.
                    assembly.GetManifestResourceStream("LicenseFileLoader.crt.UserPrivateCert").CopyTo(ftps);
                    bin = ftps.ToArray();
                }

                using(var memStreamNew = new MemoryStream())
                {
                    assembly.GetManifestResourceStream("LicenseFileLoader.crt.IssuerPublicCert").CopyTo(memStreamNew);
                    bin1 = memStreamNew.ToArray();
                }

                x509UserPrivateCertificate = new X509Certificate2(bin, passSecureString, X509KeyStorageFlags.Exportable);
                x509IssuerPublicCertificate = new X509Certificate2(bin1);

                // The certificates are assigned before this line, so if reading the key file fails
                // they stay set while alternativeUserRSA stays null, because the exception is
                // swallowed.
                alternativeUserRSA = RSA.Create(RSAcsprovider.LoadRsaKeyParametersFromFile(keyFileName));
            }
            catch
            {

            }
        }

        /// <summary>
        /// Чтение файла
        /// </summary>
        /// <param name="fileLicense"></param>
        /// <param name="readCommonFiles"></param>
        /// <returns></returns>
        private static UserFileContainer ReadFiles(string fileLicense, bool readCommonFiles)
        {
            UserFileContainer fileContainer = null;
            try
            {
                // The common container is opened with the private certificate and the user license
                // with the imported RSA key, and both use the issuer certificate.
                if(readCommonFiles)
                {
                    fileContainer = new UserFileContainer(x509UserPrivateCertificate, x509IssuerPublicCertificate);
                }
                else
                {
                    fileContainer = new UserFileContainer(alternativeUserRSA, x509IssuerPublicCertificate);
                }

                fileContainer.LoadLicenceFile(fileLicense);

                var licence = fileContainer.LicenseInfo;
                // Missing license info throws ArgumentNullException and a non-Valid status throws
                // InvalidLicenceException. Main treats both as a reason to clear and reactivate.
                if(licence == null)
                {
                    throw new ArgumentNullException();
                }
                licence.DoExtraValidation();

                if(licence.Status != LicenceStatus.Valid)
                {
                    throw new InvalidLicenceException();
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }

            return fileContainer;
        }

        private static void RunActivationWindow()
        {
            // The static state is cleared before the modal loader opens, and Main returns once it
            // closes.
            ClearMemory();
            FormLicenseFileLoader window = new FormLicenseFileLoader("AppMatrix");
            window.ShowDialog();
        }

        private static void ShowMessageWindow(string message)
        {
            // Like RunActivationWindow, this clears the static state and then shows the message
            // modally.
            ClearMemory();
            FormMessageWindow window = new FormMessageWindow(message);
            window.ShowDialog();
        }
    }
}
