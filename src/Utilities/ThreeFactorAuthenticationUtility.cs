/*
 * Runs an interactive sign-in that ends with a client certificate file on disk. A login dialog
 * collects credentials, and the user name yields a cloud instance and a branch. The server then
 * sends an SMS code, and a second dialog collects it before the certificate bytes are downloaded
 * and written. Each failed step shows a message and restarts by calling itself. The flow ends only
 * on success, a cancelled dialog or a caught exception.
 */
using System;
using System.IO;

using CloudConnector.Adapters;
using CloudConnector.Controls;
using CloudConnector.Views;

namespace CloudConnector.Utilities {
    public static class ThreeFactorAuthenticationUtility {
        /// <summary>
        /// Prefix of the saved .pfx file name; an underscore and the user name follow it.
        /// </summary>
        private const string CloudClientCertificateRootName = "CloudClientCertificate";


        /// <summary>
        /// Downloads the certificate.
        /// </summary>
        /// <param name="pathToClientCertificateFolder">The path to client certificate folder.</param>
        /// <returns><c>true</c> if the certificate was downloaded successfully; otherwise <c>false</c></returns>
        public static bool DownloadCertificate(string pathToClientCertificateFolder) {
            try {
                var loginView = new LoginView {Owner = System.Windows.Application.Current.MainWindow, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner};
                // Cancelling or closing the login dialog ends the whole flow with false.
                if (loginView.ShowDialog() != true) {
                    return false;
                }
                if (!CheckInternetConnectionUtility.IsInternetConnectionAvailable()) {
                    EDMessageBox.Show(GeneralStrings.InternetConnectionCouldNotBeVerified, GeneralStrings.Error, GeneralStrings.Ok);
                    // Retries from the login dialog so the user can re-enter details or cancel;
                    // there is no retry limit.
                    return DownloadCertificate(pathToClientCertificateFolder);
                }
                var cloudInstanceNumber = FindUpdateServiceUtility.GetCloudInstanceNumberFromUserName(loginView.UserName);
                // A null number, or one FindUpdateServiceUtility rejects, means the user name does
                // not map to a known cloud instance.
                if (cloudInstanceNumber == null || !FindUpdateServiceUtility.IsValidCloudInstanceNumber(cloudInstanceNumber.Value)) {
                    EDMessageBox.Show(GeneralStrings.WrongUserNameMessage, GeneralStrings.Error, GeneralStrings.Ok);
                    return DownloadCertificate(pathToClientCertificateFolder);
                }
                var branchName = FindUpdateServiceUtility.GetBranchNameFromUserName(loginView.UserName);
                if (string.IsNullOrEmpty(branchName)) {
                    EDMessageBox.Show(GeneralStrings.WrongUserNameMessage, GeneralStrings.Error, GeneralStrings.Ok);
                    return DownloadCertificate(pathToClientCertificateFolder);
                }
                // The adapter is disposed when this block ends, after the SMS step has returned.
                using (var adapter = new CloudFirstAuthenticationAdapter(FindUpdateServiceUtility.GetCloudServerUrl(cloudInstanceNumber.Value))) {
                    // The password goes through SecureLiteralsUtility before sending. A non-empty
                    // third tuple item is treated as a server error message.
                    var result = adapter.SendSmsCode(branchName, loginView.UserName, SecureLiteralsUtility.Obfuscate(loginView.Password));
                    var message = result.Item3;
                    if (!string.IsNullOrEmpty(message)) {
                        EDMessageBox.Show(message, GeneralStrings.Error, GeneralStrings.Ok);
                        return DownloadCertificate(pathToClientCertificateFolder);
                    }
                    var branchId = result.Item1;
                    var codeId = result.Item2;
                    // Instance number 0 marks a demo server branch, which skips the SMS dialog in
                    // the next step.
                    var isDemoServerBranch = cloudInstanceNumber.Value == 0;
                    return EnterSmsCodeAndInstallCertificate(adapter, branchId, codeId, loginView.UserName, SecureLiteralsUtility.Obfuscate(loginView.Password),
                            pathToClientCertificateFolder, isDemoServerBranch);
                }
            } catch (Exception e) {
                // Exceptions from this call, including those from the SMS step, end the flow with
                // false. The message shown depends on whether the connection check passes at that
                // moment.
                EDTracing.TraceError("Error while three factor authentication: {0}", e);
                EDMessageBox.Show(CheckInternetConnectionUtility.IsInternetConnectionAvailable() ? GeneralStrings.UnrecognizedErrorMessage : GeneralStrings.InternetConnectionCouldNotBeVerified,
                        GeneralStrings.Error,
                        GeneralStrings.Ok);
                return false;
            }
        }




        /// <summary>
        /// Collects the SMS code, downloads the certificate with it and saves the file. It returns
        /// false only when the dialog is cancelled and lets exceptions reach the caller's handler.
        /// </summary>
        private static bool EnterSmsCodeAndInstallCertificate(CloudFirstAuthenticationAdapter adapter, Guid branchId, Guid smsCodeId, string userName, string obfuscatedPassword,
            string pathToClientCertificateFolder, bool isDemoServer) {
            var enterSmsDialog = new EnterSmsCodeView {Owner = System.Windows.Application.Current.MainWindow, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner};
            if (isDemoServer) {
                // For demo branches the dialog is skipped and a fixed code is set directly.
                enterSmsDialog.SmsCode = SecureLiteralsUtility.DeObfuscate(@"");
            } else if (enterSmsDialog.ShowDialog() != true) {
                return false;
            }
            var result = adapter.DownloadCertificate(branchId, userName, obfuscatedPassword, smsCodeId, SecureLiteralsUtility.Obfuscate(enterSmsDialog.SmsCode));
            var message = result.Item2;
            // A non-empty second tuple item means the download failed.
            if (!string.IsNullOrEmpty(message)) {
                EDMessageBox.Show(message, GeneralStrings.Error, GeneralStrings.Ok);
                // Retries pass false for the demo flag, so after a failed attempt the dialog is
                // shown even for a demo branch.
                return EnterSmsCodeAndInstallCertificate(adapter, branchId, smsCodeId, userName, obfuscatedPassword, pathToClientCertificateFolder, false);
            }
            // For user name user1 this gives CloudClientCertificate_user1.pfx.
            var certificateFileName = string.Format("{0}_{1}.pfx", CloudClientCertificateRootName, userName);
            if (!Directory.Exists(pathToClientCertificateFolder)) {
                // Creates the folder on demand, including any missing parent folders.
                Directory.CreateDirectory(pathToClientCertificateFolder);
            }
            // An existing file with the same name is overwritten.
            File.WriteAllBytes(Path.Combine(pathToClientCertificateFolder, certificateFileName), result.Item1);
            return true;
        }
    }
}
