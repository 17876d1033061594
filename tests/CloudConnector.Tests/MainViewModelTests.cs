/*
 * Exercises MainViewModel against a temporary folder from TestFolder. The tests cover launching a
 * module that has no installed executable, uninstalling, creating desktop shortcuts and
 * registering autostart in the current user's Run key. Each test expects the view model's desktop
 * and cloud folder to be the paths TestFolder exposes, so the files the view model writes are
 * checked there. Only the registry test touches state outside that folder, so it restores the HKCU
 * hive itself.
 */
using System.IO;
using System.Linq;
using CloudConnector.Domain;
using IWshRuntimeLibrary;
using Microsoft.Win32;
using Xunit;

namespace CloudConnector.Tests
{
    public class MainViewModelTests
    {
        [Fact]
        public void LaunchingAModuleWithoutItsExeFails()
        {
            using (new TestFolder())
            {
                // No Scheduler folder exists in the fresh cloud folder, so LaunchModule has to
                // report false instead of starting anything.
                Assert.False(new MainViewModel().LaunchModule(ClientModuleIdentifier.Scheduler));
            }
        }

        [Fact]
        public void UninstallDeletesTheCloudFolderAndTheConnectorsShortcutsOnly()
        {
            using (var folder = new TestFolder())
            {
                var viewModel = new MainViewModel();
                // Registering a module lets the test check that deleting the cloud folder also
                // empties Modules.
                viewModel.Modules.Add(new Module { Identifier = ClientModuleIdentifier.Scheduler });
                Directory.CreateDirectory(Path.Combine(folder.CloudFolder, "Scheduler", "Scheduler1.0.0.0"));
                var shell = new WshShell();
                // The test expects shortcuts to be matched by this Description, so only this one
                // should be deleted, while Other.lnk, which has a different description, must
                // survive.
                var connectorShortcut = shell.CreateShortcut(Path.Combine(folder.Desktop, "Scheduler Cloud.lnk"));
                connectorShortcut.Description = "QuataRen Cloud Client Shortcut";
                connectorShortcut.Save();
                var otherShortcut = shell.CreateShortcut(Path.Combine(folder.Desktop, "Other.lnk"));
                otherShortcut.Description = "Other";
                otherShortcut.Save();

                Assert.True(viewModel.DeleteDesktopShortCuts());
                Assert.True(viewModel.DeleteCloudFolder());

                Assert.Equal(new[] { "Other.lnk" }, Directory.GetFiles(folder.Desktop).Select(Path.GetFileName));
                Assert.False(Directory.Exists(folder.CloudFolder));
                Assert.Empty(viewModel.Modules);
                // Once the folder is gone, a second delete reports false because nothing is left
                // to remove.
                Assert.False(viewModel.DeleteCloudFolder());
            }
        }

        [Fact]
        public void DesktopShortcutsStartEachModuleThroughTheConnector()
        {
            using (var folder = new TestFolder())
            {
                var viewModel = new MainViewModel();
                // With no modules registered, creation returns false and writes no shortcut.
                Assert.False(viewModel.CreateDesktopShortCuts());
                Assert.Empty(Directory.GetFiles(folder.Desktop));

                viewModel.Modules.Add(new Module { Identifier = ClientModuleIdentifier.Scheduler });
                viewModel.Modules.Add(new Module { Identifier = ClientModuleIdentifier.QuataRenY });
                Assert.True(viewModel.CreateDesktopShortCuts());

                var shell = new WshShell();
                // CreateShortcut on an existing .lnk path loads that shortcut, so TargetPath and
                // Arguments read back what the view model saved.
                var scheduler = shell.CreateShortcut(Path.Combine(folder.Desktop, "Scheduler Cloud.lnk"));
                var quataRenY = shell.CreateShortcut(Path.Combine(folder.Desktop, "QuataRen Y Cloud.lnk"));
                var connectorExe = Path.Combine(folder.CloudFolder, "CloudConnector", "CloudConnector.exe");
                Assert.Equal(connectorExe, scheduler.TargetPath);
                // Every shortcut targets the single connector executable and selects its module
                // with an argument of Start followed by the identifier name.
                Assert.Equal("StartScheduler", scheduler.Arguments);
                Assert.Equal(connectorExe, quataRenY.TargetPath);
                Assert.Equal("StartQuataRenY", quataRenY.Arguments);
                // A count of exactly two files confirms one shortcut per module and nothing else.
                Assert.Equal(2, Directory.GetFiles(folder.Desktop).Length);
            }
        }

        [Fact]
        public void AutostartRunsThePaymentTerminalManagerThroughTheConnector()
        {
            // This finds the shortest prefix of the Run path missing under HKCU. For example, if
            // only Run is missing it is the full Run path, and if every level exists it is null.
            // The result records what this test itself creates.
            const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            var parts = RunKey.Split('\\');
            var createdKey = Enumerable.Range(1, parts.Length).Select(i => string.Join(@"\", parts.Take(i)))
                .FirstOrDefault(path =>
                {
                    using (var key = Registry.CurrentUser.OpenSubKey(path))
                    {
                        return key == null;
                    }
                });
            // Ensures the Run key exists so the view model can write its value; the handle is only
            // needed for creation and is disposed at once.
            Registry.CurrentUser.CreateSubKey(RunKey).Dispose();
            using (var folder = new TestFolder())
            {
                try
                {
                    new MainViewModel().CopyPaymentTerminalMangerIntoAutoStart();

                    using (var runKey = Registry.CurrentUser.OpenSubKey(RunKey))
                    {
                        // The executable path is quoted, since it may contain spaces, and the
                        // start argument follows it.
                        Assert.Equal("\"" + Path.Combine(folder.CloudFolder, "CloudConnector", "CloudConnector.exe") + "\" StartCloudPaymentTerminalManager",
                            runKey.GetValue("CloudPaymentTerminalManager"));
                    }
                }
                finally
                {
                    // Restores the hive: it removes the whole tree the test created, or, if the
                    // key existed before, only the value, with false so that a missing value does
                    // not throw.
                    if (createdKey != null)
                    {
                        Registry.CurrentUser.DeleteSubKeyTree(createdKey);
                    }
                    else
                    {
                        using (var runKey = Registry.CurrentUser.OpenSubKey(RunKey, true))
                        {
                            runKey.DeleteValue("CloudPaymentTerminalManager", false);
                        }
                    }
                }
            }
        }
    }
}
