/*
 * Sets up and removes the Paperless data folders as an installer component run during setup.
 * Install ensures the Paperless folder exists under the machine-wide application data folder,
 * gives the built-in Users group full control over the contents of every found folder, and then
 * records a preferred MAC address through DeviceHardware. Uninstall ends any running Paperless
 * processes and deletes the same folder set. GetInstallationFolderPaths is the shared discovery
 * step for both paths, and it returns only folders that exist at the moment of the call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32;
using Peak.Tools;

namespace MellaTec
{
    /// <summary>
    /// RunInstaller(true) lets installer tools find and run this class through its Install and
    /// Uninstall overrides.
    /// </summary>
    [RunInstaller(true)]
    public class Installer : System.Configuration.Install.Installer
    {
        public static class Constants
        {
            public const string PaperlessProcessName = "Paperless";
            public const string OldPaperlessUserDataDirectoryName = "Obberio";
            public const string CurrentPaperlessUserDataDirectoryName = "Brivevia";
            public const string UninstallerUserDataDirectoryName = "Microsoft_Corporation";
            public const int DirectoryDeletionDelay = 100; // ms
        }

        private IContainer components;

        public Installer()
        {
            InitializeComponent();
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            var commonAppDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The folder is created before the path scan so that GetInstallationFolderPaths always
            // finds it and it receives the permissions below.
            var paperlessDirectory = Path.Combine(commonAppDataDirectory, "Paperless");

            if (!Directory.Exists(paperlessDirectory))
            {
                Directory.CreateDirectory(paperlessDirectory);
            }

            GetInstallationFolderPaths().ForEach(GiveUsersFullControl);

            // Passing true also deletes the per-user virtual store copies of the Paperless
            // registry key before the machine-wide value is written.
            DeviceHardware.SetupPreferredMacAddress(true);
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);

            // The processes are killed before deletion because a running Paperless process could
            // still hold files in these folders open.
            foreach (var process in Process.GetProcessesByName(Constants.PaperlessProcessName))
            {
                process.Kill();
            }
            GetInstallationFolderPaths().ForEach(x => TryDeletingDirectory(x, true));
        }

        /// <summary>
        /// Because the flags are InheritOnly plus container and object inherit, the rule applies to
        /// the subfolders and files below the path, not to the directory entry itself;
        /// SetAccessRule replaces any existing Allow rule for the Users group.
        /// </summary>
        public void GiveUsersFullControl(string path)
        {
            var directoryInfo = new DirectoryInfo(path);
            var security = directoryInfo.GetAccessControl();

            security.SetAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.InheritOnly, AccessControlType.Allow));

            directoryInfo.SetAccessControl(security);
        }

        /// <summary>
        /// Makes at most two attempts: if the first delete fails with an IO or access error, it
        /// waits DirectoryDeletionDelay (100 ms) and tries once more, and a second failure
        /// propagates to the caller.
        /// </summary>
        public void TryDeletingDirectory(string path, bool recursive)
        {
            try
            {
                Directory.Delete(path, recursive);
            }
            catch (IOException)
            {
                // this is the case, when the user data folder was accessed right after the installation
                Thread.Sleep(Constants.DirectoryDeletionDelay);
                Directory.Delete(path, recursive);
            }
            catch (UnauthorizedAccessException)
            {
                // this is the case, when the user data folder still has to little permissions (last user deletes)
                Thread.Sleep(Constants.DirectoryDeletionDelay);
                Directory.Delete(path, recursive);
            }
        }

        /// <summary>
        /// The list order is the machine-wide folder first, then for each user the virtual store,
        /// old and current folders; an empty list means nothing was found.
        /// </summary>
        public List<string> GetInstallationFolderPaths()
        {
            const string GeneratedPathTemplate = @"HKEY_USERS\<SID>\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";
            const string RegKey = "Local AppData";

            var paths = new List<string>();
            var commonAppDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var paperlessDirectory = Path.Combine(commonAppDataDirectory, "Paperless");

            if (Directory.Exists(paperlessDirectory))
            {
                paths.Add(paperlessDirectory);
            }

            var userSids = Registry.Users.GetSubKeyNames();
            foreach (var sid in userSids)
            {
                // For a subkey named S-1-5-21-X, the result is
                // HKEY_USERS\S-1-5-21-X\Software\...\Shell Folders, which is read for that user's
                // Local AppData path.
                var generatedPath = GeneratedPathTemplate.Replace("<SID>", sid);
                var localAppData = Registry.GetValue(generatedPath, RegKey, null) as string;

                // Registry.GetValue returns null when the key or value is missing, so users
                // without this entry are skipped.
                if (localAppData != null)
                {
                    var virtualStoreProgramDataPath = Path.Combine(localAppData, @"VirtualStore\ProgramData\Paperless");
                    var paperlessOldLocalAppDataPath = Path.Combine(localAppData, "Obberio");
                    var paperlessLocalAppDataPath = Path.Combine(localAppData, "Brivevia");

                    if (Directory.Exists(virtualStoreProgramDataPath))
                    {
                        paths.Add(virtualStoreProgramDataPath);
                    }

                    if (Directory.Exists(paperlessOldLocalAppDataPath))
                    {
                        paths.Add(paperlessOldLocalAppDataPath);
                    }

                    if (Directory.Exists(paperlessLocalAppDataPath))
                    {
                        paths.Add(paperlessLocalAppDataPath);
                    }
                }
            }
            return paths;
        }

        /// <summary>
        /// Frees the container that InitializeComponent creates, then lets the base installer clean
        /// up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
