using System;
using System.IO;

namespace Telnetix.Lib {
	public static class IOHelper {
		private static readonly int m_MaxFileNameLength = 255;

		/// <summary>
		/// Makes sure only allowed characters are in the file name.
		/// max length: 32 chars 
		/// </summary>
		/// <param name="aName">filename to be fixed</param>
		/// <returns>fixed filename</returns>
		public static string FixFileName(string aName) {
			// The default cap of 32 applies to the whole name, extension included, so
			// "report.xlsx" keeps at most 27 characters of its stem.
			return FixFileName(aName, 32);
		}

		/// <summary>
		/// Makes sure only allowed characters are in the file name.
		/// </summary>
		/// <param name="aName">filename to be fixed</param>
		/// <param name="maxLength">maximum length of the returned file name</param>
		/// <returns>fixed filename</returns>
		public static string FixFileName(string aName, int maxLength) {
			//  from http://winscp.vse.cz/eng/docs/kb_kb025
			aName = System.Text.RegularExpressions.Regex.Replace(aName, @"[^a-zA-Z0-9\._-]", "");
			// Requests above 255 are clamped to 255, so a caller can ask for more but never gets
			// it.
			if (maxLength > m_MaxFileNameLength) {
				maxLength = m_MaxFileNameLength;
			}
			//if there is a problem w the filename, particularly length issues, exception thrown
			string f = System.IO.Path.GetFileNameWithoutExtension(aName);
			string x = System.IO.Path.GetExtension(aName);
			try {
				// The extension is always kept whole and only the stem is cut; with maxLength 10
				// and ".xlsx", the stem keeps 5 characters.
				if (f.Length > maxLength - x.Length) {
					f = f.Substring(0, maxLength - x.Length);
					aName = f + x;
				}
			} catch (Exception) {
				throw new System.IO.PathTooLongException("file name too long, 255 characters only");
			}
			return aName;
		}

		public static string RemoveTopLevelDirectory(string fullPath) {
			// The first pass turns a drive path such as "C:\Users\report.txt" into
			// "...\report.txt" by dropping the drive and first folder.
			string returnPath = System.Text.RegularExpressions.Regex.Replace(fullPath, @"\W*[a-z]:\\\w+\\", @"...\", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			// The second pass handles a path starting with a double backslash, collapsing the two
			// leading folders after it into "...\".
			returnPath = System.Text.RegularExpressions.Regex.Replace(returnPath, @"\W*([\\])\\\w+\\\w+\\", @"...\", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			return returnPath;
		}

		public static readonly string FILETIMESTAMP = "yyyyMMddHHmmss";

		public static void DeleteFile(string fileName) {
			if (System.IO.File.Exists(fileName)) {
				System.IO.File.Delete(fileName);
			} else {
				Exceptions.Log("IOHelper.DeleteFile, file not found: '" + fileName + "'");
			}
		}

		public static void SaveTextFile(string fileName, string text) {
			// Forward slashes become backslashes and runs of backslashes collapse to one before
			// the file is created.
			fileName = FixPath(fileName);   //sometimes i pass the path as + instead of Path.Combine, this will fix that.
			try {
				// CreateText overwrites any existing file, and the folder must already exist;
				// VerifyPath is the way to create it first.
				using (var sw = System.IO.File.CreateText(fileName)) {
					sw.Write(text);
					sw.Flush();
					sw.Close();
				}
			} catch (Exception e) {
				Exceptions.Log(e, fileName);
				throw;
			}
		}

		public static string LoadTextFromFile(string fileName) {
			string strContents = string.Empty;
			try {
				using (StreamReader sr = new StreamReader(fileName)) {
					strContents = sr.ReadToEnd();
				}
			} catch (Exception e) {
				Exceptions.Log(e);
				throw;
			}
			return strContents;
		}

		public static void SaveDebugTextFile(string fileName, string content) {
			if (Config.CurrentDebugLevel > Config.DebugLevels.Live) {
				// The separator is joined by Combine and the name is appended by plain
				// concatenation, so the file always lands in a "debug" subfolder of the logs
				// folder.
				fileName = System.IO.Path.Combine(Config.LogsFolder, "debug\\") + fileName;
				VerifyPath(fileName);
				SaveTextFile(fileName, content);
			}
		}

		/// <summary>
		/// checks full path, including filename at the end, makes sure directory structure is there, if isFolder is true, then don't consider the last nodes as the filename, or as a link to a file.
		/// </summary>
		public static void VerifyPath(string fileName) {
			VerifyPath(fileName, false);
		}

		public static void VerifyPath(string fileName, bool isFolder) {
			string p = "";
			string pm1 = "";
			string pm2 = "";
			string pm3 = "";
			string pm4 = "";
			try {
				// An existing read-only file has its attributes reset to Normal so a following
				// save can overwrite it.
				if (System.IO.File.Exists(fileName)) {
					if ((System.IO.File.GetAttributes(fileName) & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly) {
						System.IO.File.SetAttributes(fileName, System.IO.FileAttributes.Normal);
					}
				} else {
					if (isFolder) {
						p = fileName;
					} else {
						// A last segment with no dot counts as a folder, so "C:\data\2024" is
						// created as a directory, while "C:\data\v1.2" is treated as a file name.
						if (System.IO.Path.GetFileName(fileName).IndexOf(".") == -1) {
							p = fileName;
						} else {
							p = System.IO.Path.GetDirectoryName(fileName);
						}

					}
					// At most four missing ancestors are checked above the target folder; the
					// creates run deepest first, and CreateDirectory builds any missing parents
					// along the way. The empty parent of a relative path counts as existing.
					if (!String.IsNullOrEmpty(p) && System.IO.Directory.Exists(p) == false) {
						pm1 = System.IO.Path.GetDirectoryName(p);
						if (!String.IsNullOrEmpty(pm1) && System.IO.Directory.Exists(pm1) == false) {
							pm2 = System.IO.Path.GetDirectoryName(pm1);
							if (!String.IsNullOrEmpty(pm2) && System.IO.Directory.Exists(pm2) == false) {
								pm3 = System.IO.Path.GetDirectoryName(pm2);
								if (!String.IsNullOrEmpty(pm3) && System.IO.Directory.Exists(pm3) == false) {
									pm4 = System.IO.Path.GetDirectoryName(pm3);
									if (!String.IsNullOrEmpty(pm4) && System.IO.Directory.Exists(pm4) == false) {
										System.IO.Directory.CreateDirectory(p);
										System.IO.Directory.CreateDirectory(pm1);
										System.IO.Directory.CreateDirectory(pm2);
										System.IO.Directory.CreateDirectory(pm3);
										System.IO.Directory.CreateDirectory(pm4);
									} else {
										System.IO.Directory.CreateDirectory(p);
										System.IO.Directory.CreateDirectory(pm1);
										System.IO.Directory.CreateDirectory(pm2);
										System.IO.Directory.CreateDirectory(pm3);
									}
								} else {
									System.IO.Directory.CreateDirectory(p);
									System.IO.Directory.CreateDirectory(pm1);
									System.IO.Directory.CreateDirectory(pm2);
								}
							} else {
								System.IO.Directory.CreateDirectory(p);
								System.IO.Directory.CreateDirectory(pm1);
							}
						} else {
							System.IO.Directory.CreateDirectory(p);
						}
					}
				}
			} catch (Exception e) {
				Exceptions.Log(e, fileName);
				throw;
			}
		}

		public static string AddTrailingCharacter(string path, string characterToAdd) {
			if (!path.EndsWith(characterToAdd)) {
				path += characterToAdd;
			}
			return path;
		}

		public static string AddTrailingSlash(string path) {
			return AddTrailingCharacter(path, System.IO.Path.DirectorySeparatorChar.ToString());
		}

		/// <summary>
		/// expands path relative to current directory
		/// </summary>
		/// <param name="path">our path with ~\ for current directory or ..\ for up a directory</param>
		/// <returns>fullpath</returns>
		public static string ExpandPath(string path) {
			//default to our app folder
			return ExpandPath(path, ExpandPath(Config.AppFolder, ""));
		}

		/// <summary>
		/// expands path relative to basePath
		/// </summary>
		/// <param name="path">our path with ~\ for current directory or ..\ for up a directory</param>
		/// <param name="basePath">the basepath</param>
		/// <returns>fullpath</returns>
		public static string ExpandPath(string path, string basePath) {
			string rp = path;
			// A tilde in the base path would be substituted again, so it is rejected before
			// anything else.
			if (basePath.IndexOf("~") > -1) {
				throw new System.IO.IOException("no tilde allowed in base path");
			}

			// "~" or ".." in the path needs a base to resolve against, so an empty base is
			// refused.
			if (System.Text.RegularExpressions.Regex.IsMatch(rp, @"~|(\.\.)")) {
				if (basePath == "") {
					throw new System.IO.IOException("Meta character specified, but no basepath specified.");
				}
			}

			try {
				if (path.StartsWith(@"~\")) {
					rp = basePath + rp.Replace(@"~\", "");
				}

				if (path.StartsWith(@"\")) {
					// A rooted path with no drive gets the drive this assembly was loaded from, so
					// "\logs" becomes "D:\logs" when running from D.
					rp = AssemblyDriveLetter + System.IO.Path.VolumeSeparatorChar + path;
				}

				if (path.StartsWith(@"..~\")) {
					// Two GetParent calls are made because the base normally ends with a
					// separator, and the first call only strips that trailing separator.
					string p = System.IO.Directory.GetParent(System.IO.Directory.GetParent(basePath).FullName).FullName;
					rp = p + System.IO.Path.DirectorySeparatorChar + rp.Replace(@"..~", "");
				}

				if (path.StartsWith(@"..\")) {
					string p1 = System.IO.Directory.GetParent(System.IO.Directory.GetParent(basePath).FullName).FullName;
					// Each further leading "..\" goes one more level up; only the leading ".." are
					// removed, so a name holding ".." stays whole.
					for (; rp.StartsWith(@"..\..\"); rp = rp.Substring(3))
						p1 = System.IO.Directory.GetParent(p1).FullName;
					rp = p1 + System.IO.Path.DirectorySeparatorChar + rp.Substring(2);
				}

				// The double separators left by the joins above collapse to one here; a leading
				// double backslash, a network share's, is kept.
				rp = System.Text.RegularExpressions.Regex.Replace(rp, @"(?<!^)\\\\", @"\");
				//just in case lets fix double \
			} catch (Exception e) {
				// This assignment has no effect on what the caller sees, because the original
				// exception is rethrown.
				rp = e.Message + ", basePath=#" + basePath + "#";
				throw;
			}
			return rp;
		}

		public static string AssemblyDriveLetter {
			get {
				System.Reflection.Assembly assy = System.Reflection.Assembly.GetExecutingAssembly();
				string path = assy.EscapedCodeBase;
				// FILE://C:/projects/MyFileDialog/bin/Debug/File.DLL
				string drive = "C";
				System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"\/\/([a-z]):\/", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				System.Text.RegularExpressions.Match m = reg.Match(path);
				if (m.Success) {
					drive = m.Groups[1].ToString();
				}
				return drive;
			}
		}

		private static void WriteTextLogFile(string name, string content) {
			try {
				string LogPath = Config.LogsFolder;
				// No separator is added, so LogsFolder must end with one; the daily file is named
				// like "app2024-01-31.log".
				string fileName = LogPath + name + DateTime.Now.ToString("yyyy-MM-dd") + ".log";
				using (StreamWriter sw = File.AppendText(fileName)) {
					sw.Write(content);
					sw.Close();
				}
			} catch (Exception ex) {
				// Failures go to the event log and are swallowed, because this method is itself
				// the fallback for XML logging.
				Exceptions.LogToNTEventLog("Telnetix.Lib.IOHelper.WriteTextLogFile" + ex.Message);
			}
		}

		/// <summary>
		/// Write the XML to our log file.
		/// </summary>
		/// <returns>empty string if no error, else string is error text</returns>
		public static string WriteXMLLogFile(string name, string xml, string rootTag, string version) {
			string LogPath = Config.LogsFolder;
			string returnString = string.Empty;
			if (LogPath != "") {
				if (System.IO.Directory.Exists(LogPath)) {
					try {
						string fileName = LogPath + name + System.DateTime.Now.ToString("yyyy-MM-dd") + ".xml";
						using (System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite))
						using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fs)) {
							// A new file gets the declaration and an opening root tag; the closing tag
							// written below keeps the file well-formed after every write.
							if (sw.BaseStream.Length == 0) {
								sw.Write("<?xml version=\"1.0\" ?>" + System.Environment.NewLine + "<" + rootTag + " version=\"" + version + "\" >" + System.Environment.NewLine);
							} else {
								// Stepping back over "</root>" lets each new entry overwrite the closing
								// tag and then append it again; this depends on the file ending with
								// exactly that tag.
								sw.BaseStream.Seek(-(rootTag.Length + 3), System.IO.SeekOrigin.End);
							}
							sw.Write(xml + "</" + rootTag + ">");
							sw.Flush();
							sw.Close();
							fs.Close();
						}
					} catch (System.IO.IOException) {
						//this is most likely a file in use exception so we will write to a temp file instead
						WriteTextLogFile(name, xml);
					} catch (Exception e) {
						returnString = " Error in Telnetix.Lib.IOHelper.WriteXMLLogFile: " + e.Message;
					}
				} else {
					returnString = "Error in Telnetix.Lib.Exceptions.WriteXMLLogFile, directory '" + LogPath + "' does not exist.";
				}
			}
			return returnString;
		}

		/// <summary>
		/// path + file + random name + ext
		/// </summary>
		public static string MakeFileNameUnique(string fileName) {
			// GetRandomFileName yields a name like "abcd1234.xyz", so the result keeps the
			// original extension after a random suffix with a dot inside it.
			return System.IO.Path.GetDirectoryName(fileName) + System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileNameWithoutExtension(fileName) + "_" + System.IO.Path.GetRandomFileName() + System.IO.Path.GetExtension(fileName);
		}

		public static string FixPath(string path) {
			return FixPath(path, @"\");
		}

		public static string Combine(string firstPath, string secondPath) {
			if (firstPath == null) firstPath = "";
			if (secondPath == null) secondPath = "";
			// A leading separator or drive is stripped so that Path.Combine does not discard
			// firstPath when secondPath is rooted.
			if (secondPath.StartsWith("\\")) {//no matter what
				secondPath = secondPath.Substring(1);
			}
			if (System.Text.RegularExpressions.Regex.IsMatch(secondPath, @"^[A-Z]:\\", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) {//if there is a drive letter
				secondPath = secondPath.Substring(3);
			}
			return System.IO.Path.Combine(firstPath, secondPath);
		}

		///<summary>
		///we gotta get rid of bad directory patterns, especially when appending
		///a relative path to a non relative path
		///change from:
		///c:/code/app/config/../../../../ddd/conf.xml
		///to
		///c:/ddd/conf.xml
		///</summary>
		public static string FixPath(string path, string separatorChar) {

			string searchString1 = string.Empty;
			string searchString2 = string.Empty;
			string replaceString = string.Empty;
			//we will have infinite loops :( since we use regex for replace, 
			//we need to double the slashes since they are escaped.
			if (separatorChar == "/") {
				searchString1 = @"\\";
				searchString2 = @"/";
				replaceString = @"/";
			} else {
				searchString1 = @"/";
				searchString2 = @"\\";
				replaceString = @"\";

			}
			// The separator strings are regex patterns, so a backslash has to be written as "\\"
			// to match a single one.
			path = System.Text.RegularExpressions.Regex.Replace(path, searchString1, replaceString);
			// Only repeated separators are collapsed, except a leading pair such as a network share's;
			// ".." segments are left unresolved despite the summary.
			path = System.Text.RegularExpressions.Regex.Replace(path, @"(?<!^)" + searchString2 + @"{2,}", replaceString);
			return path;
		}
	}
}
