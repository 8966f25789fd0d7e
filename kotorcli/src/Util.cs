/*
 * Console helpers that print errors, warnings, results, fixed usage text and a closing prompt.
 * Each coloured writer saves the current foreground colour, switches to red or dark green for its
 * lines, and restores the saved colour afterwards, so later output keeps the caller's colour.
 * Program.Main uses DisplayWarning for its precondition and argument checks.
 */
using System;

namespace Telnetix.Kotor.Cli
{
    static class Util
    {
        /// <summary>
        /// Prints only the exception message and points to the log path from
        /// Exceptions.CurrentErrorLogFile for the rest.
        /// </summary>
        internal static void DisplayError(Exception ex)
        {
            var color = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine("An error occurred");
            Console.WriteLine(ex.Message);
            Console.WriteLine("For details check the error log: " + Telnetix.Lib.Exceptions.CurrentErrorLogFile);
            Console.ForegroundColor = color;
        }

        internal static void DisplayWarning(string message)
        {
            var color = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine("We have a problem:");
            Console.WriteLine(message);
            Console.ForegroundColor = color;
        }

        internal static void DisplayResult(string text)
        {
            var color = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.DarkGreen;
            Console.WriteLine(text);
            Console.ForegroundColor = color;
        }
        /// <summary>
        /// Fixed text that lists only the import and help commands.
        /// </summary>
        internal static void DisplayUsage()
        {
            Console.WriteLine("");
            Console.WriteLine("usage: kotorcli.exe -command");
            Console.WriteLine("");
            Console.WriteLine(" where command is on on the following:");
            Console.WriteLine("");
            Console.WriteLine("-import    imports scheduled tasks into database");
            Console.WriteLine("-?         displays this help");
            Console.WriteLine("");
            Console.WriteLine("Further settings are done in kotorcli.exe.config");

        }

        /// <summary>
        /// ReadLine returns only once a line is entered, so the prompt waits for Enter.
        /// </summary>
        internal static void WaitForKeyPress()
        {
            Console.WriteLine("Please press any key to finish");
            Console.ReadLine();
        }
    }
}
