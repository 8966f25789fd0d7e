/*
 * Reads application settings and connection strings from the .NET configuration system and turns
 * them into typed values with defaults. Every setting property goes through GetAppSetting, which
 * uses an enum member's name as the appSettings key and returns the supplied default when that key
 * is absent. The property then parses, matches or path-expands the text. The folder properties
 * build on each other: LogsFolder and DataFolder fall back to paths under AppFolder, and AppFolder
 * falls back to the assembly directory. GetConnectionString joins a named connection string with
 * an optional phMachineDefault prefix taken from machine-level or application configuration.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Telnetix.Lib
{
    public class Config
    {
        // Settings
        private static readonly string m_AppSupportFolderName = "AppSupport";
        /// <summary>
        /// Returned by LogFolderName, and appended to AppFolder when LogsFolder has no configured
        /// value.
        /// </summary>
        private static readonly string m_AppLogsFolderName = "logs";

        /// <summary>
        /// Returns the connectionStrings section of the running application's configuration;
        /// GetConnectionString reads entries from it by name.
        /// </summary>
        static ConnectionStringSettingsCollection GetConnectionStrings()
        {
            return ConfigurationManager.ConnectionStrings;
        }

        #region Web.Config settings

        /// <summary>
        /// Each member's name is the literal appSettings key, because GetAppSetting looks keys up
        /// with key.ToString(); renaming a member changes which config entry is read.
        /// </summary>
        private enum tKeys : int
        {
            tnlName,
            tnlDebugLevel,
            tnlSecureTransport,
            tnlAppFolder,
            tnlDataFolder,
            tnlLogsFolder,
            tnlDatabaseAccessLevel,
            tnlLogonMethods,
            tnlMasterEmail,
            tnlAppSupportFolderName,
            tnlSenderEmail,
            tnlSupportEmail,
            tnlDefaultConnectionStringName,
            tnlApplicationType,
            tnlApplicationId
        }

        /// <summary>
        /// Config stores this as its integer value, so PublicDatabaseAccess expects 0, 1 or 2
        /// rather than a member name; reordering the members would change what existing numbers
        /// mean.
        /// </summary>
        public enum DatabaseAccessLevel : int
        {
            None,
            ReadOnly,
            ReadWrite,
        }

        /// <summary />
        public enum DebugLevels : int
        {
            /// <summary>
            /// CurrentDebugLevel casts the parsed config integer straight to this type, so these
            /// explicit numbers are what config holds; a number with no member, such as 3, still
            /// casts without error.
            /// </summary>
            Unknown = 0,
            Live = 1,
            Stage = 2,
            Test = 8,
            SharedDev = 16,
            LocalDev = 32,
            Debug = 64,
        }

        /// <summary />
        public enum LogonMethods : int
        {
            /// <summary>
            /// SupportedLogonMethods matches config text against these member names, so renaming a
            /// member changes which config text selects it.
            /// </summary>
            Form,
            NTLM,
            Both,
        }

        /// <summary />
        public enum SecureTransportModes : int
        {
            /// <summary>
            /// SecureTransport matches these by name; the numbers matter only to code that casts
            /// this type.
            /// </summary>
            NotAvailable = 0,
            Supported = 1,
            Required = 2,
        }

        /// <summary>
        /// CurrentApplicationType reads this as an integer, so member order fixes the meaning: 0 is
        /// Unknown and 6 is Console, and inserting a member shifts every later number.
        /// </summary>
        public enum ApplicationType : int
        {
            Unknown,
            TopasSite,
            PublicSite,
            OtherSite,
            WinForms,
            WinService,
            Console,
        }

        /// <summary>
        /// Both return a constant empty string and read no configuration.
        /// </summary>
        public static string VirtualRoot => "";

        public static string HostNameUrl => string.Empty;

        /// <summary>
        /// reads the "AppName" setting from the site config, or the entry assembly product name if not defined
        /// </summary>
        public static string AppName
        {
            // The literal "undefined" doubles as the missing-key marker, so a config value of
            // "undefined" also falls back to the entry assembly's product name.
            get
            {
                string defaultValue = "undefined";
                string result = GetAppSetting(tKeys.tnlName, defaultValue);
                if (result == defaultValue)
                {
                    result = RuntimeEnvironment.EntryAssemblyProductName;
                }
                return result;
            }
        }

        public static int ApplicationId
        {
            get
            {
                // UserInput.ToInt32 returns the default 1 for a missing or empty key and for text
                // that Convert.ToInt32 rejects: "12" gives 12, "abc" gives 1.
                return UserInput.ToInt32(GetAppSetting(tKeys.tnlApplicationId, String.Empty),1);
            }
        }

        /// <summary />
        public static string MasterEmail
        {
            get
            {
                string emailDefaultValue = "";
                string result = GetAppSetting(tKeys.tnlMasterEmail, emailDefaultValue);
                return result;
            }
        }

        /// <summary />
        public static string AppSupportFolderName
        {
            get
            {
                string result = m_AppSupportFolderName;
                result = GetAppSetting(tKeys.tnlAppSupportFolderName, result);
                return result;
            }
        }

        /// <summary />
        public static string SenderEmail
        {
            get
            {
                // Used as the sender address of the error mails built in Exceptions.LogToEmail.
                string emailDefaultValue = "";
                string result = GetAppSetting(tKeys.tnlSenderEmail, emailDefaultValue);
                return result;
            }
        }

        /// <summary />
        public static string SupportEmail
        {
            get
            {
                // An empty result makes Exceptions.LogToEmail skip sending and report no failure.
                string emailDefaultValue = "";
                string result = GetAppSetting(tKeys.tnlSupportEmail, emailDefaultValue);
                return result;
            }
        }

        public static string DefaultConnectionStringName
        {
            get
            {
                // Returned as-is when tnlDefaultConnectionStringName is absent; nothing here
                // checks that a connection string of this name exists.
                string connectionStringNameDefault = "core";
                string result = GetAppSetting(tKeys.tnlDefaultConnectionStringName, connectionStringNameDefault);
                return result;
            }
        }

        /// <summary />
        public static DebugLevels CurrentDebugLevel //Ie 'debug' or 'application' Config level
        {
            get
            {
                string valueString = ((int)DebugLevels.Live).ToString();
                valueString = GetAppSetting(tKeys.tnlDebugLevel, valueString);
                // The setting must be a decimal integer such as "1" or "64". A name like "Live"
                // makes int.Parse throw a FormatException, while a missing key yields Live from
                // the default "1".
                return (DebugLevels)int.Parse(valueString);
            }
        }

        /// <summary />
        public static ApplicationType CurrentApplicationType
        {
            get
            {
                string valueString = ((int)ApplicationType.Unknown).ToString();
                valueString = GetAppSetting(tKeys.tnlApplicationType, valueString);
                // Parsed the same way as CurrentDebugLevel: a missing key gives Unknown through
                // "0", and non-numeric text throws a FormatException.
                return (ApplicationType)int.Parse(valueString);
            }
        }

        /// <summary />
        public static DatabaseAccessLevel PublicDatabaseAccess //determines how we deal with database calls
        {
            get
            {
                // Without the key the value is "2", which casts to ReadWrite.
                string valueString = ((int)DatabaseAccessLevel.ReadWrite).ToString(); //default
                valueString = GetAppSetting(tKeys.tnlDatabaseAccessLevel, valueString);
                return (DatabaseAccessLevel)int.Parse(valueString);
            }
        }

        /// <summary />
        public static SecureTransportModes SecureTransport
        {
            get
            {
                SecureTransportModes result = SecureTransportModes.NotAvailable;
                string stringValue = GetAppSetting(tKeys.tnlSecureTransport, result.ToString());
                // Each test is a case-insensitive substring match on a member name, and later
                // tests overwrite earlier ones, so "supported, required" ends as Required; text
                // that matches no name leaves NotAvailable.
                if (Regex.IsMatch(stringValue, SecureTransportModes.NotAvailable.ToString(), RegexOptions.IgnoreCase)) result = SecureTransportModes.NotAvailable;
                if (Regex.IsMatch(stringValue, SecureTransportModes.Supported.ToString(), RegexOptions.IgnoreCase)) result = SecureTransportModes.Supported;
                if (Regex.IsMatch(stringValue, SecureTransportModes.Required.ToString(), RegexOptions.IgnoreCase)) result = SecureTransportModes.Required;
                return result;
            }
        }

        /// <summary />
        public static LogonMethods SupportedLogonMethods
        {
            get
            {
                LogonMethods result = LogonMethods.Form;
                string stringValue = GetAppSetting(tKeys.tnlLogonMethods, result.ToString());
                // Order sets precedence: NTLM is tested first, then Form, then Both. So
                // "Form,NTLM" yields Form and "ntlm" yields NTLM, and unmatched text keeps the
                // Form default.
                if (Regex.IsMatch(stringValue, LogonMethods.NTLM.ToString(), RegexOptions.IgnoreCase)) result = LogonMethods.NTLM;
                if (Regex.IsMatch(stringValue, LogonMethods.Form.ToString(), RegexOptions.IgnoreCase)) result = LogonMethods.Form;
                if (Regex.IsMatch(stringValue, LogonMethods.Both.ToString(), RegexOptions.IgnoreCase)) result = LogonMethods.Both;
                return result;
            }
        }

        /// <summary />
        public static string LogFolderName => m_AppLogsFolderName;

        /// <summary />
        public static string AppFolder
        {
            get
            {
                // ExpandPath runs on the configured value, and an empty outcome, including a
                // missing key, falls back to RuntimeEnvironment.AssemblyDirectory; the result then
                // passes through IOHelper.AddTrailingSlash, and LogsFolder appends "logs" directly
                // to it.
                string folder = IOHelper.ExpandPath(GetAppSetting(tKeys.tnlAppFolder, String.Empty), String.Empty);
                if (String.IsNullOrEmpty(folder))
                {
                    folder = RuntimeEnvironment.AssemblyDirectory;
                }
                folder = IOHelper.AddTrailingSlash(folder);
                return folder;
            }
        }

        [Obsolete("Is this still used?")]
        public static string DataFolder
        {
            get
            {
                //try the appSettings for a datafolder to use 
                string folderValue = GetAppSetting(tKeys.tnlDataFolder, String.Empty);
                // A configured value is only expanded; without one the folder is AppFolder plus
                // "data" and the platform's directory separator.
                if (folderValue != "")
                {
                    folderValue = IOHelper.ExpandPath(folderValue);
                }
                else
                {
                    folderValue = IOHelper.AddTrailingSlash(AppFolder) + "data" + System.IO.Path.DirectorySeparatorChar;
                }
                return folderValue;
            }
        }

        /// <summary>
        /// Exceptions.LogToNTEventLog writes its entries under this source name.
        /// </summary>
        public static string EventLogSourceName
        {
            get
            {
                return "Telnetix.Lib";
            }
        }

        public static string LogsFolder
        {
            get
            {
                string folderValue = string.Empty;
                folderValue = GetAppSetting(tKeys.tnlLogsFolder, String.Empty);
                // A configured value skips the trailing-slash step and is only expanded;
                // Exceptions builds log file names by appending directly to this result.
                if (folderValue == "")
                {
                    //fall back to the logs folder below the app folder
                    folderValue = IOHelper.AddTrailingSlash(AppFolder + m_AppLogsFolderName);
                }
                return IOHelper.ExpandPath(folderValue);
            }
        }
        #endregion

        #region Framework config settings

        public static string FrameworkVersion
        {
            get
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                AssemblyName assemblyName = assembly.GetName();
                return assemblyName.Version.ToString();
            }
        }
        #endregion

        #region Framework connection strings

        /// <summary>
        /// Though written as a property, each read calls GetConnectionString("Logs"), including its
        /// machine-default merge.
        /// </summary>
        public static string GetSupportConnectionString => GetConnectionString("Logs");
        #endregion

        #region connection strings

        private static string GetMachineConnectionString(string name)
        {
            // Opens machine.config on every call; a missing collection or entry yields an empty
            // string rather than null.
            System.Configuration.Configuration machineConfig = System.Configuration.ConfigurationManager.OpenMachineConfiguration();
            System.Configuration.ConnectionStringsSection section = machineConfig.ConnectionStrings;
            ConnectionStringSettingsCollection settings = section.ConnectionStrings;
            if (settings == null)
                return "";
            if (settings[name] == null)
                return "";
            
            return settings[name].ConnectionString;
        }

        public static string GetConnectionString(string name)
        {
            // The machine-level phMachineDefault is read first and then replaced by an
            // application-level entry of the same name, so the application config wins when both
            // exist.
            string machineDefaults = GetMachineConnectionString("phMachineDefault");
            var settings = GetConnectionStrings();

            string result;

            if (settings == null) return "";

            if (settings["phMachineDefault"] != null)
            {
                // ToString on a ConnectionStringSettings entry returns its connection string.
                machineDefaults = settings["phMachineDefault"].ToString();
            }
            // A name not found in the application's connectionStrings returns an empty string,
            // whatever the machine defaults hold.
            if (settings[name] != null)
            {
                result = settings[name].ToString();

                //ensure this appends the phMachineDefault, if it exists
                if (machineDefaults != "")
                {
                    //trim any extraneous semi-colon
                    machineDefaults = UserInput.RemoveTrailingCharacters(machineDefaults, ";") + ";";
                    // The prefix is added only when the named string has no "data source" part,
                    // checked case-insensitively. For example, defaults "Data Source=srv;;" become
                    // "Data Source=srv;", and "Initial Catalog=app" then becomes "Data
                    // Source=srv;Initial Catalog=app".
                    if (result.ToLower().IndexOf(@"data source") == -1)
                    {
                        result = machineDefaults + result;
                    }
                }

                return result;
            }
            else
                return "";
        }

        /// <summary />
        /// <param name="keyName"></param>
        /// <param name="defaultValue">What to return if the key does not exist in appsettings</param>
        /// <returns>The application setting, or the requested default</returns>
        /// <remarks>Only works with application level, not debug or machine!</remarks>
        public static string GetApplicationSettingValue(string keyName, string defaultValue)
        {
            // Looks up the raw key string; a key that is present with an empty value returns that
            // empty value, not the default.
            string result = defaultValue;
            if (ConfigurationManager.AppSettings[keyName] != null)
            {
                result = ConfigurationManager.AppSettings[keyName].ToString();
            }
            return result;
        }

        /// <summary>
        /// Any enum works as a key, and its member name is the appSettings key: tKeys.tnlName gives
        /// "tnlName". The default is returned only when the key is absent.
        /// </summary>
        public static string GetAppSetting(Enum key, string defaultValue)
        {
            string result = defaultValue;
            if (ConfigurationManager.AppSettings[key.ToString()] != null)
            {
                result = ConfigurationManager.AppSettings[key.ToString()].ToString();
            }
            return result;
        }



        #endregion


    }
}
