/*
 * Starts the WPF application and runs Squirrel installer hooks and a background self-update. On
 * startup it builds a dependency container from a list of assemblies and registers it as the
 * default resolver. It then resolves the main window and its view model, activates log4net from a
 * template, and shows the window. Squirrel install and update events create and rename the Start
 * Menu and Desktop shortcuts, and uninstall removes them. The application log is copied to a
 * shared data folder on exit and on any unhandled exception.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using AcsCompatibilityTestTool.Properties;
using AcsCtt.Core.DeviceTester;
using Telvonex.Core.Logging;
using Telvonex.DependencyInjection;
using Telvonex.Log4NetLogger;
using Telvonex.UI.Mvvm;
using Telvonex.UI.Mvvm.ConcurrentObservableCollection;
using NuGet;
using Squirrel;

namespace AcsCompatibilityTestTool
{
    public partial class App : Application
    {
        /// <summary>
        /// Name of the temp subfolder that log4net output is resolved into. CttService builds the
        /// same folder name for its test log.
        /// </summary>
        private const string AcsCttOutput = "AcsCttOutput";

        /// <summary>
        /// File name of the application log, next to the executing assembly. CopyLogFile copies it
        /// out.
        /// </summary>
        private const string ApplicationLogFileName = "Application.log";

        /// <summary>
        /// Key passed with the output path when the log4net configuration template is resolved.
        /// </summary>
        private const string Test = "Test";

        // Assembly names to expose for resolving
        private const string AppName = "AcsCompatibilityTestTool";

        /// <summary>
        /// Full path of the application log, set in OnStartup. CopyLogFile depends on it, so it is
        /// empty until startup has run.
        /// </summary>
        private string applicationLog;

        /// <summary>
        /// Besides naming the tool, this is the name of the folder under the shared company data
        /// folder that receives the copied log.
        /// </summary>
        private const string ShortcutName = "Northwind Camera Station Device Compatibility Tool";

        /// <summary>
        /// Name of the Start Menu "Programs" subfolder whose shortcuts are renamed or removed.
        /// </summary>
        private const string CompanyName = "Northwind Imaging Ltd";

        /// <summary>
        /// Release feed root handed to the Squirrel UpdateManager.
        /// </summary>
        private const string UpdatingPath = "https://ftp.northwind.example/pub_soft/cam_srv/acs_tool/AcsDeviceCompatibilityTool/Latest/All_files";

        /// <summary>
        /// Casts the running Application to App, so it is null if the current application is of
        /// another type.
        /// </summary>
        public new static App Current
        {
            get { return Application.Current as App; }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Same temp folder that CttService uses for its test log, so both logs end up side by
            // side.
            var outputPath = Path.Combine(Path.GetTempPath(), AcsCttOutput);
            var applicationDirectory = GetApplicationDirectory();
            applicationLog = Path.Combine(applicationDirectory, ApplicationLogFileName);
            // Resolving objects
            var builder = new ContainerBuilder();
            // These concurrent collection types are kept out of the bulk assembly scan below.
            builder.ExcludedTypes(typeof (IConcurrentObservableCollection<>), typeof (ConcurrentObservableCollection<>));
            // Scans the named assemblies and registers their types. The container must be built
            // and set as the default resolver before any Resolve call.
            builder.RegisterAllTypesInAssemblies(
                "Telvonex.Net",
                "Telvonex.UI",
                "Telvonex.Themes",
                AppName,
                "Telvonex.Onvif",
                "Server",
                "AcsCtt.Core"
                );
            // ViewService is registered as a single shared instance, and Settings resolves to the
            // one Settings.Default object.
            builder.RegisterAsSingleInstance<ViewService>();
            builder.RegisterProvider<Settings>(() => Settings.Default);
            ServiceResolver.SetDefaultResolver(builder.Build());
            var mainWindowViewModel = ServiceResolver.Resolve<IMainWindowViewModel>();
            var mainWindow = ServiceResolver.Resolve<MainWindow>();
            mainWindow.DataContext = mainWindowViewModel;

            // Logging
            var startupDirectory = Directory.GetCurrentDirectory();
            // The template is read from log4net.config in the current working directory, which can
            // differ from the application directory.
            Log4NetConfigurationTemplate.GetConfigurationTemplate("log4net.config", startupDirectory).Resolve(Test, outputPath).Activate();
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            // The window is assigned before the update task starts, because that task's message
            // box uses MainWindow as its owner.
            MainWindow = mainWindow;
            try
            {
                var updateManager = new UpdateManager(UpdatingPath);
                // Squirrel calls these in the order install, update, obsoleted, uninstall. Install
                // and update both create shortcuts, obsoleted has no handler, and uninstall
                // removes them.
                SquirrelAwareApp.HandleEvents(
                    v => CreateShortcut(updateManager),
                    v => CreateShortcut(updateManager),
                    null,
                    v => RemoveShortcut()
                    );
                // The update runs off the UI thread so the window is not held up by the download.
                Task.Run(async () =>
                {
                    try
                    {
                        var oldVersion = updateManager.CurrentlyInstalledVersion();
                        var releaseEntry = await updateManager.UpdateApp();
                        // The user is only told when a release was applied and its version differs
                        // from the one installed before.
                        if (releaseEntry != null && releaseEntry.Version != oldVersion)
                        {
                            Log.Info("Updated from version {0} to version {1}", oldVersion, releaseEntry.Version);
                            // MessageBox must run on the UI thread, so it is marshalled through
                            // the Dispatcher.
                            Dispatcher.Invoke(() => MessageBox.Show(MainWindow, AcsCompatibilityTestTool.Properties.Resources.Has_been_updated));
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("Updating failed {0}", ex);
                    }
                    finally
                    {
                        // The manager is disposed however the update ends.
                        updateManager.Dispose();
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Warn("{0}", ex);
            }
            finally
            {
                // The window is shown even if creating the update manager or handling Squirrel
                // events threw.
                MainWindow.Show();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Copies the log before base shutdown so the last session's log survives in the shared
            // folder.
            CopyLogFile();
            base.OnExit(e);
        }

        private static void CreateShortcut(UpdateManager mgr)
        {
            var executableName = Path.GetFileName(Assembly.GetEntryAssembly().Location);
            // The third argument is true unless the command line contains "squirrel-install", so
            // only a first install passes false.
            mgr.CreateShortcutsForExecutable(executableName, ShortcutLocation.StartMenu | ShortcutLocation.Desktop, !Environment.CommandLine.Contains("squirrel-install"), null, null);

            //Squirrel "rename" shortcut from AcsCompatibilityTestTool.lnk to Northwind Camera Station Device Compatibility Tool.lnk
            var desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // Start Menu shortcuts live in a company-named folder under "Programs", not directly
            // in "Programs".
            var startMenuFolderName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs", CompanyName);
            var oldShortcutName = "AcsCompatibilityTestTool.lnk";
            var newShortcutName = "Northwind Camera Station Device Compatibility Tool.lnk";
            ChangeNameOnShortcut(desktopPath, oldShortcutName, newShortcutName);
            ChangeNameOnShortcut(startMenuFolderName, oldShortcutName, newShortcutName);

            // Delete shell cache for icons to update.
            NativeMethods.SHChangeNotify(0x08000000, 0x1000, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Old name and new name both exist: the old one is deleted, so the second check fails and
        /// nothing is moved. Only the old one exists: it is moved to the new name. Otherwise
        /// nothing changes.
        /// </summary>
        private static void ChangeNameOnShortcut(string path, string oldName, string newName)
        {
            var oldShortcutPath = Path.Combine(path, oldName);
            var newShortcutPath = Path.Combine(path, newName);
            if (File.Exists(oldShortcutPath) && File.Exists(newShortcutPath))
            {
                Log.Debug("Delete shortcut {0} since {1} already exists", oldShortcutPath, newShortcutPath);
                File.Delete(oldShortcutPath);
            }

            if (File.Exists(oldShortcutPath) && !File.Exists(newShortcutPath))
            {
                Log.Debug("Change name on shortcut from {0} to {1}", oldShortcutPath, newShortcutPath);
                File.Move(oldShortcutPath, newShortcutPath);
            }
        }

        private static void RemoveShortcut()
        {
            var desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            var startMenuFolderName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs", CompanyName);
            var oldShortcutName = "AcsCompatibilityTestTool.lnk";
            var newShortcutName = "Northwind Camera Station Device Compatibility Tool.lnk";
            DeleteShortcut(desktopPath, oldShortcutName, newShortcutName);
            DeleteShortcut(startMenuFolderName, oldShortcutName, newShortcutName);

            // Delete shell cache for icons to update
            NativeMethods.SHChangeNotify(0x08000000, 0x1000, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Each name is checked and deleted on its own, so a folder that holds either name or both
        /// ends up with neither.
        /// </summary>
        private static void DeleteShortcut(string path, string oldName, string newName)
        {
            var oldShortcutPath = Path.Combine(path, oldName);
            var newShortcutPath = Path.Combine(path, newName);
            if (File.Exists(oldShortcutPath))
            {
                File.Delete(oldShortcutPath);
                Log.Debug("Deleted shortcut {0}", oldShortcutPath);
            }

            if (File.Exists(newShortcutPath))
            {
                File.Delete(newShortcutPath);
                Log.Debug("Deleted shortcut {0}", newShortcutPath);
            }
        }

        private static string GetApplicationDirectory()
        {
            // CodeBase is a file URI, and LocalPath turns it into a filesystem path whose
            // directory is returned.
            var uriCodeBase = new Uri(Assembly.GetExecutingAssembly().CodeBase);
            var fileInfo = new FileInfo(uriCodeBase.LocalPath);
            return fileInfo.DirectoryName;
        }

        private void CopyLogFile()
        {
            var file = new FileInfo(applicationLog);
            if (file.Exists)
            {
                try
                {
                    // The destination is the shared application data folder plus the company
                    // folder plus ShortcutName. It is created if missing, and an existing copy is
                    // overwritten.
                    var directoryPath = Path.Combine(GetCommonCompanyDataFolderPath(), ShortcutName);
                    if (!Directory.Exists(directoryPath))
                    {
                        Directory.CreateDirectory(directoryPath);
                    }
                    var destinationFileName = Path.Combine(directoryPath, file.Name);
                    Log.Debug("Copy log file from {0} to {1}.", applicationLog, destinationFileName);
                    file.CopyTo(destinationFileName, true);
                }
                catch (Exception ex)
                {
                    // Copy failures are only logged, so OnExit and the crash handler still run to
                    // the end.
                    Log.Warn("Unable to copy log file {0}.", ex);
                }
            }
            else
            {
                Log.Warn("Unable to copy log file {0}, it does not exist.", applicationLog);
            }
        }

        private static string GetCommonCompanyDataFolderPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Northwind Imaging");
        }

        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // This may run on any thread. The log is copied right away, because OnExit may never
            // be reached after a crash.
            Log.Fatal(e.ExceptionObject);
            CopyLogFile();
        }
    }
}
