/*
 * Starts kotorcli.exe as a separate Mono process and checks what it prints: the help shown with no
 * arguments, and the start checks that stop a command before it does any work. Fixture.Run passes
 * TASKSCHEDULER_ROOT on to the child only when it is set, so each test sets or clears it first.
 */
using System;
using Xunit;

namespace Kotor.Tests
{
    public class CliTests
    {
        [Fact]
        public void NoArgumentPrintsTheHelp()
        {
            Fixture.NewScheduler();
            string output = Fixture.Run();
            // Matching the whole block, newlines included, proves the three header lines are
            // adjacent and in this order.
            Assert.Contains("Kotor command line tool 1.0.0.0" + Environment.NewLine + "A part of Proofs and algorithms" + Environment.NewLine + "Copyright", output);
            Assert.Contains("usage: kotorcli.exe -command [-a account] [-p password] [-w]", output);
            Assert.Contains("i, import      Command - imports all tasks on the current machine.", output);
            Assert.Contains("s, sync        Command - Applies changes in the database to the local machine", output);
            Assert.Contains("w, whatif      Just show what would happen during sync, without doing it", output);
            Assert.Contains("a, account     Account name, required for sync.", output);
            Assert.Contains("p, password    Password for the account, required for sync.", output);
            Assert.Contains("Further settings are specified in kotorcli.exe.config", output);
        }

        [Fact]
        public void StartChecksWarnAndRunNothing()
        {
            Environment.SetEnvironmentVariable("TASKSCHEDULER_ROOT", null);
            string output = Fixture.Run("-i");
            Assert.Contains("The task scheduler service is not running.", output);
            // Without "imported" in the output, the import never ran.
            Assert.DoesNotContain("imported", output);

            Fixture.NewScheduler();
            // With the service running again, sync names whichever of -a or -p is missing.
            Assert.Contains("An account is required, use -a", Fixture.Run("-s", "-p", "secret"));
            Assert.Contains("A password is required, use -p", Fixture.Run("-s", "-a", "user"));
        }
    }
}
