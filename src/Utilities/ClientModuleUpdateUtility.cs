/*
 * Keeps the locally installed client modules in step with the update service. A module's installed
 * version is read from the names of its version subfolders under the cloud folder. That version
 * goes to the service along with the branch user name and service URL found from the client
 * certificate. Each answer is a tuple of file bytes and version string, and the code here decides
 * whether that means keep, uninstall, or reinstall through ClientModuleInstallUtility. The
 * connector itself is updated separately, by replacing its own running executable and restarting
 * with the same arguments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using CloudConnector.Adapters;
using CloudConnector.Domain;
using CloudConnector.Views;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace CloudConnector.Utilities
{
    public static class ClientModuleUpdateUtility
    {
        #region Fields

        /// <summary>
        /// Version reported for a module whose folder is missing or has no version subfolders. It
        /// is sent to the service as the current version, and for QuataRenY it makes
        /// NeedsCompleteInstallation true.
        /// </summary>
        public const string ModuleNotInstalledVersionNumber = "0.0.0.0";

        #endregion

        #region Public Methods

        public static List<Module> UpdateClientModules(string pathToClientCertificate, string pathToCloudFolder)
        {
            // Collects the modules to list, each marked installed with its version; the payment
            // terminal manager is processed but never returned. The certificate lookup happens
            // once, while a new service adapter is created and disposed for every module.
            var updatedClientModules = new List<Module>();
            var clientModuleIdentifiers = GetNormalClientModuleIdentifiers();
            // The payment terminal manager is installed and updated with the others, but not listed.
            clientModuleIdentifiers.Add(ClientModuleIdentifier.CloudPaymentTerminalManager);
            var result = FindUpdateServiceUtility.GetBranchUserNameAndCloudServerUrl(pathToClientCertificate);
            var userName = result.Item1;
            var updateServiceUrl = result.Item2;
            foreach (var identifier in clientModuleIdentifiers)
            {
                var currentVersionNumber = GetClientVersionNumber(identifier, pathToCloudFolder);
                Tuple<byte[], string> latestVersionTuple;
                using (var updateServiceAdapter = new CloudUpdateServiceAdapter(updateServiceUrl))
                {
                    latestVersionTuple = updateServiceAdapter.DownloadLatestVersion(userName, identifier.ToString(), currentVersionNumber, Environment.Is64BitOperatingSystem);
                }
                if (latestVersionTuple == null)
                {
                    if (identifier != ClientModuleIdentifier.CloudPaymentTerminalManager)
                    {
                        updatedClientModules.Add(new Module
                                                 {
                                                     IsInstalled = true,
                                                     Description = string.Format(GeneralStrings.VersionWithNumber, currentVersionNumber),
                                                     Identifier = identifier,
                                                     Version = currentVersionNumber
                                                 });
                    }
                    continue;
                }
                var newerVersionNumber = latestVersionTuple.Item2;
                // An answer with an empty version uninstalls the module and leaves it out of the
                // list.
                if (string.IsNullOrEmpty(newerVersionNumber))
                {
                    ClientModuleInstallUtility.UninstallModule(pathToCloudFolder, identifier);
                    continue;
                }
                var updatedClient = new Module
                {
                    Version = newerVersionNumber,
                    Identifier = identifier,
                    IsInstalled = true,
                    Description = string.Format(GeneralStrings.VersionWithNumber, newerVersionNumber)
                };

                // The module is listed before installation runs, so it appears with the new
                // version even if the old copy cannot be removed below.
                if (identifier != ClientModuleIdentifier.CloudPaymentTerminalManager)
                {
                    updatedClientModules.Add(updatedClient);
                }

                // The old version is removed first, and the downloaded bytes are installed only if
                // that succeeded; otherwise an error box is shown and the loop moves on to the
                // next module.
                if (ClientModuleInstallUtility.UninstallModule(pathToCloudFolder, identifier))
                {
                    ClientModuleInstallUtility.InstallModule(pathToCloudFolder, updatedClient, latestVersionTuple.Item1);
                }
                else
                {
                    MessageBox.Show(GeneralStrings.CouldNotInstallModule, GeneralStrings.Error);
                }
            }
            return updatedClientModules;
        }

        public static string ExecuteSelfUpdateIfNecessary(string pathToClientCertificate, string pathToQuataRenCloudFolder)
        {
            // Asks the service for the newest connector, passing an empty current version. A null
            // answer is traced and reported and returns null. An answer without bytes returns its
            // version string unchanged. An answer with bytes replaces the executable and returns
            // null.
            var result = FindUpdateServiceUtility.GetBranchUserNameAndCloudServerUrl(pathToClientCertificate);
            var userName = result.Item1;
            var updateServiceUrl = result.Item2;
            Tuple<byte[], string> latestVersionTuple;
            using (var updateServiceAdapter = new CloudUpdateServiceAdapter(updateServiceUrl))
            {
                latestVersionTuple = updateServiceAdapter.DownloadLatestVersion(userName,
                                                                                ClientModuleIdentifier.CloudConnector.ToString(),
                                                                                string.Empty,
                                                                                Environment.Is64BitOperatingSystem);
            }
            if (latestVersionTuple == null)
            {
                EDTracing.TraceError("Could not get latest version of cloud connector from the update service with url: {0}", updateServiceUrl);
                MessageBox.Show(GeneralStrings.UnrecognizedErrorMessage, GeneralStrings.Error);
                return null;
            }
            if (latestVersionTuple.Item1 == null)
            {
                return latestVersionTuple.Item2;
            }
            MessageBox.Show(GeneralStrings.CloudConnectorSelfUpdateMessage, GeneralStrings.Attention);
            var newCloudConnectorExeBytes = latestVersionTuple.Item1;
            var pathToCloudConnectorExe = Path.Combine(pathToQuataRenCloudFolder,
                                                       ClientModuleIdentifier.CloudConnector.ToString(),
                                                       string.Format("{0}.exe", ClientModuleIdentifier.CloudConnector));
            var runningExePath = Process.GetCurrentProcess().MainModule.FileName;

            // Replacement is tried up to 30 times with 500 ms pauses, about 15 seconds in all,
            // because files of the killed processes may still be locked; only if every try fails
            // is an error shown.
            for (var i = 0; i < 30; i++)
            {
                if (ReplaceCloudConnectorExe(newCloudConnectorExeBytes, pathToCloudConnectorExe, runningExePath))
                {
                    return null;
                }
                Thread.Sleep(500);
            }
            MessageBox.Show(GeneralStrings.CouldNotInstallModule, GeneralStrings.Error);
            return null;
        }

        public static bool AtLeastOneClientNeedsUpdate(string currentServerVersionNumber, string pathToQuataRenCloudFolder)
        {
            return GetNormalClientModuleIdentifiers().Any(i => GetClientVersionNumber(i, pathToQuataRenCloudFolder) != currentServerVersionNumber);
        }

        public static List<ClientModuleIdentifier> GetNormalClientModuleIdentifiers()
        {
            // Every ClientModuleIdentifier value except CloudConnector and
            // CloudPaymentTerminalManager, in enum order.
            return Enum.GetValues(typeof (ClientModuleIdentifier)).Cast<ClientModuleIdentifier>().Where(i => i != ClientModuleIdentifier.CloudConnector && i != ClientModuleIdentifier.CloudPaymentTerminalManager).ToList();
        }

        #endregion

        #region Private Methods

        private static bool ReplaceCloudConnectorExe(byte[] newCloudConnectorExeBytes, string pathToCloudConnectorExe, string runningExePath)
        {
            // Any exception gives false, and the caller then retries.
            try
            {
                var currentProcess = Process.GetCurrentProcess();
                // Other processes with the same name are killed, and kill failures are ignored, so
                // they let go of the executable before it is replaced.
                var allProcesses = Process.GetProcessesByName(currentProcess.ProcessName);
                foreach (var process in allProcesses)
                {
                    if (process.Id != currentProcess.Id)
                    {
                        try
                        {
                            process.Kill();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // The copy in the cloud folder is rewritten directly only when it is not the
                // running file; the running file is handled below.
                if (pathToCloudConnectorExe != runningExePath)
                {
                    File.Delete(pathToCloudConnectorExe);
                    File.WriteAllBytes(pathToCloudConnectorExe, newCloudConnectorExeBytes);
                }

                // The running executable is never overwritten in place. It is renamed to its name
                // plus .bak, and any earlier backup is deleted first because File.Move fails when
                // the target exists. The new bytes are then written under the original name.
                var runningExePathWithBackupExtension = string.Format("{0}.bak", runningExePath);
                if (File.Exists(runningExePathWithBackupExtension))
                {
                    File.Delete(runningExePathWithBackupExtension);
                }
                File.Move(runningExePath, runningExePathWithBackupExtension);
                File.WriteAllBytes(runningExePath, newCloudConnectorExeBytes);

                // The new process gets the current arguments except the first, which is the
                // executable path, each wrapped in quotes; StartScheduler followed by a partner id
                // G becomes "StartScheduler" "G".
                using (var newCloudConnectorProcess = new Process
                                                      {
                                                          StartInfo = new ProcessStartInfo(runningExePath)
                                                                      {
                                                                          Arguments = string.Join(" ", Environment.GetCommandLineArgs().Skip(1).Select(a => string.Format("\"{0}\"", a))),
                                                                          UseShellExecute = false
                                                                      }
                                                      })
                {
                    // This instance shuts down only if the new process started, but true is
                    // returned either way, so the caller stops retrying.
                    if (newCloudConnectorProcess.Start())
                    {
                        Application.Current.Shutdown();
                    }
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string GetClientVersionNumber(ClientModuleIdentifier identifier, string pathToQuataRenCloudFolder)
        {
            var pathToModuleFolder = Path.Combine(pathToQuataRenCloudFolder, identifier.ToString());
            if (!Directory.Exists(pathToModuleFolder))
            {
                return ModuleNotInstalledVersionNumber;
            }

            var directories = Directory.GetDirectories(pathToModuleFolder).Where(s => s.Contains(identifier.ToString()))
                                       .Select(Path.GetFileName).Select(s => s.Replace(identifier.ToString(), string.Empty).Trim());
            var existingVersionNumbers = directories.ToList();
            if (!existingVersionNumbers.Any())
            {
                return ModuleNotInstalledVersionNumber;
            }
            if (existingVersionNumbers.Count == 1)
            {
                return existingVersionNumbers.First();
            }
            // With several folders, the pick starts at the first entry and is replaced by each
            // version s for which VersionComparer.CompareVersionNumbers(pick, s) is positive.
            var highestVersion = existingVersionNumbers.First();
            existingVersionNumbers.ForEach(s =>
                                           {
                                               if (VersionComparer.CompareVersionNumbers(highestVersion, s) > 0)
                                               {
                                                   highestVersion = s;
                                               }
                                           });
            return highestVersion;
        }

        public static bool NeedsCompleteInstallation(string pathToQuataRenCloudFolder)
        {
            // Only the QuataRenY folder is checked; if it has no installed version, the whole
            // installation counts as missing.
            return GetClientVersionNumber(ClientModuleIdentifier.QuataRenY, pathToQuataRenCloudFolder) == ModuleNotInstalledVersionNumber;
        }

        #endregion
    }
}
