/*
 * Main window of the connector. On construction it sets up tracing, creates the MainViewModel that
 * every handler reaches through ViewModel, and scans the command line for a start keyword. A start
 * keyword makes it log in, update modules and launch one module directly, then close. Otherwise
 * the same login-and-update step runs once the window has loaded, and the window closes if that
 * step fails. Launch buttons start the module bound to the clicked button, and a context menu
 * hands uninstalling, recreating desktop shortcuts and adding the payment terminal manager to
 * autostart to the view model.
 */
using System;
using System.Linq;
using CloudConnector.Controls;
using CloudConnector.Domain;
using System.Windows;
using CloudConnector.Utilities;
using System.Windows.Controls;

namespace CloudConnector
{
    public partial class MainWindow : Window
    {
        #region Constructor

        public MainWindow()
        {
            // Tracing is configured first, so everything after it, including failures during login
            // and module updates, is written to CloudConnector.txt in the user's temp folder.
            EDTracing.SetTracing("CloudConnector.txt", System.IO.Path.GetTempPath());
            // The ViewModel property only casts DataContext, so the view model must be assigned
            // before any later step uses it.
            DataContext = new MainViewModel();
            InitializeComponent();
            // The first element is the executable path; the keywords below are matched
            // case-insensitively against every argument.
            var args = Environment.GetCommandLineArgs();

            if (args.Any(s => s.Equals("StartScheduler", StringComparison.InvariantCultureIgnoreCase)))
            {
                // The partner id is read from the last argument only. For StartScheduler followed
                // by a GUID g, the scheduler gets "-p g". For StartScheduler alone, the last
                // argument is the keyword itself, TryParse leaves Guid.Empty, and an empty
                // argument string is passed.
                Guid partnerId;
                Guid.TryParse(args.Last(), out partnerId);
                // Login and update must succeed before launching; on failure the window stays open
                // and the Loaded handler below runs the same step again.
                if (LoginAndUpdateClientModules())
                {
                    ViewModel.LaunchModule(ClientModuleIdentifier.Scheduler, partnerId == Guid.Empty ? string.Empty : string.Format("-p {0}", partnerId));
                    Close();
                }
            }
            // Same flow as the scheduler branch, for the QuataRenY module with the same optional
            // partner id.
            if (args.Any(s => s.Equals("StartQuataRenY", StringComparison.InvariantCultureIgnoreCase)))
            {
                Guid partnerId;
                Guid.TryParse(args.Last(), out partnerId);
                if (LoginAndUpdateClientModules())
                {
                    ViewModel.LaunchModule(ClientModuleIdentifier.QuataRenY, partnerId == Guid.Empty ? string.Empty : string.Format("-p {0}", partnerId));
                    Close();
                }
            }
            // The payment terminal manager takes no partner id, so it is started with an empty
            // argument string.
            if (args.Any(s => s.Equals("StartCloudPaymentTerminalManager", StringComparison.InvariantCultureIgnoreCase)))
            {
                if (LoginAndUpdateClientModules())
                {
                    ViewModel.LaunchModule(ClientModuleIdentifier.CloudPaymentTerminalManager, string.Empty);
                    Close();
                }
            }
            // Normal start: login and module update happen once the window is shown, and a failed
            // login or update closes the window.
            Loaded += (d, e) =>
                      {
                          if (!LoginAndUpdateClientModules())
                          {
                              Close();
                              return;
                          }
                      };
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns null whenever DataContext holds something other than a MainViewModel; every
        /// handler below assumes it does not.
        /// </summary>
        private MainViewModel ViewModel
        {
            get { return DataContext as MainViewModel; }
        }

        #endregion

        #region Methods

        private bool LoginAndUpdateClientModules()
        {
            // Returns true only when login succeeds and the module update after it also succeeds;
            // because of && the update is skipped after a failed login. The pair runs through
            // MutexUtility.ExecuteInAMutex with a five-second timeout, and this method returns
            // what that call returns.
            return MutexUtility.ExecuteInAMutex(() => ViewModel.Login() && ViewModel.UpdateClientModulesIfNecessary(), TimeSpan.FromSeconds(5));
        }

        private void LaunchModule_OnClicked(object sender, RoutedEventArgs e)
        {
            // Each launch button is bound to a Module; clicks on a button with any other
            // DataContext are ignored.
            var module = ((EDButton) sender).DataContext as Module;
            if (module == null)
            {
                return;
            }
            // A false result from LaunchModule is reported as a missing executable.
            if (ViewModel.LaunchModule(module.Identifier))
            {
                return;
            }
            EDMessageBox.Show(GeneralStrings.ExecutableNotFoundMessage, GeneralStrings.Error);
        }

        /// <summary>
        /// Builds a new context menu on every click and opens it at once; nothing is shown while
        /// the view model has no modules.
        /// </summary>
        private void OpenContextMenu_OnClick(object sender, RoutedEventArgs e)
        {
            if (!ViewModel.Modules.Any())
            {
                return;
            }
            var contextMenu = new ContextMenu();
            // The style is looked up under the EdContextMenu key of ContextMenuStyle.xaml in this
            // assembly; a missing key makes the as-cast yield null, which leaves the default
            // style.
            var style = new ResourceDictionary {Source = new Uri("/CloudConnector;component/Themes/ContextMenuStyle.xaml", UriKind.RelativeOrAbsolute)};
            contextMenu.Style = style["EdContextMenu"] as Style;

            var uninstallMenuItem = new MenuItem();
            uninstallMenuItem.Header = GeneralStrings.Uninstall;
            uninstallMenuItem.Click += (d, ev) =>
                                       {
                                           // Uninstall goes ahead only when the box returns 1; the
                                           // buttons are passed in the order No, Yes, and any
                                           // other result cancels.
                                           if (EDMessageBox.Show(GeneralStrings.ReallyUninstall, GeneralStrings.Confirmation, GeneralStrings.No, GeneralStrings.Yes) != 1)
                                           {
                                               return;
                                           }
                                           // The cloud folder is deleted only if deleting the
                                           // shortcuts succeeded; either failure shows the
                                           // uninstall error.
                                           if (ViewModel.DeleteDesktopShortCuts() && ViewModel.DeleteCloudFolder())
                                           {
                                               // The module list is hidden while login and update
                                               // reinstall the modules and is shown again
                                               // afterwards; if that step fails, the window closes
                                               // instead.
                                               ModulesItemsControl.Visibility = Visibility.Collapsed;
                                               if (!LoginAndUpdateClientModules())
                                               {
                                                   Close();
                                                   return;
                                               }
                                               ModulesItemsControl.Visibility = Visibility.Visible;
                                           }
                                           else
                                           {
                                               EDMessageBox.Show(GeneralStrings.UninstallFailedMessage, GeneralStrings.Error);
                                           }
                                       };

            contextMenu.Items.Add(uninstallMenuItem);

            var createDesktopShortCutsMenuItem = new MenuItem();
            createDesktopShortCutsMenuItem.Header = GeneralStrings.CreateDesktopShortCuts;
            createDesktopShortCutsMenuItem.Click += (d, e1) =>
                                                    {
                                                        // Existing shortcuts are deleted first so the set is
                                                        // recreated from scratch.
                                                        ViewModel.DeleteDesktopShortCuts();
                                                        ViewModel.CreateDesktopShortCuts();
                                                    };

            contextMenu.Items.Add(createDesktopShortCutsMenuItem);

            var copyPaymentTerminalManagerToAutoStartMenuItem = new MenuItem();
            copyPaymentTerminalManagerToAutoStartMenuItem.Header = GeneralStrings.PutPaymenterminalManagerInWindowsAutoStartFolder;
            copyPaymentTerminalManagerToAutoStartMenuItem.Click += (d, e2) => ViewModel.CopyPaymentTerminalMangerIntoAutoStart();

            contextMenu.Items.Add(copyPaymentTerminalManagerToAutoStartMenuItem);
            contextMenu.IsOpen = true;
        }

        #endregion
    }
}
