/*
 * Records errors to a set of targets chosen by LogTargets bit flags: an XML log file, an email to
 * the configured support address, a database step and the Windows event log. LogErrorInternal runs
 * the file, database and email steps in that order. Each step returns an empty string on success
 * or a message on failure, and those messages are joined into the result. A non-empty result goes
 * to the event log together with the original message. Log writes to errorlog through File, Email
 * and Database, intrusions go to intrusionlog through File and Database, and HTTP statuses use
 * Database alone.
 */
using System;

namespace Telnetix.Lib

{
    /// <summary>
    /// logs application errors - from anywhere - to log files, email, the database and the Windows event log
    /// a non-blank result means that at least one logging target failed
    /// </summary>
    public static class Exceptions
	{
		/// <summary>
		/// Sums to 7, the same bits as LogTargets.All. EventLog (8) is left out, so the Log
		/// overloads write to the event log only when a target fails.
		/// </summary>
		private static int DefaultTargets => (int)LogTargets.File + (int)LogTargets.Email + (int)LogTargets.Database;
		
        #region Logging

        /// <summary />
        /// <param name="errorMessage"></param>
        /// <param name="extraInformation"></param>
        /// <param name="source"></param>
        /// <param name="stackTrace"></param>
        /// <param name="targets"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private static string LogErrorInternal(string errorMessage, string extraInformation, string source, string stackTrace, int targets, LogFileNames fileName)
        {
			ExceptionData data = new ExceptionData(errorMessage);
			data.ExtraInformation = extraInformation;
			data.Source = source;
			data.StackTrace = stackTrace;
            
			string result = String.Empty;	//need to know which logging system failed in the last ditch system, to send it to ntevent log
			string emailResult = String.Empty;	//separate this so we always know the file log failed
			// Bitwise tests let any combination run; for example, FileAndDatabase (5) runs the
			// file and database steps and skips email.
			if ((targets & (int) LogTargets.File) > 0)
			{
				result = LogToFile(data, fileName);
			}

			// Appends, so a file failure recorded above is kept beside the database result.
			if ((targets & (int) LogTargets.Database) > 0)
			{
				result += LogToDatabase(data, fileName);
			}

			if ((targets & (int) LogTargets.Email) > 0)
			{
				emailResult += LogToEmail(data);
                // An email failure on its own is written to the log file instead of joining the
                // result. If that file write succeeds the result stays empty and no failure
                // reaches the event log; if other targets already failed, the email message is
                // appended instead.
                if (emailResult != "" && result == "")
                {
                    ExceptionData emailExceptionData = new ExceptionData(emailResult);
                    emailExceptionData.Source = "Telnetix.Lib.Exceptions.LogToEmail";
                    result = LogToFile(emailExceptionData, fileName);
                }
                else
                {
                    result += emailResult;
                }
			}

			//if at least one failed, write to NT Event Log - make sure exceptions are logged regardless
			if (result != "")
			{
				//append the Target error data to the original error
				data.Message = result + " error to be logged was: " + data.Message;
				data.ClearOutput();
                // Failure entries use event id 500, which sets them apart from requested event-log
                // copies, which use 600.
                LogToNTEventLog(data.Text, System.Diagnostics.EventLogEntryType.Error, (int)KnownEventId.LocalError);
			}
			else
			{
				// Reached only when every chosen target succeeded, so a requested EventLog copy is
				// not written twice.
				if ((targets & (int) LogTargets.EventLog) > 0)
				{
					LogToNTEventLog(data.Text, System.Diagnostics.EventLogEntryType.Error, (int)KnownEventId.ExceptionLog);
				}
			}
			return result;
		}

		private static string LogException(Exception exception, string extraText, int targets, LogFileNames fileName)
		{
			string errorMessage;
			string source;
			string stackTrace;
			bool performLogging = true;

			try
			{
				// A null exception throws here and lands in the catch, which then logs a message
				// about LogException itself, with the catch's stack trace and the original
				// extraText.
				errorMessage = exception.Message;
				source = exception.Source + " - Type: " + exception.GetType().ToString();
				stackTrace = exception.StackTrace;
				// Provider errors add their codes to extraText; a SqlException appends " Error#
				// <Number> on line: <LineNumber> Server: <Server>".
				if (exception is System.Data.SqlClient.SqlException)
				{
					System.Data.SqlClient.SqlException ex = (System.Data.SqlClient.SqlException)exception;
					extraText = extraText + " Error# " + ex.Number + " on line: " + ex.LineNumber;
					extraText += " Server: " + ex.Server;
				}
                if (exception is System.Data.OleDb.OleDbException)
                {
                    System.Data.OleDb.OleDbException ex = (System.Data.OleDb.OleDbException)exception;
                    extraText = extraText + " Error# " + ex.ErrorCode;
                }
			}
			catch (System.Exception ex)
			{
				errorMessage = "error in Telnetix.Lib.Exceptions.LogException: " + ex.Message;
				source = "Telnetix Framework";
				stackTrace = ex.StackTrace;
			}

			//now we have our error function, log it
			if (performLogging)
			{
				return LogErrorInternal(errorMessage, extraText, source, stackTrace, targets, fileName);
			}
			else
			{
				return "";
			}
		}

		private static string GetErrorMailXsl()
		{
			// Fallback stylesheet, used when no errormail.xsl file sits beside the assembly.
			return GetResourceTextFile("Telnetix.Lib.Resources.ErrorLog.xsl");
		}

		private static string GetResourceTextFile(string name)
		{
			string result = string.Empty;

			// A missing resource gives a null stream, and the StreamReader constructor then throws
			// ArgumentNullException, which LogErrorFormatEmail catches.
			using (System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly()
				.GetManifestResourceStream(name))
			{
				using (System.IO.StreamReader sr = new System.IO.StreamReader(stream))
				{
					result = sr.ReadToEnd();
				}
			}
			return result;
		}

		private static string LogErrorFormatEmail(ExceptionData data)
		{
			string result = String.Empty;
            string styleSheetPath = string.Empty;
			//transform the email
			try
			{
				// A stylesheet file next to the assembly takes precedence over the embedded one.
				// The embedded text goes through the string overload, which wraps a bare template
				// fragment in a stylesheet header.
				styleSheetPath = GetStyleFile();
				if (System.IO.File.Exists(styleSheetPath))
				{
					//ensure we have a good styleSheetPath
					System.Xml.XmlDocument dataDoc = new System.Xml.XmlDocument();
					dataDoc.LoadXml(data.Xml);
					result = Telnetix.Lib.Xml.XmlHelper.TransformXML(dataDoc, styleSheetPath);
				}
				else
				{
					System.Xml.XmlDocument dataDoc = new System.Xml.XmlDocument();
					dataDoc.LoadXml(data.Xml);
					result = Telnetix.Lib.Xml.XmlHelper.TransformXML(dataDoc.OuterXml, GetErrorMailXsl());
				}
			}
			catch (System.Exception ex)
			{
				// Any formatting failure becomes the mail body, so an email is still attempted
				// with this text.
				result = "Error while formatting an error message: " + ex.Message;
			}
			return result;
		}

		/// <summary />
		/// <param name="data"></param>
        /// <returns>non-blank means an error occurred</returns>
		private static string LogToEmail(ExceptionData data)
		{
			bool isHtml = false;
			string emailBody = LogErrorFormatEmail(data);
			string emailSubject = "Application Error: " + Config.AppName + " on " + RuntimeEnvironment.ServerName;
			emailBody += System.Environment.NewLine;

			// HTML is detected only by a literal, case-sensitive "<html>"; a body starting
			// "<HTML>" or "<html lang=...>" is sent as plain text.
			if (emailBody.IndexOf("<html>") > -1)
			{
				isHtml = true;
			}

			//if no support email address, errors will not be sent
			string supportEmail = Config.SupportEmail;
			// An empty SupportEmail means nothing is sent, and the empty return counts as success.
			if (!String.IsNullOrEmpty(supportEmail))
			{
				//If this is being called by the email component we do not want eternal errors
				MailMessage msg = new MailMessage();
				msg.Subject = emailSubject;
				msg.Body = emailBody;
				msg.SenderAddress = Config.SenderEmail;
				msg.UseHtml = isHtml;
				msg.LogExceptions = false;

				//This will be read from the Config.SupportEmail so you need to have put this address in config
				msg.AddRecipient(supportEmail, "");
				msg.Send();
                // The message's Result string is passed back as the email target's failure text.
                return msg.Result;
			}
			else
			{
                return "";
            }
		}

        /// <summary>
        /// Uses local time, so the name is errorlog followed by the yyyy-MM-dd date and ".xml". It
        /// relies on LogsFolder ending in a separator.
        /// </summary>
        public static string CurrentErrorLogFile => Config.LogsFolder + LogFileNames.ErrorLog.ToString().ToLower() + DateTime.Now.ToString("yyyy-MM-dd") + ".xml";
        public static string CurrentIntrusionLogFile => Config.LogsFolder + LogFileNames.IntrusionLog.ToString().ToLower() + DateTime.Now.ToString("yyyy-MM-dd") + ".xml";
		
		private static string LogToFile(ExceptionData data, LogFileNames fileName)
		{
			string logsPath = Config.LogsFolder;
			string result = String.Empty;
			// LogFileNames.None and an empty logs folder both return an empty string without
			// writing, so they count as success; only a missing directory or a failed write
			// returns text.
			if (fileName != LogFileNames.None)
			{
                if (logsPath != "")
				{
					if (System.IO.Directory.Exists(logsPath))
					{
						// Only the lower-cased name stem, such as "errorlog", is passed to
						// IOHelper.WriteXMLLogFile; the logs folder checked above is not passed.
						result = IOHelper.WriteXMLLogFile(fileName.ToString().ToLower(), data.Xml, "errors", "1.0");
						if (result != "")
						{
							result = "Error in Telnetix.Lib.Exceptions.LogToFile: " + result;
						}
					}
					else
					{
						result = "Errors directory " + logsPath + " does not exist";
					}
				}
			}

			return result;
		}

		/// <summary />
		/// <param name="data"></param>
        /// <returns>non-blank means an error occurred</returns>
		private static string LogToDatabase(ExceptionData data, LogFileNames logType)
		{
			// Returns an empty string for every input, so the Database flag never adds a failure
			// to the result.
			return "";
		}

		/// <summary />
		/// <returns></returns>
		private static string GetStyleFile()
		{
			// errormail.xsl is looked for in the assembly directory, not in AppFolder or
			// LogsFolder.
			return System.IO.Path.Combine(RuntimeEnvironment.AssemblyDirectory, @"errormail.xsl");
		}
        #endregion

        #region Windows Event Log

        /// <summary>
        /// Event ids written by LogToNTEventLog: 500 after a target failure, 600 for a requested
        /// event-log copy, and 200 for the public single-argument overload.
        /// </summary>
        internal enum KnownEventId
		{
			Custom = 100,
			LocalError = 500,
            ExceptionLog = 600,
			PublicCall = 200
		}

        /// <summary>
        /// Public entry point that writes an Error entry with id 200.
        /// </summary>
        public static void LogToNTEventLog(string error)
        {
            LogToNTEventLog(error, System.Diagnostics.EventLogEntryType.Error, (int)KnownEventId.PublicCall);
        }

        /// <summary>
        /// sources like telnetix aren't created by default, you may need to sudo create them.
        /// </summary>
        internal static void LogToNTEventLog(string data, System.Diagnostics.EventLogEntryType type, int id)
        {
            // An empty string writes nothing. Exceptions from opening the log or writing to it,
            // such as an unregistered source, are swallowed after a console message.
            if (data != "")
            {
                try
                {
                    // The "." machine name selects the local machine's Application log.
                    using (System.Diagnostics.EventLog eventLog = new System.Diagnostics.EventLog("Application", ".", Config.EventLogSourceName))
                    {
                        eventLog.WriteEntry(data, type, id);
                    }
                }
                catch
                {
                    HandleNTEventLogException();
                }
            }
        }

		private static void HandleNTEventLogException()
		{
			// Writes to standard output only; the caller gets no return value or exception.
			System.Console.WriteLine("Application error</b>, the Windows event log source is not set up correctly.");
		}
		#endregion



        #region Public_Log

        /// <summary>
        /// The exception overloads go through LogException with DefaultTargets. The message-only
        /// overloads call LogErrorInternal directly with an empty source and stack.
        /// </summary>
        public static string Log(Exception exception)
		{
			return Log(exception, string.Empty, DefaultTargets);
		}

        public static string Log(string errorMessage)
		{
			return LogErrorInternal(errorMessage, string.Empty, string.Empty, string.Empty, Exceptions.DefaultTargets, LogFileNames.ErrorLog);
		}

		public static string Log(string errorMessage, string extraText)
		{
			return LogErrorInternal(errorMessage, extraText, string.Empty, string.Empty, Exceptions.DefaultTargets, LogFileNames.ErrorLog);
		}

		public static string Log(string errorMessage, string extraText, string source, string stack)
		{
			return LogErrorInternal(errorMessage, extraText, source, stack, Exceptions.DefaultTargets, LogFileNames.ErrorLog);
		}

		public static string Log(Exception exception, string extraText)
		{
			return Log(exception, extraText, DefaultTargets);
		}

		public static string Log(Exception exception, string extraText, int targets)
		{
			return LogException(exception, extraText, targets, LogFileNames.ErrorLog);
		}

		public static void LogProfileEntry(string xml)
		{
			// Skipped when LogsFolder is empty. The write's result is discarded, so profile
			// failures are not reported.
			string profilePath = Config.LogsFolder;
			if (profilePath != "")
			{
				IOHelper.WriteXMLLogFile("profilelog", xml, "profile", "1.0");
			}
		}

		internal static string LogIntrusion(Exception exception, string extraText)
		{
			// FileAndDatabase (5) sends intrusions to the intrusionlog file and the database step,
			// never to email.
			return LogException(exception, extraText, (int)LogTargets.FileAndDatabase, LogFileNames.IntrusionLog);
		}
		
		internal static string LogIntrusion(string errorMessage, string extraText)
		{
			return LogErrorInternal(errorMessage, extraText, string.Empty, string.Empty, (int) LogTargets.FileAndDatabase, LogFileNames.IntrusionLog);
		}

		internal static string LogHttpStatus(int httpStatus, string url)
		{
			// Database only, so the PageHits name reaches only LogToDatabase. Since that step
			// returns an empty string, the result is empty and no event-log entry is made.
			return LogErrorInternal("HTTP Status: " + httpStatus, url, "HttpRuntime", string.Empty, (int) LogTargets.Database, LogFileNames.PageHits);
		}
        #endregion

        #region Nested type: LogFileNames

        /// <summary>
        /// Lower-cased member names are the log file stems, so IntrusionLog gives "intrusionlog";
        /// None suppresses the file write.
        /// </summary>
        private enum LogFileNames
		{
			None,
			ErrorLog,
			IntrusionLog,
			PageHits
		}

		/// <summary>
		/// Combined values are bit sums: FileAndDatabase is 1|4 and All is 1|2|4, which leaves out
		/// EventLog. Test single flags with &amp;, as LogErrorInternal does.
		/// </summary>
		[Flags()]
        public enum LogTargets
        {
            None = 0,
            File = 1,
            Email = 2,
            Database = 4,
            EventLog = 8,
            FileAndDatabase = 5,
            All = 7
        }
		#endregion
	}
}
