using System.Collections.Specialized;
#if WINDOWS
using System.Windows;
#endif

namespace Obberio;

public static class SettingsExtensions
{
    public static List<string> ToListOrEmpty(this StringCollection? collection)
    {
        List<string> result = new List<string>();
        if (collection is not null && collection.Count > 0)
        {
            foreach (string c in collection)
            {
                result.Add(c);
            }
        }
        return result;
    }
}

public static class SettingsManager
{
    static class Constants
    {
        public const string UsernamesKey = "Usernames";
        public const string DatabasesContainingUserKey = "DatabasesContainingUser";
        public const string MigratedCompaniesIdKey = "MigratedDatabases";
        public const string MigratedV2CompaniesIdKey = "Migrated2Databases";
        public const string DatabaseKey = "Database";
        public const string UserLinkIdKey = "UserLinkId";
        public const string PasswordKey = "Password";
        public const string LastSyncedDateKey = "lastSyncedDate_";
        public const string LastAppVersion = "LastAppVersion";
        public const string LastOSVersion = "LastOSVersion";
        public const string AppWasKilledByUser = "AppWasKilledByUser";
        public const string AppClosedByCrash = "AppClosedByCrash";
        public const string AppReceivedMemoryWarningNumber = "AppReceivedMemoryWarningNumber";
        public const string AppWasInForeground = "AppWasInForeground";
    }

    public static void Initialize()
    {
        if (Properties.Settings.Default.UpgradeRequired)
        {
            Properties.Settings.Default.Upgrade();
            Properties.Settings.Default.UpgradeRequired = false;

            if (Properties.Settings.Default.DatabasesContainingUser is not null)
            {
                var databasesContainingUser = Properties.Settings.Default.DatabasesContainingUser.ToListOrEmpty().Distinct().ToArray();
                Properties.Settings.Default.DatabasesContainingUser.Clear();
                Properties.Settings.Default.DatabasesContainingUser.AddRange(databasesContainingUser);
            }

            Properties.Settings.Default.Save();
        }
    }

    public static void SaveLastUsedUsername(string username)
    {
        var newUsernames = FormatLastUsedUsernames(username);

        Properties.Settings.Default.Usernames = new StringCollection();
        Properties.Settings.Default.Usernames.AddRange(newUsernames.ToArray());

        Properties.Settings.Default.Save();
    }

    public static List<string> GetLastUsedUsernames()
    {
        return Properties.Settings.Default.Usernames.ToListOrEmpty();
    }

    public static void SaveLastUsedDatabase(string databaseName)
    {
        Properties.Settings.Default.LastUsedDatabase = databaseName;
    }

    public static string? GetLastUsedDatabase() =>
        Properties.Settings.Default.LastUsedDatabase;

    public static void SavePassword(string password)
    {
    }

    public static string? GetPassword()
    {
        // Never implement this, the settings manager in win is not secure enough to keep a password
        return null;
    }

    public static bool IsCompanyLocalDatabaseMigrated(string companyId)
    {
        return true;
    }

    public static void SaveMigratedCompanyId(string companyId)
    {
    }

    public static bool IsCompanyLocalDatabaseMigratedV2(string companyId)
    {
        return true;
    }

    public static void SaveMigratedCompanyIdV2(string companyId)
    {
    }

    public static List<string> GetDatabaseNameContainingUsers() =>
        Properties.Settings.Default.DatabasesContainingUser.ToListOrEmpty();

    public static void SaveDatabaseNameContainingUsers(string databaseName)
    {
        if (Properties.Settings.Default.DatabasesContainingUser is null)
        {
            Properties.Settings.Default.DatabasesContainingUser = new StringCollection();
        }
        Properties.Settings.Default.DatabasesContainingUser.Remove(databaseName);
        Properties.Settings.Default.DatabasesContainingUser.Insert(0, databaseName);

        Properties.Settings.Default.Save();
    }

    public static void SetLastSyncedDate(DateTime value) { }

    public static DateTime GetLastSyncedDate() => DateTime.Now;

#if WINDOWS
    public static void SetWindowRect(Window window)
    {
        Properties.Settings.Default.Top = window.Top;
        Properties.Settings.Default.Left = window.Left;
        Properties.Settings.Default.Height = window.Height;
        Properties.Settings.Default.Width = window.Width;
        Properties.Settings.Default.Maximized = false;

        Properties.Settings.Default.Save();
    }

    public static void SetWindowToMaximized()
    {
        Properties.Settings.Default.Maximized = true;

        Properties.Settings.Default.Save();
    }

    public static bool IsWindowMaximized() => Properties.Settings.Default.Maximized;

    public static Rect GetWindowRect()
    {
        return new Rect(
            Properties.Settings.Default.Left,
            Properties.Settings.Default.Top,
            Properties.Settings.Default.Width,
            Properties.Settings.Default.Height
        );
    }
#endif

    public static List<string> FormatLastUsedUsernames(string username)
    {
        var list = GetLastUsedUsernames();

        list.Remove(username);
        if (list.Count == 5)
        {
            list.RemoveAt(5 - 1);
        }
        list.Insert(0, username);

        return list;
    }

    public static string? GetLastUsedUsername() =>
        GetLastUsedUsernames().FirstOrDefault();

    public static bool GetStayLoggedIn() =>
        GetLastUsedUsername() != null
        && GetLastUsedDatabase() != null
        && GetPassword() != null;
}
