/*
 * Runs Exceptions.Log inside an application domain whose configuration Fixture.WithConfiguration
 * edits. It then checks the day's errorlog file in the logs folder and the mail dropped in a
 * pickup folder. Log returns an empty string on success and an error text otherwise, and the
 * callback passes that text back through Fixture.Result.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Telnetix.Lib;
using Xunit;

namespace Kotor.Tests
{
    /// <summary>Exceptions.Log: the day's error file and the mail to support.</summary>
    public class ErrorLogTests
    {
        /// <summary>
        /// Matches the day part of the log file name "errorlog" + yyyy-MM-dd + ".xml".
        /// </summary>
        static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd");

        /// <summary>Sends the mails of a configuration into the folder mail.</summary>
        static void MailTo(XElement configuration, string mail)
        {
            // With SpecifiedPickupDirectory, SmtpClient writes each mail as a file into the folder
            // instead of sending it; MailMessage.Send copies both settings onto its client.
            configuration.Add(XElement.Parse("<system.net><mailSettings><smtp deliveryMethod='SpecifiedPickupDirectory'><specifiedPickupDirectory pickupDirectoryLocation='" + mail + "' /></smtp></mailSettings></system.net>"));
        }

        [Fact]
        public void LogWritesTheErrorFileAndMailsSupport()
        {
            // The trailing "/" is needed because the file path is built by plain concatenation,
            // and the message checked later quotes the folder as configured.
            string logs = Fixture.NewFolder() + "/";
            string mail = Fixture.NewFolder();

            string result = Fixture.WithConfiguration(c =>
            {
                Fixture.Setting(c, "tnlName", "Kotor");
                Fixture.Setting(c, "tnlLogsFolder", logs);
                Fixture.Setting(c, "tnlSupportEmail", "support@example.com");
                Fixture.Setting(c, "tnlSenderEmail", "kotor@example.com");
                MailTo(c, mail);
            }, null, () => Fixture.Result(Exceptions.Log(new InvalidOperationException("The disk is full"))));

            Assert.Equal("", result);
            XElement error = Assert.Single(XDocument.Load(logs + "errorlog" + Today + ".xml").Root.Elements("error"));
            Assert.Equal("The disk is full", (string)error.Element("message"));
            // Exactly one file shows exactly one mail was sent to support.
            string message = File.ReadAllText(Assert.Single(Directory.GetFiles(mail)));
            Assert.Contains("Subject: Application Error: Kotor on " + Environment.MachineName, message);
            Assert.Contains("To: support@example.com", message);
            // The body is HTML, with a table row per field.
            Assert.Contains("<td>message</td>", message);
            Assert.Contains("The disk is full", message);
        }

        [Fact]
        public void LogWithoutSupportAddressOrLogsFolder()
        {
            string logs = Fixture.NewFolder() + "/";
            string mail = Fixture.NewFolder();
            // No tnlSupportEmail is set, so Log writes the file but sends no mail.
            Action<XElement> noSupport = c => { Fixture.Setting(c, "tnlLogsFolder", logs); MailTo(c, mail); };

            string result = Fixture.WithConfiguration(noSupport, null, () =>
                Fixture.Result(Exceptions.Log(new Exception("first")) + Exceptions.Log(new Exception("second"))));

            Assert.Equal("", result);
            Assert.Empty(Directory.GetFiles(mail));
            // The second error is appended to the same day's file, after the first.
            Assert.Equal(new[] { "first", "second" }, XDocument.Load(logs + "errorlog" + Today + ".xml").Root.Elements("error").Select(e => (string)e.Element("message")));

            string missing = logs + "missing/";
            // The logs folder does not exist, so Log returns a message naming it instead of
            // throwing, and does not create the folder.
            result = Fixture.WithConfiguration(c => Fixture.Setting(c, "tnlLogsFolder", missing), null, () => Fixture.Result(Exceptions.Log(new Exception("lost"))));

            Assert.Equal("Errors directory " + missing + " does not exist", result);
        }
    }
}
