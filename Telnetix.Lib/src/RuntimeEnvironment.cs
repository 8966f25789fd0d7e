/*
 * Reports facts about the running process for diagnostics: machine name, OS version, where the
 * executing assembly was loaded from, the entry assembly's product name and the versions of loaded
 * assemblies. Every member is static and reads current process state on each call; nothing is
 * cached. AssembliesXML turns the filtered assembly list into the XML fragment that ExceptionData
 * embeds in its error report.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Telnetix.Lib {
	public static class RuntimeEnvironment {

		public static string ServerName {
			get { return Environment.MachineName; }
		}

		public static string ClientIPAddress {
			get { return "127.0.0.1"; }
		}

		public static string UserAgent {
			get { return Environment.OSVersion.ToString(); }
		}

		public static string AssemblyLocation {
			get {
				System.Reflection.Assembly assy = System.Reflection.Assembly.GetExecutingAssembly();
				// The URI escaping of EscapedCodeBase is undone, so a space is a space again; forward
				// slashes remain.
				string filepath = Uri.UnescapeDataString(assy.EscapedCodeBase);
				filepath = filepath.Replace("file:///", "");
				return filepath;
			}
		}

		public static string AssemblyDirectory {
			get {
				System.Reflection.Assembly assy = System.Reflection.Assembly.GetExecutingAssembly();
				// CodeBase is unescaped, as AssemblyLocation is, and GetDirectoryName also turns
				// the forward slashes into backslashes.
				string filepath = assy.CodeBase;
				filepath = filepath.Replace("file:///", "");
				filepath = Path.GetDirectoryName(filepath);
				return filepath;
			}
		}

		public static string EntryAssemblyProductName {
			get {
				try {
					// Any failure returns an empty string: a null entry assembly makes
					// GetCustomAttribute throw, and a missing product attribute leaves attr null
					// so reading Product throws.
					System.Reflection.AssemblyProductAttribute attr = (System.Reflection.AssemblyProductAttribute)Attribute.GetCustomAttribute(System.Reflection.Assembly.GetEntryAssembly(), typeof(System.Reflection.AssemblyProductAttribute));
					return attr.Product;
				} catch (Exception) {
					return "";
				}
			}
		}

		/// <summary>
		/// the windows drive letter, if applicable,we are running on
		/// </summary>
		/// <remarks>URI is something like: FILE://C:/projects/MyFileDialog/bin/Debug/File.DLL</remarks>
		public static string AssemblyDriveLetter {
			get {
				System.Reflection.Assembly assy = System.Reflection.Assembly.GetExecutingAssembly();
				string path = assy.EscapedCodeBase;
				string drive = "C";
				System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"\/\/([a-z]):\/", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				System.Text.RegularExpressions.Match m = reg.Match(path);
				if (m.Success) {
					drive = m.Groups[1].ToString();
				}
				return drive;
			}
		}

		#region Environment helper functions

		public static SortedDictionary<string, string> GetLoadedAssemblies(bool includeSystem) {
			SortedDictionary<string, string> d = new SortedDictionary<string, string>();
			System.Reflection.Assembly[] asm = AppDomain.CurrentDomain.GetAssemblies();
			string name = string.Empty;
			int u = 0;
			System.Text.RegularExpressions.Regex system = null;
			// With includeSystem true, the pattern matches no ordinary assembly name, so nothing
			// is excluded; otherwise names starting with System or with Microsoft plus any
			// character, or containing mscorlib, are skipped. Matching is on FullName, while keys
			// use the simple name.
			if (includeSystem) {
				system = new System.Text.RegularExpressions.Regex(@"impossible_Namexszas", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			} else {
				system = new System.Text.RegularExpressions.Regex(@"(^System)|(^Microsoft.)|(mscorlib)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			}
			try {
				foreach (System.Reflection.Assembly assy in asm) {
					if (!system.IsMatch(assy.FullName)) {
						name = assy.GetName().Name;
						// Add throws when two loaded assemblies share a simple name, and the catch
						// ends the whole loop; for example, after three entries a second Foo adds
						// the key Error3__Foo with the exception message and skips the rest.
						d.Add(name, assy.GetName().Version.ToString());
						u += 1;
					}
				}
			} catch (Exception ex) {
				d.Add(("Error" + u.ToString()) + ("__" + name), ex.Message);
			}
			return d;
		}

		public static SortedDictionary<string, string> GetLoadedAssemblies(string pattern) {
			//this time just get what we ask for
			SortedDictionary<string, string> d = new SortedDictionary<string, string>();
			string name = string.Empty;
			int u = 0;
			try {
				System.Reflection.Assembly[] asm = AppDomain.CurrentDomain.GetAssemblies();
				// Built inside the try, so an invalid pattern yields one entry keyed Error0__
				// instead of throwing.
				System.Text.RegularExpressions.Regex include = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				foreach (System.Reflection.Assembly assy in asm) {
					if (include.IsMatch(assy.FullName)) {
						name = assy.GetName().Name;
						d.Add(name, assy.GetName().Version.ToString());
						u += 1;
					}
				}
			} catch (Exception ex) {
				d.Add(("Error" + u.ToString()) + ("__" + name), ex.Message);
			}
			return d;
		}

		/// <summary>
		/// Send back a nice xml string of version numbers of loaded assemblies
		/// and also the .net version running
		/// </summary>
		public static string AssembliesXML() {
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// Only Major, Minor and Build are joined; the Revision part is dropped.
			string dotNetVersion = Environment.Version.Major + "." + Environment.Version.Minor + "." + Environment.Version.Build;
			SortedDictionary<string, string> d = GetLoadedAssemblies(false);
			sb.AppendLine("<assemblies dotnetversion=\"" + dotNetVersion + "\" >");
			// Keys come out in sorted order, one self-closing element each; names and versions are
			// written without escaping.
			foreach (string k in d.Keys) {
				sb.Append("<assembly name=\"" + k + "\"");
				sb.Append(" version=\"" + d[k] + "\"");
				sb.AppendLine("/>");
			}
			sb.AppendLine("</assemblies>");
			return sb.ToString();
		}

		#endregion

	}
}
