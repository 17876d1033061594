/*
 * Checks how installed modules are detected from versioned subfolders of a cloud folder, how that
 * drives the install and update decisions, and how version strings compare. The utilities take the
 * cloud folder as an argument, so the test passes the TestFolder root directly.
 */
using System.IO;
using CloudConnector.Domain;
using CloudConnector.Utilities;
using Xunit;

namespace CloudConnector.Tests
{
    public class ModuleUpdateTests
    {
        [Fact]
        public void InstalledVersionsDecideTheUpdate()
        {
            using (var folder = new TestFolder())
            {
                var cloudFolder = folder.Path;
                // With no Scheduler folder, the version falls back to 0.0.0.0.
                Assert.Equal("0.0.0.0", ClientModuleUpdateUtility.GetClientVersionNumber(ClientModuleIdentifier.Scheduler, cloudFolder));
                Directory.CreateDirectory(Path.Combine(cloudFolder, "Scheduler", "Scheduler1.9.0.0"));
                Directory.CreateDirectory(Path.Combine(cloudFolder, "Scheduler", "Scheduler1.10.0.0"));
                Assert.Equal("1.10.0.0", ClientModuleUpdateUtility.GetClientVersionNumber(ClientModuleIdentifier.Scheduler, cloudFolder));
                // QuataRenY is still missing, and that alone forces a complete installation and an
                // update even though Scheduler is current.
                Assert.True(ClientModuleUpdateUtility.NeedsCompleteInstallation(cloudFolder));
                Assert.True(ClientModuleUpdateUtility.AtLeastOneClientNeedsUpdate("1.10.0.0", cloudFolder));

                Directory.CreateDirectory(Path.Combine(cloudFolder, "QuataRenY", "QuataRenY1.10.0.0"));
                Assert.False(ClientModuleUpdateUtility.NeedsCompleteInstallation(cloudFolder));
                Assert.False(ClientModuleUpdateUtility.AtLeastOneClientNeedsUpdate("1.10.0.0", cloudFolder));
                Assert.True(ClientModuleUpdateUtility.AtLeastOneClientNeedsUpdate("1.11.0.0", cloudFolder));

                // Uninstalling removes only that module's folder and leaves the other module
                // installed.
                Assert.True(ClientModuleInstallUtility.UninstallModule(cloudFolder, ClientModuleIdentifier.Scheduler));
                Assert.False(Directory.Exists(Path.Combine(cloudFolder, "Scheduler")));
                Assert.True(Directory.Exists(Path.Combine(cloudFolder, "QuataRenY")));
            }
        }

        [Fact]
        public void VersionComparerTellsWhetherTheSecondVersionIsHigher()
        {
            // The result is 1 when the second version is higher, -1 when the first is higher and 0
            // when they are equal.
            Assert.Equal(1, VersionComparer.CompareVersionNumbers("1.9.0.0", "1.10.0.0"));
            Assert.Equal(-1, VersionComparer.CompareVersionNumbers("2.0.0.0", "1.10.0.0"));
            Assert.Equal(0, VersionComparer.CompareVersionNumbers("1.10.0.0", "1.10.0.0"));
            // Versions with fewer parts still compare; here the second part, 9 against 10, decides
            // before the missing parts matter.
            Assert.Equal(1, VersionComparer.CompareVersionNumbers("1.9", "1.10.0.0"));
        }
    }
}
