/*
 * Describes one client module for data binding: IsInstalled and Description raise PropertyChanged
 * when they change. Name, the icon resource path and the installed-icon path are all derived from
 * Identifier. The installed-icon path also uses a version number that ClientModuleUpdateUtility
 * reads from the cloud folder, so it is worked out on every call.
 */
using System.ComponentModel;
using System.IO;

using CloudConnector.Utilities;

namespace CloudConnector.Domain {
    public class Module : INotifyPropertyChanged {
        #region Members

        private bool isInstalled;
        private string description;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        public bool IsInstalled {
            get {
                return isInstalled;
            }
            set {
                // Setting an equal value returns early, so listeners see no change event.
                if (value == isInstalled) {
                    return;
                }
                isInstalled = value;
                OnPropertyChanged("IsInstalled");
            }
        }




        public string Name {
            get {
                // Only Scheduler and QuataRenY have names; every other identifier yields an empty
                // string.
                if (Identifier == ClientModuleIdentifier.Scheduler) {
                    return GeneralStrings.Scheduler;
                }
                if (Identifier == ClientModuleIdentifier.QuataRenY) {
                    return "QuataRen Y";
                }
                return string.Empty;
            }
        }

        public ClientModuleIdentifier Identifier { get; set; }

        public string Version { get; set; }

        public string IconPath {
            get {
                // The enum member name is the file name, so Scheduler gives
                // /CloudConnector;component/Resources/Scheduler.png.
                return string.Format("/CloudConnector;component/Resources/{0}.png", Identifier.ToString());
            }
        }



        #endregion



        #region Methods

        protected virtual void OnPropertyChanged(string propertyName) {
            // With no subscribers the event field is null and nothing is raised.
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string GetPathToIconInInstallationFolder(string pathToCloudFolder) {
            if (Identifier == ClientModuleIdentifier.CloudConnector) {
                return null;
            }
            var versionNumber = ClientModuleUpdateUtility.GetClientVersionNumber(Identifier, pathToCloudFolder);
            // The version is appended straight to the enum name, so Scheduler with version 3 under
            // folder F gives F\Scheduler\Scheduler3\Scheduler.ico.
            return Path.Combine(pathToCloudFolder, Identifier.ToString(), string.Format("{0}{1}\\{2}.ico", Identifier.ToString(), versionNumber, Identifier.ToString()));
        }

        public string Description {
            get {
                return description;
            }
            set {
                if (value == description) {
                    return;
                }
                description = value;
                OnPropertyChanged("Description");
            }
        }
        #endregion

    }
}
