/*
 * Gathers the context of one failure in a local process and renders it on demand as an XML error
 * element or as plain text. The constructor stores the message and fills machine, user and
 * application fields from Config and Environment; callers then set the remaining fields and read
 * Xml or Text. Each rendering is built on first read and cached until ClearOutput empties both
 * caches, so fields changed after a read appear only after ClearOutput. Only the XML form includes
 * the loaded-assembly list from RuntimeEnvironment.AssembliesXML.
 */
using Telnetix.Lib.Xml;
using System;
using System.Collections.Generic;

namespace Telnetix.Lib {

	internal class ExceptionData {
		internal string ClientIP { get; set; }

		internal string UserAgent { get; set; }

		internal string Referrer { get; set; }

		internal string RawUrl { get; set; }

		internal string AuthUser { get; set; }

		internal string UserEmail { get; set; }

		internal string ServerName { get; set; }

		internal string AppName { get; set; }

		internal int ApplicationId { get; set; }

		internal string Message { get; set; }

		internal string ExtraInformation { get; set; }

		internal string Source { get; set; }

		internal string StackTrace { get; set; }

		internal string Xml {
			// An empty cache means not yet built, and both build branches always return non-empty
			// text, so the build runs once per ClearOutput; its time stamps are taken at this
			// first read, not when the object was created.
			get {

				//lazy load that xml
				if (_xml == "") {
					//might throw exception
					_xml = BuildXml();
				}
				return _xml;

			}
		}

		internal string Text {
			get {

				//lazy load that text
				if (_text == "") {
					// Uses its own cache, so Text and Xml can carry different time stamps when
					// read at different moments.
					_text = BuildText();
				}
				return _text;

			}
		}

		/// <summary>
		/// Filled by callers through QueryStringData and FormData; neither build method includes
		/// them, only RequestData renders them.
		/// </summary>
		private Dictionary<string, string> _queryStringData = new Dictionary<string, string>();
		private Dictionary<string, string> _formData = new Dictionary<string, string>();
		private string _xml = string.Empty;
		private string _text = string.Empty;

		/// <summary>
		/// Message is stored before the two context setters run; the setters write separate fields,
		/// so their order does not matter.
		/// </summary>
		internal ExceptionData(string message) {
			Message = message;
			SetCommonContextData();
			SetWindowsContextData();
		}

		/// <summary>
		/// The next read of Xml or Text then rebuilds from the current field values and the current
		/// time.
		/// </summary>
		internal void ClearOutput() {
			_xml = "";
			_text = "";
		}

		private string ApplicationRootURL {
			get {
				return Environment.CurrentDirectory;
			}
		}

		/// <summary>
		/// Writes every query-string pair, then every form pair, as "key = value" followed by
		/// separator, including after the last pair; with both dictionaries empty the result is an
		/// empty string. Only the exact, case-sensitive form key txtPassword has its value masked.
		/// </summary>
		internal string RequestData(string separator) {
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach (string k in _queryStringData.Keys) {
				sb.Append(k + " = " + _queryStringData[k] + separator);
			}
			foreach (string k in _formData.Keys) {
				if (k == "txtPassword") {
					sb.Append(k + " = ***************" + separator);
				} else {
					sb.Append(k + " = " + _formData[k] + separator);
				}
			}
			return sb.ToString();
		}

		internal Dictionary<string, string> QueryStringData => _queryStringData;

		internal Dictionary<string, string> FormData => _formData;

		/// <summary>
		/// Unknown replaces a null or empty configured name, but both build methods read
		/// Config.AppName directly, so the replacement shows only through the AppName property.
		/// </summary>
		private void SetCommonContextData() {
			AppName = Config.AppName;
			ApplicationId = Config.ApplicationId;
			if (string.IsNullOrEmpty(AppName)) {
				AppName = "Unknown";
			}
			UserEmail = "";
		}

		private void SetWindowsContextData() {
			ClientIP = Environment.MachineName;
			UserAgent = Environment.OSVersion.ToString();
			Referrer = "n/a";
			RawUrl = Environment.CommandLine.Replace("\"", "");
			AuthUser = Environment.UserDomainName + "\\" + Environment.UserName;
			ServerName = Environment.MachineName;
		}

		private string BuildText() {
			string result = string.Empty;
			System.Text.StringBuilder sb;
			try {
				sb = new System.Text.StringBuilder();
				// Message, Url and Referrer pass through XmlHelper.FixString; the other values are
				// written as they are.
				sb.AppendLine("Appname: " + Config.AppName);
				sb.AppendLine("Time: " + DateTime.Now.ToString("d-MMM-yyyy HH:mm:ss"));
				sb.AppendLine("XmlTime: " + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
				sb.AppendLine("Message: " + XmlHelper.FixString(Message));
				sb.AppendLine("ClientIP: " + ClientIP);
				sb.AppendLine("UserAgent: " + UserAgent);
				sb.AppendLine("Url: " + XmlHelper.FixString(RawUrl));
				sb.AppendLine("Referrer: " + XmlHelper.FixString(Referrer));
				sb.AppendLine("User: " + AuthUser);
				sb.AppendLine("Extra: " + ExtraInformation);
				sb.AppendLine("Source: " + Source);
				sb.AppendLine("StackTrace:" + StackTrace);
				result = sb.ToString();
			} catch (Exception ex) {
				//fall back to a minimal report about the failure itself
				sb = new System.Text.StringBuilder();
				// This fallback writes an XML-shaped error element with fixed values and the build
				// exception's details, then repeats the original message in text form.
				sb.AppendLine("<error appname=\"" + Config.AppName + "\" > ");
				sb.AppendLine("<time>" + DateTime.Now.ToString("d-MMM-yyyy HH:mm:ss") + "</time>");
				sb.AppendLine("<message>Error in ErrorXML: " + XmlHelper.FixString(ex.Message) + "</message>");
				sb.AppendLine("<clientip>1.1.1.1</clientip>");
				sb.AppendLine("<useragent>unknown</useragent>");
				sb.AppendLine("<url>unknown</url>");
				sb.AppendLine("<referrer>unknown</referrer>");
				sb.AppendLine("<user></user>");
				sb.AppendLine("<extra>unknown</extra>");
				sb.AppendLine("<source>Telnetix.Lib.Exceptions</source>");
				sb.AppendLine("<stacktrace><![CDATA[" + XmlHelper.FixString(ex.StackTrace) + "]]></stacktrace>");
				sb.AppendLine("</error>");
				sb.AppendLine("Appname: " + Config.AppName);
				sb.AppendLine("Time: " + DateTime.Now.ToString("d-MMM-yyyy HH:mm:ss"));
				sb.AppendLine("Message: " + XmlHelper.FixString(Message));
				sb.AppendLine("Source: Telnetix.Lib.Exceptions");
				sb.AppendLine("StackTrace:" + ex.StackTrace);
				result = sb.ToString();
			}
			return result;
		}

		private string BuildXml() {
			string result = string.Empty;
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			System.Text.StringBuilder sb1;
			try {
				// Any throw here, including from AssembliesXML, discards the partial builder and
				// switches to the fallback.
				sb.Append("<error ");
				sb.Append(" appname=\"" + Config.AppName + "\" > " + Environment.NewLine);
				sb.Append("<time>" + DateTime.Now.ToString("d-MMM-yyyy HH:mm:ss") + "</time>" + Environment.NewLine);
				sb.Append("<xmltime>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "</xmltime>" + Environment.NewLine);
				sb.Append("<message>" + XmlHelper.FixString(Message) + "</message>" + Environment.NewLine);
				sb.Append("<clientip>" + ClientIP + "</clientip>" + Environment.NewLine);
				sb.Append("<useragent>" + UserAgent + "</useragent>" + Environment.NewLine);
				sb.Append("<url>" + XmlHelper.FixString(RawUrl) + "</url>" + Environment.NewLine);
				sb.Append("<referrer>" + XmlHelper.FixString(Referrer) + "</referrer>" + Environment.NewLine);
				sb.Append("<user>" + AuthUser + "</user>" + Environment.NewLine);
				sb.Append("<extra><![CDATA[" + XmlHelper.FixString(ExtraInformation) + "]]></extra>" + Environment.NewLine);
				sb.Append("<source><![CDATA[" + XmlHelper.FixString(Source) + "]]></source>" + Environment.NewLine);
				sb.Append("<stacktrace><![CDATA[" + XmlHelper.FixString(StackTrace) + "]]></stacktrace>" + Environment.NewLine);
				sb.Append(RuntimeEnvironment.AssembliesXML());
				sb.Append("</error>" + Environment.NewLine);
				result = sb.ToString();
			} catch (Exception ex) {
				// A separate builder keeps the partial output out of the result; the element names
				// stay the same, with fixed values replacing the captured fields.
				sb1 = new System.Text.StringBuilder();
				sb1.Append("<error appname=\"" + Config.AppName + "\" > " + Environment.NewLine);
				sb1.Append("<time>" + DateTime.Now.ToString("d-MMM-yyyy HH:mm:ss") + "</time>" + Environment.NewLine);
				sb1.Append("<xmltime>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "</xmltime>" + Environment.NewLine);
				sb1.Append("<message>Error in ErrorXML: " + XmlHelper.FixString(ex.Message) + "</message>" + Environment.NewLine);
				sb1.Append("<clientip>1.1.1.1</clientip>" + Environment.NewLine);
				sb1.Append("<useragent>unknown</useragent>" + Environment.NewLine);
				sb1.Append("<url>unknown</url>" + Environment.NewLine);
				sb1.Append("<referrer>unknown</referrer>" + Environment.NewLine);
				sb1.Append("<user>unknown</user>" + Environment.NewLine);
				sb1.Append("<extra>unknown</extra>" + Environment.NewLine);
				sb1.Append("<source>Telnetix.Lib.Exceptions</source>" + Environment.NewLine);
				sb1.Append("<stacktrace><![CDATA[" + XmlHelper.FixString(ex.StackTrace) + "]]></stacktrace>" + Environment.NewLine);
				sb1.Append("</error>");
				result = sb1.ToString();
			}
			return result;
		}
	}

}
