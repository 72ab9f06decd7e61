/*
 * Turns a build log into an HTML report and can then start another program, returning the exit
 * code. mainF reads the log path and an optional launch command from the arguments, then refreshes
 * errorData.txt next to the executable through downloadErrorList when the file is missing or old.
 * Each pattern in that file is run against the log to count notes, warnings and errors and to wrap
 * the matched text in links with descriptions. The text is then placed into an embedded HTML
 * template and written beside the log. When there are errors or warnings, the launch goes ahead
 * only if the user confirms.
 */
using System;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace errorChecker
{
	[Microsoft.VisualBasic.CompilerServices.StandardModule]
	internal sealed class Module1
	{
		[STAThread]
		public static void Main()
		{
			Console.WriteLine("=========================================================");
			Console.WriteLine("            errorChecker.exe   -  by jdoe");
			Console.WriteLine("=========================================================");
			// The exit code set by mainF lets a calling script tell success (0) from failure (1).
			Environment.ExitCode = mainF(Environment.GetCommandLineArgs());
			Console.WriteLine("=========================================================");
		}

		/// <summary>
		///  Main method
		/// </summary>
		/// <param name="args">Array of parametres from command line</param>
		/// <returns>Exit code, 0 - ok, 1 - error</returns>
		public static int mainF(string[] args)
		{
			string errorDataPath = Application.StartupPath + @"\errorData.txt";
			string mapLog = "";
			string par = "";
			bool launch = false;
			Regex rx;
			MatchCollection matches;
			StreamReader srAss;
			string mapContents;
			string[] errorDataFile;
			string errorDesc;
			int maxErrors;
			int errorCount, warningCount, notesCount;
			string HTML;
			string errors;
			Dictionary<string, string> errorList;
			int i, j = 1;

			// Process command line parametres
			for (i = 1; i <= args.Length - 1; i++)
			{
				// The loop starts at 1 because GetCommandLineArgs puts the executable path at
				// index 0. Every argument after -launch becomes part of the launch command. Before
				// -launch, the last non-blank argument is taken as the log path.
				if (args[i] == "-launch")
				{
					launch = true;
				}
				else if (launch)
				{
					// Rebuild launch parameter
					par += " " + (args[i].Contains(" ") ? ("\"" + args[i].Replace("\"", "") + "\"") : args[i]);
				}
				else if (args[i].Trim().Length > 0)
				{
					mapLog = args[i].Trim();
				}
			}

			// Remove space at start
			if (par.Length > 0)
			{
				// Drops the leading space that the first append added, so " a -b" becomes "a -b".
				par = par.Substring(1);
			}

			if (mapLog == "")
			{
				Console.WriteLine("Error: no logfile specified");
				usage();
				return 1;
			}

			//Read logfile contents
			try
			{
				Console.WriteLine("Reading: " + mapLog);
				mapContents = File.ReadAllText(mapLog);
				// An empty log is treated like a read failure and gives exit code 1.
				if (mapContents.Length == 0)
				{
					throw new Exception("File is empty!");
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error reading log file: " + ex.Message);
				return 1;
			}


			// Download data file?
			if (!File.Exists(errorDataPath)
				| (DateTime.Compare(File.GetCreationTime(errorDataPath).AddDays(7), DateTime.Now) < 0)) // File more than one week old?
			{
				// The non-short-circuit operators always try the download first. The run fails
				// only if the download fails and no data file exists, so an old data file is still
				// used when the refresh fails.
				if (!downloadErrorList() & !File.Exists(errorDataPath))
				{
					return 1;
				}
			}

			// Read errorData.txt to memory
			errorCount = 0;
			notesCount = 0;
			warningCount = 0;
			HTML = "";
			errors = "";
			j = 1;
			errorList = new Dictionary<string, string>();
			try
			{
				errorDataFile = File.ReadAllLines(errorDataPath);
				Console.WriteLine("Reading {0} errors from errorData.txt", errorDataFile[0]);
				// Any error in this block, such as a bad count, a bad regex or a short file, goes
				// to the catch that deletes the data file.
				if (!int.TryParse(errorDataFile[0], out maxErrors))
				{
					throw new Exception();
				}

				// Rebuild map log as an HTML file
				do
				{
					// Search in document
					rx = new Regex(errorDataFile[j].Substring(2), RegexOptions.Multiline | RegexOptions.IgnoreCase);
					// Counts include every match, duplicates too, while the report keeps one entry
					// for each distinct matched text.
					matches = rx.Matches(mapContents);

					// Add to errors
					if (matches.Count > 0)
					{
						// '0' and '1' count as notes, '2' as warnings, and '3' or any other
						// character as errors.
						switch (errorDataFile[j][0])
						{
							case '0':
								notesCount += matches.Count;
								break;
							case '1':
								// Notice
								notesCount += matches.Count;
								break;
							case '2':
								// Warning
								warningCount += matches.Count;
								break;
							case '3':
								// Compile error!
								errorCount += matches.Count;
								break;
							default:
								// Generic error
								errorCount += matches.Count;
								break;
						}

						// add to HTML, if not duplicate
						foreach (Match m in matches)
						{
							if ((m.Success) & !errorList.ContainsKey(m.Value))
							{
								// The first pattern that matches a given text supplies its
								// description, and later patterns that match the same text are
								// ignored.
								errorDesc = errorDataFile[j + 1];
								// Each [sub:N] marker in the description is replaced with regex
								// group N, so [sub:1] gets the first captured group.
								for (int l = 1; l <= m.Groups.Count; l++)
									errorDesc = errorDesc.Replace("[sub:" + Conversions.ToString(l) + "]", m.Groups[l].Value);
								errorList.Add(m.Value, "<a class=\"error_href\" href=\"#\" onclick=\"return toggleError(this)\">" + m.Value + "</a>" + errorDesc);
							}
						}

					}

					// Move to next expression
					j += 2;
				} while (j < maxErrors * 2);

				// Flush list of errors
				do
				{
					// j now points past the pattern pairs. For example, a count of 3 processes j =
					// 1, 3, 5 and stops at 7, and every line from there to the end is copied
					// unchanged into __errors__.
					errors += errorDataFile[j] + "\r\n";
					j += 1;
				} while (j < errorDataFile.Length);


				// Parse contents
				foreach (KeyValuePair<string, string> err in errorList)
					mapContents = mapContents.Replace(err.Key, err.Value);

				// Read HTML template
				Assembly currAssembly = Assembly.GetExecutingAssembly();
				// The template is an embedded resource named after the assembly with ".output.htm"
				// appended.
				srAss = new StreamReader(currAssembly.GetManifestResourceStream(currAssembly.GetName().Name + ".output.htm"));
				HTML = srAss.ReadToEnd();
				srAss.Close();

				// Check for spaces in mapname
				string miniName = Path.GetFileNameWithoutExtension(mapLog);
				if (miniName.Contains(" "))
				{
					//add error to top of file
					mapContents = @"<div class=""error_box"" style=""display:block""><h4>Error: Mapname containing spaces</h4><p>Your mapname ( __file__.vmf ) contains spaces, which are not allowed in map's names, and may cause weird errors</p></div>" + mapContents;
					// The added box contains __file__, which is filled in later because
					// __contents__ is replaced before __file__.
					errorCount += 1;
				}

				// Add linebreaks and errors
				mapContents = mapContents.Replace("\n", "<br />");
				HTML = HTML.Replace("__contents__", mapContents);
				HTML = HTML.Replace("__e__", Conversions.ToString(errorCount));
				HTML = HTML.Replace("__w__", Conversions.ToString(warningCount));
				HTML = HTML.Replace("__n__", Conversions.ToString(notesCount));
				HTML = HTML.Replace("__version__", My.MyProject.Application.Info.Version.ToString());
				HTML = HTML.Replace("__file__", miniName);
				HTML = HTML.Replace("__date__", DateTime.Now.ToString("f"));
				HTML = HTML.Replace("__errors__", errors);

			}
			catch (Exception)
			{
				// The data file is deleted so that the next run downloads a new copy.
				File.Delete(errorDataPath);
				Console.WriteLine("Error while parsing errorData.txt, file possibly corrupt; deleted");
				Console.WriteLine("Please try again");
				return 1;
			}


			// Write log file
			Console.WriteLine("Found: {0} errors, {1} warnings, {2} notices", errorCount, warningCount, notesCount);
			try
			{
				mapLog = Path.ChangeExtension(mapLog, "htm");
				Console.WriteLine("Writing: {0}", mapLog);
				// Any old report is removed first, so when there is nothing to report no stale
				// report remains.
				if (File.Exists(mapLog)) File.Delete(mapLog);

				if ((errorCount > 0) | (warningCount > 0) | (notesCount > 0))
				{
					File.WriteAllText(mapLog, HTML);

					// warnings? Pend or launch as well
					if ((errorCount > 0) | (warningCount > 0))
					{
						System.Diagnostics.Process.Start(mapLog);
						// Without a launch command, errors or warnings give exit code 1 after the
						// report is opened.
						if (par.Length < 3)
							return 1;

						Console.WriteLine("Waiting for ok...");
						// Answering No throws, which the catch turns into exit code 1.
						if (Interaction.MsgBox(@"There were errors or warnings in the logfile. Do you want to continue launching the game?", MsgBoxStyle.YesNo, "errorChecker") == MsgBoxResult.No)
							throw new Exception("Mod launch aborted");
					}
					else if (notesCount > 0)
					{
						System.Diagnostics.Process.Start(mapLog);
					}
				}

				// A launch command of exactly 3 characters passes the check above but is never
				// started here.
				if (par.Length > 3)
					Interaction.Shell(par, AppWinStyle.NormalFocus, false, -1);

				// Launch game
				return 0;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
			return 1;

		}

		/// <summary>
		/// Prints command line usage to console
		/// </summary>
		public static void usage()
		{
			Console.WriteLine("=========================================================");
			Console.WriteLine("                 Usage of errorChecker");
			Console.WriteLine("=========================================================");
			Console.WriteLine(@"errorChecker.exe C:\steam\steamapps\srcsd\maps\mymap.log");
			Console.WriteLine("or, if the path contains a space:");
			Console.WriteLine("errorChecker.exe \"C:" + @"\steam\steamapps\srcsd\all my maps\mymap.log" + "\"");
			Console.WriteLine("to launch a game, depending on whether or not errors are found, use -launch, and put all parameters after that:");
			Console.WriteLine("errorChecker.exe " + @"D:\mylog.log -launch ""C:\program files\steam\hl2.exe"" -parameter1 ""D:\other parameter\map.bsp""");
			Console.WriteLine("Again, add quotes around the parameters if they contain a space");

		}

		/// <summary>
		/// Connects to the website downloading the latest errorData file.
		/// </summary>
		/// <returns>True if successfully downloaded errorData file, false otherwise</returns>
		public static bool downloadErrorList()
		{
			long len;
			string startupPath;
			List<byte> errorDataContents;
			HttpWebResponse resp;

			startupPath = Application.StartupPath;
			Console.WriteLine("Downloading error data...");
			try
			{
				HttpWebRequest req = (HttpWebRequest)WebRequest.Create("https://www.mapping-community.example/includes/errorpage/errorChecker.txt");
				resp = (HttpWebResponse)req.GetResponse();
			}
			catch (Exception)
			{
				Console.WriteLine("An error occurred while downloading file. Possible causes:" + "\r\n" + "1) File doesn't exist" + "\r\n" + "2) Remote server error");
				return false;
			}
			// ContentLength may be -1 when the server sends no length, and it is used only for the
			// progress text.
			len = resp.ContentLength;
			FileStream fs = null;
			errorDataContents = new List<byte>();

			try
			{
				Console.Write("Downloading: 0 bytes of " + Conversions.ToString(len));
				int read;
				do
				{
					byte[] buf = new byte[1024];
					read = resp.GetResponseStream().Read(buf, 0, buf.Length);
					// Column 13 is just past "Downloading: ", so each update overwrites the
					// previous count. The count shown is taken before the current chunk is added.
					Console.CursorLeft = 13;
					Console.Write(Conversions.ToString(errorDataContents.Count) + " bytes of " + Conversions.ToString(len));
					for (int k = 0; k < read; k++)
						errorDataContents.Add(buf[k]);
				} while (read != 0);

				Console.WriteLine("Removing old data file...");
				// The old file is deleted before writing because OpenWrite does not truncate an
				// existing file, and longer old content would otherwise remain at the end.
				if (File.Exists(startupPath + "\\errorData.txt"))
				{
					File.Delete(startupPath + "\\errorData.txt");
				}
				Console.WriteLine("Writing to " + startupPath + "\\errorData.txt");
				fs = File.OpenWrite(startupPath + "\\errorData.txt");
				fs.Write(errorDataContents.ToArray(), 0, errorDataContents.Count);
				fs.Close();
			}
			catch (Exception)
			{
				// Any failure while reading the stream or writing the file falls back to a single
				// WebClient download to the same path.
				Console.WriteLine("Multi-Block download not supported; trying downloading in one block instead");
				try
				{
					WebClient client = new WebClient();
					client.DownloadFile("https://www.mapping-community.example/includes/errorpage/errorChecker.txt", startupPath + "\\errorData.txt");
				}
				catch (Exception ex)
				{
					Console.WriteLine("\r\nCan't download errordata: \r\n" + ex.Message);
					resp.Close();
					return false;
				}

			}
			Console.WriteLine("\r\nDownload finished");
			resp.Close();
			return true;
		}
	}
}
