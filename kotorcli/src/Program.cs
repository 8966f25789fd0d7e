using System;
using System.Reflection;

using CommandLine;
using CommandLine.Text;

namespace Telnetix.Kotor.Cli
{
    class Program
    {
        /// <summary>
        /// Target object the parser fills from args; the initializers leave every flag off and the
        /// account and password empty when an option is absent.
        /// </summary>
        private class Options
        {
            [Option('i', "import", HelpText = "Command - imports all tasks on the current machine. Deletes all existing database entries for the machine first.")]
            public bool Import { get; set; } = false;

            [Option('s', "sync", HelpText = "Command - Applies changes in the database to the local machine")]
            public bool Sync { get; set; } = false;

            [Option('w', "whatif", HelpText = "Just show what would happen during sync, without doing it")]
            public bool WhatIf { get; set; } = false;

            [Option('a', "account", HelpText = "Account name, required for sync.")]
            public string Account { get; set; } = "";

            [Option('p', "password", HelpText = "Password for the account, required for sync.")]
            public string Password { get; set; } = "";

            /// <summary>
            /// Set once GetUsage has built the text, so any later call returns an empty string
            /// instead of the full help again.
            /// </summary>
            public bool HelpWasDisplayed { get; private set; }

            /// <summary>
            /// The parser stores its state here, including the parsing errors that
            /// HandleParsingErrorsInHelp renders into the help.
            /// </summary>
            [ParserState]
            public IParserState LastParserState { get; set; }

            /// <summary>
            /// Marked as the help option, so the parser can call it as well as Main;
            /// HelpWasDisplayed keeps the help from being produced twice when both do.
            /// </summary>
            [HelpOption(HelpText = "Display this help screen.")]
            public string GetUsage()
            {
                if (this.HelpWasDisplayed)
                {
                    return "";
                }
                else
                {
                    AssemblyMetaInfo info = new AssemblyMetaInfo();
                    HelpText help = new HelpText(info.Title + " " + info.Version.ToString());
                    help.AddPreOptionsLine("A part of " + info.Product);
                    help.AddPreOptionsLine(info.Copyright);
                    help.AddPreOptionsLine("");
                    // Parsing errors are added before the usage line, so they appear just under
                    // the heading.
                    HandleParsingErrorsInHelp(help);
                    help.AdditionalNewLineAfterOption = true;
                    help.AddPreOptionsLine("usage: " + info.Name + ".exe -command [-a account] [-p password] [-w]");
                    help.AddOptions(this);
                    help.AddPostOptionsLine("Further settings are specified in " + info.Name + ".exe.config");
                    help.AddPostOptionsLine("");
                    this.HelpWasDisplayed = true;
                    // HelpText converts implicitly to the string return type.
                    return help;
                }
            }

            /// <summary>
            /// Adds an ERROR block framed by blank lines only when the parser state holds errors;
            /// the 0 means no indentation.
            /// </summary>
            private void HandleParsingErrorsInHelp(HelpText help)
            {
                string errors = help.RenderParsingErrorsText(this, 0);
                if (!string.IsNullOrEmpty(errors))
                {
                    help.AddPreOptionsLine(Environment.NewLine + "ERROR: " + errors + Environment.NewLine);
                }
            }

        }


        public class AssemblyMetaInfo
        {
            public AssemblyMetaInfo()
            {
                Assembly mainAssembly = Assembly.GetExecutingAssembly();
                Version = mainAssembly.GetName().Version;
                object[] attributes = mainAssembly.GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    // An empty title is skipped, so the fallback to Name below applies.
                    if (titleAttribute.Title != "")
                    {
                        this.Title = titleAttribute.Title;
                    }
                }
                this.Name = System.IO.Path.GetFileNameWithoutExtension(mainAssembly.CodeBase);
                // Title falls back to the file name when the title attribute is missing or empty.
                if (string.IsNullOrEmpty(Title))
                    this.Title = this.Name;


                attributes = mainAssembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length > 0)
                {
                    this.Description = ((AssemblyDescriptionAttribute)attributes[0]).Description;
                }
                attributes = mainAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length > 0)
                {
                    this.Product = ((AssemblyProductAttribute)attributes[0]).Product;
                }
                attributes = mainAssembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length > 0)
                {
                    this.Copyright = ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
                }
                attributes = mainAssembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length > 0)
                {
                    this.Company = ((AssemblyCompanyAttribute)attributes[0]).Company;
                }
            }

            public string Company { get; private set; }

            public string Copyright { get; private set; }

            public string Product { get; private set; }

            public string Description { get; private set; }

            public Version Version { get; private set; }

            public string Title { get; private set; }

            public string Name { get; private set; }
        }

        /// <summary>
        /// The precondition checks are exclusive: the first one that fails prints a warning, and
        /// nothing is parsed.
        /// </summary>
        static void Main(string[] args)
        {
            if(!Helpers.IsServiceRunning)
                Util.DisplayWarning("The task scheduler service is not running.");
            else if (!Helpers.IsOsSupported)
                Util.DisplayWarning("Your operating system is not supported, use Windows Vista or newer!");
            else if (Helpers.IsOsWithAdminRequiredButNoAdminUser)
                Util.DisplayWarning("On your OS you have to be an admin to import tasks!");
            else
            {

                var found_something = false;
                var options = new Options();
                // The parser writes its messages to standard error.
                var settings=new ParserSettings(Console.Error);

                var commandLineParser = new CommandLine.Parser(settings);
                commandLineParser.ParseArguments(args, options);

                // When both flags are given, import runs before sync.
                if (options.Import)
                {
                    Importer imp = new Importer();

                    imp.TopLevelFolderFilter = Lib.Config.GetApplicationSettingValue("TopLevelFolderFilter", ".");
                    // bool.Parse accepts only true or false, ignoring case, and throws on any
                    // other setting value.
                    imp.ImportRootTasks = bool.Parse(Lib.Config.GetApplicationSettingValue("ImportRootTasks", "false"));

                    imp.Import();
                    Console.WriteLine(imp.Log);
                    
                    found_something = true;
                }

                if (options.Sync)
                {
                    // Each failed check returns at once, so no usage text is printed, and any
                    // import requested in the same run has already finished.
                    if (!Helpers.IsAdmin)
                    {
                        Util.DisplayWarning("You have to be an admin to sync tasks!");
                        return;
                    }
                    if (string.IsNullOrEmpty(options.Account))
                    {
                        Util.DisplayWarning("An account is required, use -a");
                        return;
                    }

                    if (string.IsNullOrEmpty(options.Password))
                    {
                        Util.DisplayWarning("A password is required, use -p");
                        return;
                    }


                    Creator creator=new Creator();
                    creator.User = options.Account;
                    creator.Password = options.Password;
                    // Credentials for sync come only from the command line.
                    creator.UseSavedCredentials = false;
                    creator.WhatIf = options.WhatIf;
                    creator.Sync();
                    Console.WriteLine(creator.Log);
                    found_something = true;
                }
               
                // Reached when neither command flag was set, including after a parse that
                // recognised no command.
                if (!found_something)
                {
                    Console.WriteLine(options.GetUsage());
                }
            }
        }
    }
}
