/*
 * Renews a client certificate file through a cloud update service. It reads the current
 * certificate bytes, derives the user name and service URL from the same file, and asks the
 * service whether a renewal is due. If the service returns new bytes, they replace the file. On
 * any exception it traces the error and checks connectivity: without a connection the user is
 * warned and the file is kept, otherwise the file is deleted. Either way the method then returns
 * false.
 */
using System;
using System.IO;
using System.Windows;
using CloudConnector.Adapters;
using CloudConnector.Controls;

namespace CloudConnector.Utilities
{
    public static class ClientCertificateUtility
    {
        #region Public methods

        public static bool UpdateClientCertificateIfPossible(string pathToClientCertificateFile)
        {
            try
            {
                var oldCertificateBytes = File.ReadAllBytes(pathToClientCertificateFile);
                var result = FindUpdateServiceUtility.GetBranchUserNameAndCloudServerUrl(pathToClientCertificateFile);
                var userName = result.Item1;
                var updateServiceUrl = result.Item2;
                using (var updateServiceAdapter = new CloudUpdateServiceAdapter(updateServiceUrl))
                {
                    var certificateBytesTuple = updateServiceAdapter.RenewCertificateIfNecessary(userName, oldCertificateBytes);
                    // Item2 false means the service made no renewal, so the existing file stays
                    // untouched and the call counts as success.
                    if (!certificateBytesTuple.Item2)
                    {
                        return true;
                    }
                    // The old file is deleted before the null check, so a renewal that yields null
                    // bytes leaves no certificate on disk and returns false.
                    File.Delete(pathToClientCertificateFile);
                    var newCertificateBytes = certificateBytesTuple.Item1;
                    if (newCertificateBytes == null)
                    {
                        return false;
                    }
                    File.WriteAllBytes(pathToClientCertificateFile, newCertificateBytes);
                    return true;
                }
            }
            catch (Exception exception)
            {
                // This inner try exists because the delete or the message box can themselves
                // throw, and such errors are only traced so that the method still returns false.
                try
                {
                    EDTracing.TraceError("Error while updating client certificates: {0}", exception);
                    if (!CheckInternetConnectionUtility.IsInternetConnectionAvailable())
                    {
                        EDTracing.TraceWarning("Internet connection could not be verified...");
                        EDMessageBox.Show(GeneralStrings.InternetConnectionCouldNotBeVerified, GeneralStrings.Error);
                    }
                    else
                    {
                        // With a working connection, the failure is not put down to the network,
                        // so the certificate file is removed.
                        File.Delete(pathToClientCertificateFile);
                    }
                }
                catch (Exception exp)
                {
                    EDTracing.TraceError("Could not delete client certificate file: {0}", exp);
                }
                return false;
            }
        }

        #endregion
    }
}
