using System;
using System.Configuration;
using System.Net.Configuration;
using System.Net.Mail;

namespace Telnetix.Lib
{
    /// <summary>
    /// An e-mail sent through System.Net.Mail.SmtpClient, as the program's
    /// &lt;system.net&gt;&lt;mailSettings&gt; configure it: an SMTP host or a pickup directory.
    /// </summary>
    public class MailMessage
    {
        private readonly System.Net.Mail.MailMessage _message = new System.Net.Mail.MailMessage();

        public string Subject { get; set; }

        public string Body { get; set; }

        public string SenderAddress { get; set; }

        public bool UseHtml { get; set; }

        /// <summary>
        /// Whether a failure to send goes through Exceptions.Log; Exceptions turns it off for its
        /// own mails so that a failing mail cannot loop.
        /// </summary>
        public bool LogExceptions { get; set; } = true;

        /// <summary>
        /// Empty after a successful Send, otherwise the error text.
        /// </summary>
        public string Result { get; private set; } = "";

        public void AddRecipient(string address, string name)
        {
            _message.To.Add(new MailAddress(address, name));
        }

        public void Send()
        {
            try
            {
                _message.From = new MailAddress(SenderAddress);
                _message.Subject = Subject;
                _message.Body = Body;
                _message.IsBodyHtml = UseHtml;
                using (SmtpClient client = new SmtpClient())
                {
                    // Mono's SmtpClient reads only the network settings of the configuration.
                    SmtpSection settings = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                    client.DeliveryMethod = settings.DeliveryMethod;
                    client.PickupDirectoryLocation = settings.SpecifiedPickupDirectory.PickupDirectoryLocation;
                    client.Send(_message);
                }
                Result = "";
            }
            catch (Exception ex)
            {
                Result = ex.Message;
                if (LogExceptions)
                {
                    Exceptions.Log(ex);
                }
            }
        }
    }
}
