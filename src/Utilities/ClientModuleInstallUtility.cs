/*
 * Installs and removes client modules, each in a subfolder of the cloud folder named by the module
 * identifier's string form. Installing writes the zip bytes to "<identifier>.zip" inside that
 * subfolder, unpacks them there and deletes the zip. Uninstalling first kills matching processes
 * and then deletes the subfolder recursively.
 */
using System;
using System.Diagnostics;
using System.IO;
using CloudConnector.Domain;
using System.Windows;

namespace CloudConnector.Utilities
{
    public static class ClientModuleInstallUtility
    {
        public static void InstallModule(string pathToCloudFolder, Module module, byte[] moduleAsZipFile)
        {
            try
            {
                // For example, an identifier whose string form is "X" gives the folder "<cloud
                // folder>\X" and the zip "<cloud folder>\X\X.zip".
                var pathToModuleFolder = Path.Combine(pathToCloudFolder, module.Identifier.ToString());
                if (!Directory.Exists(pathToModuleFolder))
                {
                    Directory.CreateDirectory(pathToModuleFolder);
                }
                var pathToZipFile = Path.Combine(pathToModuleFolder, module.Identifier + ".zip");
                if (File.Exists(pathToZipFile))
                {
                    File.Delete(pathToZipFile);
                }
                File.WriteAllBytes(pathToZipFile, moduleAsZipFile);
                ZipUtility.UnpackZipFile(pathToZipFile, pathToModuleFolder);
                File.Delete(pathToZipFile);
            }
            catch (Exception)
            {
                // Any failure is reported only through this message box, and the caller gets no
                // result. A zip written before the failure may remain in the folder.
                MessageBox.Show(GeneralStrings.CouldNotInstallModule, GeneralStrings.Error);
            }
        }

        public static bool UninstallModule(string pathToCloudFolder, ClientModuleIdentifier identifier)
        {
            var pathToModuleFolder = Path.Combine(pathToCloudFolder, identifier.ToString());
            try
            {
                // Running module processes can hold files open, which would make the recursive
                // delete throw.
                KillAllRunningProcesses(identifier);
                if (Directory.Exists(pathToModuleFolder))
                {
                    Directory.Delete(pathToModuleFolder, true);
                }
                // This also returns true when the module folder did not exist.
                return true;
            }
            catch (Exception exception)
            {
                EDTracing.TraceError("Could not uninstall module with identifier {0}: {1}", identifier.ToString(), exception);
                return false;
            }
        }

        /// <summary>
        /// Errors are traced and swallowed, so the uninstall still goes on to delete the folder
        /// even if killing failed.
        /// </summary>
        private static void KillAllRunningProcesses(ClientModuleIdentifier identifier)
        {
            try
            {
                var allProcesses = Process.GetProcessesByName(identifier.ToString());
                foreach (var process in allProcesses)
                {
                    // A process is killed only if its name matches exactly and its main module
                    // path contains the fixed text. A MainModule access that throws ends the loop
                    // for all remaining processes.
                    if (process.ProcessName == identifier.ToString() && process.MainModule != null && process.MainModule.FileName.Contains("QuataRen"))
                    {
                        process.Kill();
                    }
                }
            }
            catch (Exception exception)
            {
                EDTracing.TraceError("Could not kill process: {0}", exception);
            }
        }
    }
}
