/*
 * Manages a per-user cloud client installation under the local application data folder. It updates
 * and lists client modules, signs in with a client certificate, launches modules with server, port
 * and branch arguments, and creates or removes desktop shortcuts. The certificate in the
 * certificate subfolder feeds both the update checks and the lookup of branch and server used at
 * launch. Modules is the shared state: UpdateClientModulesIfNecessary fills it, DeleteCloudFolder
 * empties it, and CreateDesktopShortCuts reads it and creates nothing while it is empty. Shortcuts
 * target a copy of the running executable kept in the cloud folder, so that copy and the shortcuts
 * must use the same path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using CloudConnector.Adapters;
using CloudConnector.Controls;
using CloudConnector.Domain;
using CloudConnector.Utilities;
using IWshRuntimeLibrary;
using File = System.IO.File;
#pragma warning disable 649

namespace CloudConnector
{
    public class MainViewModel
    {
        /// <summary>
        /// Every shortcut this class creates gets this text, and shortcuts are found again by
        /// comparing it exactly. Changing it leaves shortcuts made with the old text unrecognised.
        /// </summary>
        private const String QuataRenCloudShortCutsDescription = "QuataRen Cloud Client Shortcut";

        /// <summary>
        /// Holds one entry per client module known after an update check. Being observable, it
        /// raises change notifications on each Add and on Clear.
        /// </summary>
        public ObservableCollection<Module> Modules { get; set; }

        public MainViewModel()
        {
            Modules = new ObservableCollection<Module>();
        }
        
        /// <summary>
        /// Returns false if the self-update yields no server version or anything throws. On any
        /// exception it also shows an error box. Entries are appended to Modules without clearing
        /// it first, so each successful call adds another set.
        /// </summary>
        public Boolean UpdateClientModulesIfNecessary()
        {
            try
            {
                var pathToQuataRenCloudFolder = GetPathToQuataRenCloudFolder();
                if (!Directory.Exists(pathToQuataRenCloudFolder))
                {
                    // The folder must exist before the self-update, which receives it as its
                    // working location.
                    Directory.CreateDirectory(pathToQuataRenCloudFolder);
                }
                var pathToClientCertificate = GetPathToClientCertificate();
                var currentServerVersionNumber =
                    ClientModuleUpdateUtility.ExecuteSelfUpdateIfNecessary(pathToClientCertificate, pathToQuataRenCloudFolder);
                // An empty or null version is the only signal that the server check failed.
                if (String.IsNullOrEmpty(currentServerVersionNumber))
                {
                    return false;
                }

                if (!ClientModuleUpdateUtility.AtLeastOneClientNeedsUpdate(currentServerVersionNumber, pathToQuataRenCloudFolder))
                {
                    // When nothing needs updating, one entry is built per normal module
                    // identifier, all marked installed with the server version, instead of asking
                    // the update utility.
                    ClientModuleUpdateUtility.GetNormalClientModuleIdentifiers().ForEach(i =>
                        Modules.Add(new Module()
                        {
                            IsInstalled = true,
                            Description = String.Format(GeneralStrings.VersionWithNumber, currentServerVersionNumber),
                            Identifier = i, Version = currentServerVersionNumber
                        }));
                    return true;
                }
                // The message is chosen before updating: one text when a complete installation is
                // needed, another for a plain update. The call does not branch on the user's
                // answer, so UpdateClientModules runs afterwards regardless.
                EDMessageBox.Show(ClientModuleUpdateUtility.NeedsCompleteInstallation(pathToQuataRenCloudFolder) ? GeneralStrings.CloudIsInstalledMessage
                    : GeneralStrings.UpdateAvailableMessage
                    , GeneralStrings.Attention, GeneralStrings.Continue);
                ClientModuleUpdateUtility.UpdateClientModules(pathToClientCertificate, pathToQuataRenCloudFolder).ForEach(m => Modules.Add(m));
            }
            catch (Exception exception)
            {
                EDTracing.TraceError("Error while updating client modules: {0}", exception);
                EDMessageBox.Show(GeneralStrings.UnrecognizedErrorMessage, GeneralStrings.Error, GeneralStrings.Ok);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tries two routes in order. First it refreshes an existing certificate, then it downloads
        /// a new one through the three-factor flow. Only the download route also copies this
        /// executable into the cloud folder. Exceptions are traced and reported as false.
        /// </summary>
        public Boolean Login()
        {
            try
            {
                var pathToClientCertificate = GetPathToClientCertificate();
                // The null check skips the refresh when no certificate file exists yet, so
                // first-time users go straight to the download.
                if (pathToClientCertificate != null && ClientCertificateUtility.UpdateClientCertificateIfPossible(pathToClientCertificate))
                {
                    return true;
                }
                if (ThreeFactorAuthenticationUtility.DownloadCertificate(GetPathToClientCertificateFolder()))
                {
                    CopyCloudConnectorExeToQuataRenCloudFolderIfNecessary();   
                    return true;
                }
            }
            catch (Exception exception)
            {
                EDTracing.TraceError("Error while login: {0}", exception);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Returns null when the certificate folder is missing or holds no file matching
        /// CloudClientCertificate*.pfx. When several match, the first one Directory.GetFiles
        /// returns is used.
        /// </summary>
        static private String GetPathToClientCertificate()
        {
            var pathToClientCertificateFolder = GetPathToClientCertificateFolder();
            if (!Directory.Exists(pathToClientCertificateFolder))
            {
                return null;
            }
            var files = Directory.GetFiles(pathToClientCertificateFolder, "CloudClientCertificate*.pfx");
            if (files.Length == 0)
            {
                return null;
            }
            return files.First();
        }

        static private String GetPathToClientCertificateFolder()
        {
            return Path.Combine(GetPathToQuataRenCloudFolder(), "QuataRenCertificate");
        }
        
        static public String GetPathToQuataRenCloudFolder()
        {
            // This is a per-user location, so every path built in this class differs per Windows
            // account.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuataRenCloud");
        }

        /// <summary>
        /// Returns true only if the module executable exists, middleware ports were obtained and
        /// Process.Start reported a new process. Every failure is traced and returned as false.
        /// </summary>
        public Boolean LaunchModule(ClientModuleIdentifier identifier, String additionalCmdArgs = null)
        {
            try
            {
                var pathToQuataRenCloudFolder = GetPathToQuataRenCloudFolder();
                var versionNumber = ClientModuleUpdateUtility.GetClientVersionNumber(identifier, pathToQuataRenCloudFolder);
                // For example, ...\QuataRenCloud\QuataRenY\QuataRenY<version>\QuataRenY.exe.
                var pathToModule = Path.Combine(pathToQuataRenCloudFolder, identifier.ToString(),
                    String.Format(@"{0}{1}\{2}.exe", identifier.ToString(), versionNumber, identifier.ToString()));
                if (!File.Exists(pathToModule))
                {
                    EDTracing.TraceError("Could not find path to executable at {0}", pathToModule);
                    return false;
                }
                // Item1 is the branch user name, used for the branch, the ports and the instance
                // number. Item2 is the server URL.
                var branchAndCloudUrl = FindUpdateServiceUtility.GetBranchUserNameAndCloudServerUrl(GetPathToClientCertificate());
                var branchName = FindUpdateServiceUtility.GetBranchNameFromUserName(branchAndCloudUrl.Item1);
                var cloudServerUrl = branchAndCloudUrl.Item2;
                Tuple<Int32, Int32> middlewarePorts;
                // The adapter is disposed right after the port query; only the returned tuple is
                // kept.
                using (var cloudUpdateServiceAdapter = new CloudUpdateServiceAdapter(cloudServerUrl))
                {
                     middlewarePorts = cloudUpdateServiceAdapter.GetMiddlewarePorts(branchAndCloudUrl.Item1);
                }
                if (middlewarePorts == null)
                {
                    EDTracing.TraceError("Could not get middleware port from cloud server url: {0} for branch {1}", cloudServerUrl, branchName);
                    return false;
                }
                var cmdArgs = new StringBuilder();
                // With server <url>, ports 5000 and 5001 and branch B, this yields " -s <url> -mp
                // 5000 -pp 5001 -b B -c". Item1 is passed as -mp and Item2 as -pp.
                cmdArgs.Append(" -s ").Append(cloudServerUrl).Append(" -mp ").Append(middlewarePorts.Item1).Append(" -pp ")
                    .Append(middlewarePorts.Item2).Append(" -b ").Append(branchName).Append(" -c");
                if (!String.IsNullOrWhiteSpace(additionalCmdArgs))
                {
                    cmdArgs.Append(" ").Append(additionalCmdArgs);
                }
                // A missing instance number maps to -1, so only an explicit instance 0 counts as a
                // test instance.
                var isTestInstance = (FindUpdateServiceUtility.GetCloudInstanceNumberFromUserName(branchAndCloudUrl.Item1) ?? -1) == 0;
                if (identifier == ClientModuleIdentifier.QuataRenY && isTestInstance)
                {
                    cmdArgs.Append(" -pat 000100");
                }
                // Disposing the Process object only releases this side's handle. The started
                // module keeps running.
                using (var process = new Process())
                {
                    process.StartInfo = new ProcessStartInfo(pathToModule) {Arguments = cmdArgs.ToString(), UseShellExecute = false};
                    return process.Start();
                }
            }
            catch (Exception exception)
            {
                EDTracing.TraceError("Error while launching module: {0}, Exception: {1}", identifier.ToString(), exception);
            }
            return false;
        }

        /// <summary>
        /// Deletes the whole cloud folder recursively, including certificates and the copied
        /// executable. Modules is cleared only if the delete succeeded. Any failure returns false
        /// without tracing.
        /// </summary>
        public Boolean DeleteCloudFolder()
        {
            try
            {
                Directory.Delete(GetPathToQuataRenCloudFolder(), true);
                Modules.Clear();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public static void CopyCloudConnectorExeToQuataRenCloudFolderIfNecessary()
        {
            try
            {
                var pathToCloudConnectorFolder = Path.Combine(GetPathToQuataRenCloudFolder(),
                    ClientModuleIdentifier.CloudConnector.ToString());
                if (!Directory.Exists(pathToCloudConnectorFolder))
                {
                    Directory.CreateDirectory(pathToCloudConnectorFolder);
                }
                var pathToCloudConnectorExe = Path.Combine(pathToCloudConnectorFolder, "CloudConnector.exe");
                // The copy is skipped only when the target exists and this process already runs
                // from exactly that path. The string comparison is case-sensitive, so a difference
                // in casing alone still triggers an overwriting copy.
                if (!File.Exists(pathToCloudConnectorExe) ||
                    Process.GetCurrentProcess().MainModule.FileName != pathToCloudConnectorExe)
                {
                    File.Copy(Process.GetCurrentProcess().MainModule.FileName, pathToCloudConnectorExe, true);
                }
            }
            catch (Exception exception)
            {
                EDTracing.TraceError("Error while copying cloud connector exe to quataren cloud folder: {0}", exception);
            }
        }

        /// <summary>
        /// Opens every .lnk file on the user's desktop through the Windows Script Host and keeps
        /// those whose description equals the marker text. Returns null, not an empty list, if
        /// anything throws.
        /// </summary>
        public List<String> GetQuataRenCloudDesktopShortCuts()
        {
            try
            {
                return Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "*.lnk")
                    .Where(s =>
                    {
                        var shell = new WshShell();
                        return ((IWshShortcut) shell.CreateShortcut(s)).Description == QuataRenCloudShortCutsDescription;
                    }).ToList();
            }
            catch (Exception exception)
            {
                EDTracing.TraceError("Error getting shortcuts from users desktop: {0}", exception);
                return null;
            }
        }
        
        public Boolean DeleteDesktopShortCuts()
        {
            try
            {
                // A null result from the lookup makes this call throw, which is caught and
                // reported as false.
                GetQuataRenCloudDesktopShortCuts().ForEach(File.Delete);
                return true;
            }
            catch (Exception exception)
            {
                EDTracing.TraceError("Could not delete quataren cloud desktop short cuts: {0}", exception);
                return false;
            }
        }
        
        public Boolean CreateDesktopShortCuts()
        {
            // Without modules there is nothing to make shortcuts for, and QuataRenY is not even
            // started.
            if (!Modules.Any())
            {
                return false;
            }
            
            var pathToCloudConnectorFolder = Path.Combine(GetPathToQuataRenCloudFolder(),
                ClientModuleIdentifier.CloudConnector.ToString());
            
            try {
                // An old Partners.txt is removed first so that the wait below cannot return early
                // on a stale file.
                File.Delete(GetPathToPartnersTxtFile(pathToCloudConnectorFolder));
            }
            catch (Exception exception)
            {
                EDTracing.TraceError("Could not delete partners txt file: {0}", exception);
            }
            
            // QuataRenY is started only to write Partners.txt into the CloudConnector folder. Its
            // return value is ignored; if it fails, the wait simply times out.
            LaunchModule(ClientModuleIdentifier.QuataRenY, "-WriteCloudPartnersToCloudConnectorFolder");
            WaitUntilPartnersTxtFileIsWrittenByQuataRenY(pathToCloudConnectorFolder, TimeSpan.FromSeconds(10));

            // Null means the file was missing or unreadable, which gives one partner-less shortcut
            // per module. An empty file gives an empty list and therefore no shortcuts at all.
            var partners = ReadPartnersFromTextFile(pathToCloudConnectorFolder);
            foreach (var module in Modules)
            {
                try
                {
                    if (partners == null)
                    {
                        CreateDesktopShortCut(module, pathToCloudConnectorFolder, Guid.Empty, String.Empty, 0);
                    }
                    else
                    {
                        foreach (var partner in partners)
                        {
                            CreateDesktopShortCut(module, pathToCloudConnectorFolder, partner.Item3, partner.Item1, partner.Item2);
                        }
                    }
                }
                catch (Exception exception)
                {
                    EDTracing.TraceError("Could not create desktop icon short cuts: {0}", exception);
                    // The first failing module ends the whole method. Shortcuts already written
                    // for earlier modules stay on the desktop.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// i counts the elapsed milliseconds in steps of 100. With 10 seconds, the loop checks at i
        /// = 0, 100, … 9900, so it sleeps at most 100 times, about 10 seconds, and returns as soon
        /// as the file exists.
        /// </summary>
        private void WaitUntilPartnersTxtFileIsWrittenByQuataRenY(String pathToCloudConnectorFolder, TimeSpan maxWaitTime)
        {
            for (var i = 0;
                !File.Exists(GetPathToPartnersTxtFile(pathToCloudConnectorFolder)) && TimeSpan.FromMilliseconds(i) < maxWaitTime;
                i += 100)
            {
                System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(100));
            }
        }

        private static String GetPathToPartnersTxtFile(String pathToCloudConnectorFolder)
        {
            return Path.Combine(pathToCloudConnectorFolder, "Partners.txt");
        }
        
        /// <summary>
        /// Without a partner, Module "X" gets "X Cloud.lnk" and arguments "StartX". With a partner,
        /// it gets "X &lt;partnerName&gt;.lnk" and "StartX -p &lt;guid&gt;". A second shortcut with
        /// the same name overwrites the first.
        /// </summary>
        private void CreateDesktopShortCut(Module module, String pathToCloudConnectorFolder, Guid partnerId, String partnerName, Int32 color)
        {
            var cmdArgs = new StringBuilder();
            cmdArgs.Append(String.Format("Start{0}", module.Identifier.ToString()));
            var pathToIconFile = module.GetPathToIconInInstallationFolder(GetPathToQuataRenCloudFolder());
            var shortCutFileName = String.Format("{0}.lnk", module.Name + " Cloud");
            if (partnerId != Guid.Empty)
            {
                cmdArgs.Append(" -p ").Append(partnerId);
                shortCutFileName = String.Format("{0} {1}.lnk", module.Name, partnerName);
                // A colour of 0 keeps the module's own icon. Only QuataRenY icons are recoloured.
                if (color != 0 && module.Identifier == ClientModuleIdentifier.QuataRenY)
                {
                    var changedIconBytes = ChangeQuataRenYIconColor(File.ReadAllBytes(pathToIconFile), color);
                    // The recoloured icon is stored per partner as <partnerId>.ico in the
                    // QuataRenY folder, so each partner keeps its own colour.
                    pathToIconFile = Path.Combine(GetPathToQuataRenCloudFolder(), ClientModuleIdentifier.QuataRenY.ToString(), String.Format("{0}.ico", partnerId));
                    File.WriteAllBytes(pathToIconFile, changedIconBytes);
                }
            }
            var shell = new WshShell();
            var shortcutAddress = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), shortCutFileName);
            IWshShortcut shortcut = shell.CreateShortcut(shortcutAddress);
            shortcut.Arguments = cmdArgs.ToString();
            shortcut.WorkingDirectory = pathToCloudConnectorFolder;
            // This description is what GetQuataRenCloudDesktopShortCuts matches on to find
            // shortcuts for deletion.
            shortcut.Description = QuataRenCloudShortCutsDescription;
            // Shortcuts start the copy of CloudConnector.exe in the cloud folder with
            // "Start<identifier>", not the module directly. That copy is placed by
            // CopyCloudConnectorExeToQuataRenCloudFolderIfNecessary.
            shortcut.TargetPath = Path.Combine(pathToCloudConnectorFolder, String.Format("{0}.exe", ClientModuleIdentifier.CloudConnector.ToString()));
            shortcut.IconLocation = pathToIconFile;
            shortcut.Save();
        }

        /// <summary>
        /// colorAsInt is unpacked as ARGB, alpha in the top byte. Alpha is never written to pixels.
        /// Reads come from iconBytes and writes go to a copy, so the input array is left unchanged.
        /// </summary>
        private static Byte[] ChangeQuataRenYIconColor(Byte[]iconBytes, Int32 colorAsInt)
        {
            var colorFromIntARGB = Color.FromArgb((colorAsInt >> 0x18) & 0xff, (colorAsInt >> 0x10) & 0xff, (colorAsInt >> 8) & 0xff, colorAsInt & 0xff);
            var changedIconBytes = iconBytes.ToArray();
            var greenFromQuataRenYIcon = Color.FromArgb(0x96, 0xb0, 0x51);
            // The ICO header stores the image count little-endian at bytes 4 and 5. Directory
            // entries of 16 bytes start at byte 6.
            var iconImageCount = iconBytes[4] + (256 * iconBytes[5]);
            for (var i = 0; i < iconImageCount; i++)
            {
                // These read each entry's image byte size (entry offset 8) and data offset (entry
                // offset 12) as little-endian 32-bit values.
                var currentIconSize = iconBytes[(i * 0x10) + 14] + (iconBytes[(i * 0x10) + 15] << 0x8) +
                                      (iconBytes[(i * 0x10) + 16] << 0x10) + (iconBytes[(i * 0x10) + 17] << 0x18);
                var addressOfCurrentIcon = iconBytes[(i * 0x10) + 18] + (iconBytes[(i * 0x10) + 19] << 0x8) +
                                           (iconBytes[(i * 0x10) + 20] << 0x10) + (iconBytes[(i * 0x10) + 21] << 0x18);
                
                // The first byte of the bitmap header is its size, so pixels start right after it.
                // Byte 14 is the low byte of the bits-per-pixel field.
                int bitmapHeaderSize = iconBytes[addressOfCurrentIcon];
                if (iconBytes[addressOfCurrentIcon + 14] >= 8)
                {
                // Pixels are stepped 4 bytes at a time in blue, green, red, alpha order.
                for (var offsetToPixels = addressOfCurrentIcon + bitmapHeaderSize; offsetToPixels + 4 < addressOfCurrentIcon + currentIconSize; offsetToPixels += 4)
                {
                    var red = iconBytes[offsetToPixels + 2];
                    var green = iconBytes[offsetToPixels + 1];
                    var blue = iconBytes[offsetToPixels + 0];
                    // Only pixels with green greater than red and red greater than blue are
                    // recoloured. All other pixels are copied unchanged.
                    if (green <= red || red <= blue)
                    {
                        continue;
                    }

                    // Lightness runs from 0 at the reference green level of 176 to 1 at 255, and
                    // levels below 176 are clamped to 0. For target red (255,0,0), green 176 gives
                    // (255,0,0), green 255 gives white, and green 215 gives lightness 39/79 ≈
                    // 0.49, so about (255,125,125).
                    var lightness = ((Double)green - greenFromQuataRenYIcon.G) / (0xff - greenFromQuataRenYIcon.G);
                    lightness = Math.Max(lightness, 0.0);
                    var setRed = (Int32)(colorFromIntARGB.R + lightness * (0xff - colorFromIntARGB.R));
                    var setGreen = (Int32)(colorFromIntARGB.G + lightness * (0xff - colorFromIntARGB.G));
                    var setBlue = (Int32)(colorFromIntARGB.B + lightness * (0xff - colorFromIntARGB.B));
                    changedIconBytes[offsetToPixels + 2] = (Byte)setRed;
                    changedIconBytes[offsetToPixels + 1] = (Byte)setGreen;
                    changedIconBytes[offsetToPixels + 0] = (Byte)setBlue;
                }
                }
            }
            return changedIconBytes;
        }

        /// <summary>
        /// Each line must read "name;color;guid". Colour is parsed as Int32 and then used as the
        /// ARGB value. Any bad line or a missing file turns the whole result into null.
        /// </summary>
        static private List<Tuple<String, Int32, Guid>> ReadPartnersFromTextFile(String pathToCloudConnectorFolder)
        {
            try
            {
                var lines = File.ReadAllLines(GetPathToPartnersTxtFile(pathToCloudConnectorFolder));
                return
                    lines.Select(line =>
                    {
                        var splittedLine = line.Split(';');
                        return new Tuple<String, Int32, Guid>(splittedLine[0], Int32.Parse(splittedLine[1]), Guid.Parse(splittedLine[2]));
                    }).ToList();
            }
            catch (Exception exception)
            {
                EDTracing.TraceError("Could not read partners from partners.txt: {0}", exception);
                return null;
            }
        }

        /// <summary>
        /// Registers the CloudConnector copy in the cloud folder, with argument
        /// StartCloudPaymentTerminalManager, under the current user's Run key. The value is
        /// rewritten only when it differs. A missing Run key ends the method silently, and any
        /// other error is traced.
        /// </summary>
        public void CopyPaymentTerminalMangerIntoAutoStart()
        {
            const String Cptm = "CloudPaymentTerminalManager";
            
            try
            {
                var pathToExe = Path.Combine(GetPathToQuataRenCloudFolder(), ClientModuleIdentifier.CloudConnector.ToString(),
                    String.Format("{0}.exe", ClientModuleIdentifier.CloudConnector.ToString()));
                EDTracing.TraceInformation("Adding CloudPaymentTerminalManager at: {0} with arguments: StartCloudPaymentTerminalManager to autostart", pathToExe);
                const String runKeyString = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
                using (var runKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(runKeyString, true))
                {
                    if (runKey == null)
                    {
                        return;
                    }
                    // The path is quoted so that spaces in the user profile path do not split the
                    // command.
                    var value = String.Format("\"{0}\" {1}", pathToExe, "StartCloudPaymentTerminalManager");
                    var currentRegistryValue = runKey.GetValue(Cptm);
                    if (currentRegistryValue == null || currentRegistryValue.ToString() != value)
                    {
                        runKey.SetValue(Cptm, value);   
                    }
                }
            }
            catch (Exception exception)
            {
                EDTracing.TraceError("Error adding call detection to autostart: {0}", exception);
            }
        }
    }
}
