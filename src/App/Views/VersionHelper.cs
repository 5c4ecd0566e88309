/*
 * Static helpers for a WPF tool that rewrites version-specific references inside project,
 * configuration and resource files, plus product-key entry, registry, dialog and file utilities.
 * File rewriting shares one static encoding: DetectEncoding (called by GetTargetKind) sets
 * CurrentEncoding, and OpenAndReadFile and WriteFileText then decode and encode with it, so
 * detection must run on a file before that file is read or written. For a given input line,
 * AddPatchForTarget or AddFallbackPatchForTarget builds a dictionary keyed by target name, holding
 * search and replacement lines, which PatchFileContents then applies to a file. The static
 * constructor fills a version map used for previous and next version lookups. The key text
 * handlers reformat user input in place and report whether it matches a platform pattern.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace App.Views
{
	public static class VersionHelper
	{
		/// <summary>
		/// Result of the product-key checks; None means no pattern matched or the length or dash
		/// check failed.
		/// </summary>
		public enum PlatformType
		{
			None,
			WinForms,
			WPF
		}

		/// <summary>
		/// File category chosen by GetTargetKind from the file extension alone; None covers any
		/// unrecognised extension.
		/// </summary>
		internal enum TargetKind
		{
			None,
			CSharpProject,
			VisualBasicProject,
			Configuration,
			License,
			Resource
		}

		/// <summary>
		/// Fallback encoding used when a file has no byte-order mark that the reader recognises.
		/// </summary>
		internal readonly static Encoding DefaultEncoding = Encoding.GetEncoding("windows-1252");

		/// <summary>
		/// Shared mutable state: overwritten by every DetectEncoding call and read by every later
		/// OpenAndReadFile and WriteFileText call, whichever file they touch.
		/// </summary>
		internal static Encoding CurrentEncoding = DefaultEncoding;

		/// <summary>
		/// Maps a version to the version before it; the empty-to-empty entry lets an empty string
		/// look up to itself.
		/// </summary>
		private static readonly Dictionary<string, string> VersionMap = new Dictionary<string, string> { { string.Empty, string.Empty } };

		/// <summary>
		/// Expected length of a standard product key, used for truncation, regrouping and
		/// validation.
		/// </summary>
		private static int KeyLength = 26;

		/// <summary>
		/// Base names tried by the patch builders for each line; each successful match is stored
		/// under this exact name.
		/// </summary>
		internal readonly static string[] TargetFileNames = new string[] { "DllPath", "DirectoryName", "XMLFile", "CorDLL", "DefaultPropertyDir", "Directoryup", "dir2", "VGPlotPath", "UnitConversionDataPath", "DefaultPropertyFile" };

		private static RegistryKey RegistryRoot = Registry.CurrentUser;

		/// <summary>
		/// Value names read and written in this order; WriteRegistryValues pairs values[i] with the
		/// i-th name.
		/// </summary>
		private static List<string> RegistryValueNames = new List<string>
		{
			"DisplayName",
			"DisplayVersion",
			"Path"
		};

		/// <summary>
		/// Parameterless delegate type needed to pass an empty callback to Dispatcher.Invoke.
		/// </summary>
		private delegate void IdleCallback();

		/// <summary>
		/// Fills VersionMap: keys 2 to 9 and key 10 map to the previous number with a resolved
		/// suffix, 11 and 12 map to 10 and 11, then the loop jumps so that key 2020 maps to a
		/// resolved string, and 2021 to 2499 map to the number one lower (for example "2021" to
		/// "2020"). Keys 13 to 2019 are never added.
		/// </summary>
		static VersionHelper()
		{
			for (int version = 2; version < 2500; version++)
			{
				if (version < 10)
				{
					VersionMap.Add(version + StringResolver.GetString(-646515669), (version - 1) + StringResolver.GetString(-646515669));
				}
				else if (version == 10)
				{
					VersionMap.Add(version.ToString(), (version - 1) + StringResolver.GetString(-646515669));
				}
				else if (version > 10 && version < 13)
				{
					VersionMap.Add(version.ToString(), (version - 1).ToString());
				}
				else if (version == 13)
				{
					// Assigning the loop variable skips the loop straight to 2020; the next
					// iteration continues at 2021.
					version = 2020;
					VersionMap.Add(version.ToString(), StringResolver.GetString(-646514736));
				}
				else
				{
					VersionMap.Add(version.ToString(), (version - 1).ToString());
				}
			}
		}

		/// <summary>
		/// Detection of an encoding from its byte-order mark happens only when the reader first
		/// reads, so Peek forces that read before CurrentEncoding is sampled; without a recognised
		/// mark the result stays DefaultEncoding.
		/// </summary>
		internal static void DetectEncoding(string path)
		{
			using (StreamReader reader = new StreamReader(path, DefaultEncoding, true))
			{
				reader.Peek();
				CurrentEncoding = reader.CurrentEncoding;
			}
		}

		/// <summary>
		/// Classifies by case-insensitive extension comparison against resolved strings; two
		/// different extensions both map to Configuration.
		/// </summary>
		internal static TargetKind GetTargetKind(string path)
		{
			string extension = Path.GetExtension(path);
			TargetKind kind = TargetKind.None;
			// Runs before the extension checks, so CurrentEncoding is updated for this file
			// whichever kind is returned.
			DetectEncoding(path);
			if (extension == null)
			{
				return kind;
			}
			if (extension.Equals(StringResolver.GetString(-646514727), StringComparison.InvariantCultureIgnoreCase))
			{
				kind = TargetKind.CSharpProject;
			}
			else if (extension.Equals(StringResolver.GetString(-646514737), StringComparison.InvariantCultureIgnoreCase))
			{
				kind = TargetKind.VisualBasicProject;
			}
			else if (extension.Equals(StringResolver.GetString(-646514699), StringComparison.InvariantCultureIgnoreCase) || extension.Equals(StringResolver.GetString(-646514713), StringComparison.InvariantCultureIgnoreCase))
			{
				kind = TargetKind.Configuration;
			}
			else if (extension.Equals(StringResolver.GetString(-646514711), StringComparison.InvariantCultureIgnoreCase))
			{
				kind = TargetKind.License;
			}
			else if (extension.Equals(StringResolver.GetString(-646514788), StringComparison.InvariantCultureIgnoreCase))
			{
				kind = TargetKind.Resource;
			}
			return kind;
		}

		/// <summary>
		/// The dictionary indexer throws KeyNotFoundException for a version that is not a key, for
		/// example "15".
		/// </summary>
		internal static string GetPreviousVersion(string version)
		{
			return VersionMap[version];
		}

		/// <summary>
		/// Reverse lookup by value; for example "11" returns "12". If no entry has that value, the
		/// default pair is returned and the result is null.
		/// </summary>
		internal static string GetNextVersion(string version)
		{
			return VersionMap.FirstOrDefault((KeyValuePair<string, string> pair) => pair.Value == version).Key;
		}

		/// <summary>
		/// Returns true only for a non-blank path to an existing directory; when it is false and
		/// showMessage is set, an OK-only dialog is awaited before returning.
		/// </summary>
		internal async static Task<bool> ConfirmMissingDirectoryAsync(string path, bool showMessage)
		{
			bool exists = false;
			if (!string.IsNullOrWhiteSpace(path) && Directory.Exists(path))
			{
				exists = true;
			}
			if (!exists && showMessage)
			{
				await ShowMessageAsync(StringResolver.GetString(-646515231), StringResolver.GetString(-646524560), MessageDialogStyle.Affirmative, null, MessageDialogResult.Affirmative);
			}
			return exists;
		}

		/// <summary>
		/// Enumerates every file under the directory and its subdirectories, then keeps those whose
		/// name ends with any pattern, ignoring case; an empty pattern list yields an empty result.
		/// </summary>
		internal static List<string> FindFilesRecursive(string directory, List<string> patterns)
		{
			return Directory.EnumerateFiles(directory, StringResolver.GetString(-646514816), SearchOption.AllDirectories)
				.Where((string file) => patterns.Any((string pattern) => file.EndsWith(pattern, StringComparison.InvariantCultureIgnoreCase)))
				.ToList();
		}

		/// <summary>
		/// Runs one recursive search per directory and pattern pair, so a file matched by two
		/// patterns, or found under two listed directories, appears more than once.
		/// </summary>
		internal static List<string> FindFilesByPatterns(List<string> directories, List<string> patterns)
		{
			List<string> result = new List<string>();
			foreach (string directory in directories)
			{
				foreach (string pattern in patterns)
				{
					string searchPattern = pattern;
					// A pattern without the resolved marker is wrapped by a resolved format string
					// before it is used as the search pattern.
					if (!pattern.Contains(StringResolver.GetString(-646514762)))
					{
						searchPattern = string.Format(StringResolver.GetString(-646514753), pattern);
					}
					string[] files = Directory.GetFiles(directory, searchPattern, SearchOption.AllDirectories);
					result.AddRange(files);
				}
			}
			return result;
		}

		/// <summary>
		/// Skips null entries and sets each project's target framework from the view model's
		/// current DLL path before collecting that project's matching files; a project listed twice
		/// makes Add throw.
		/// </summary>
		internal static Dictionary<ProjectInfo, List<string>> MapProjectsToFiles(ProjectViewModel viewModel, List<string> patterns)
		{
			Dictionary<ProjectInfo, List<string>> result = new Dictionary<ProjectInfo, List<string>>();
			foreach (ProjectInfo project in viewModel.Projects.Where((ProjectInfo item) => item != null))
			{
				project.SetTargetFramework(viewModel.DllsPathCurrentVersion);
				result.Add(project, FindFilesRecursive(project.GetDirectory(), patterns));
			}
			return result;
		}

		/// <summary>
		/// Returns the stream still open for reading and writing, positioned at the end, so the
		/// caller owns it and must dispose it; WriteFileText expects this same stream.
		/// </summary>
		internal static FileStream OpenAndReadFile(string path, out string text)
		{
			FileStream stream = File.Open(path, FileMode.Open, FileAccess.ReadWrite);
			int remaining = (int)stream.Length;
			byte[] buffer = new byte[remaining];
			int offset = 0;
			// Read can return fewer bytes than requested, so the loop keeps reading until the
			// whole length is filled or the stream reports end of data.
			while (remaining > 0)
			{
				int read = stream.Read(buffer, offset, remaining);
				if (read == 0)
				{
					break;
				}
				offset += read;
				remaining -= read;
			}
			text = CurrentEncoding.GetString(buffer);
			return stream;
		}

		/// <summary>
		/// With ensurePreamble false the text is always written. With it true, the file is written
		/// only when the encoding has a preamble that the encoded bytes do not already start with,
		/// and the preamble is then prepended; otherwise the file is left untouched.
		/// </summary>
		internal static void WriteFileText(string text, FileStream stream, bool ensurePreamble)
		{
			byte[] bytes = CurrentEncoding.GetBytes(text);
			bool write = true;
			if (ensurePreamble)
			{
				write = false;
				byte[] preamble = CurrentEncoding.GetPreamble();
				if (preamble.Length > 0)
				{
					byte[] head = bytes.Take(preamble.Length).ToArray();
					if (!StructuralComparisons.StructuralEqualityComparer.Equals(head, preamble))
					{
						bytes = preamble.Concat(bytes).ToArray();
						write = true;
					}
				}
			}
			if (write)
			{
				// Rewinds and resets the length before writing, so shorter new content leaves no
				// trailing bytes from the old content.
				stream.Seek(0L, SeekOrigin.Begin);
				stream.SetLength(bytes.Length);
				stream.Write(bytes, 0, bytes.Length);
			}
		}

		/// <summary>
		/// Opens and decodes the file with CurrentEncoding and writes it back only if a byte-order
		/// mark has to be added; any failure is rethrown as a new Exception whose message is
		/// formatted with the path and the original message.
		/// </summary>
		internal static void RewriteFileEncoding(string path)
		{
			try
			{
				string text;
				using (FileStream stream = OpenAndReadFile(path, out text))
				{
					WriteFileText(text, stream, true);
				}
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format(StringResolver.GetString(-646514781), path, ex.Message));
			}
		}

		/// <summary>
		/// A writable request creates or opens the resolved subkey. A read-only request opens the
		/// resolved subkey, then tries a second resolved name if the first is absent, and returns
		/// null if neither exists. Exceptions show a message box and return null.
		/// </summary>
		internal static RegistryKey OpenOrCreateSubKey(RegistryKey root, bool writable)
		{
			try
			{
				RegistryKey key;
				if (writable)
				{
					key = root.CreateSubKey(StringResolver.GetString(-646514822));
				}
				else
				{
					key = root.OpenSubKey(StringResolver.GetString(-646514822));
					if (key == null)
					{
						key = root.OpenSubKey(StringResolver.GetString(-646514917));
					}
				}
				return key;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
				return null;
			}
		}

		internal static string ReadRegistryValue(string name, string version)
		{
			using (RegistryKey key = OpenOrCreateSubKey(Registry.LocalMachine, false))
			{
				try
				{
					if (Convert.ToDouble(version) < 8d)
					{
						return (string)key.GetValue(name);
					}
					return (string)key.GetValue(name + StringResolver.GetString(-646513721) + version);
				}
				catch (Exception)
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Returns the registry path with a resolved suffix appended, or an empty string when the
		/// value is missing.
		/// </summary>
		internal static string GetInstallDirectory(string version)
		{
			string result = string.Empty;
			string directory = ReadRegistryValue(StringResolver.GetString(-646521808), version);
			if (directory != null)
			{
				new DirectoryInfo(directory);
				directory += StringResolver.GetString(-646521811);
				result = directory;
			}
			return result;
		}

		/// <summary>
		/// Each entry in patches holds a search line and a replacement line, keyed by target name.
		/// When the search text appears in the file, it is replaced, and any follow-up patch stored
		/// under the same key is applied next. Returns whether any main patch or the
		/// version-specific replacement changed the text.
		/// </summary>
		internal static bool PatchFileContents(string path, double version, Dictionary<string, KeyValuePair<string, string>> followUpPatches, Dictionary<string, KeyValuePair<string, string>> patches)
		{
			bool changed = false;
			try
			{
				string text;
				bool patched = false;
				using (FileStream stream = OpenAndReadFile(path, out text))
				{
					foreach (KeyValuePair<string, KeyValuePair<string, string>> entry in patches)
					{
						KeyValuePair<string, string> replacement = entry.Value;
						if (text.IndexOf(replacement.Key, StringComparison.InvariantCultureIgnoreCase) >= 0)
						{
							patched = true;
							text = text.Replace(replacement.Key, replacement.Value);
							changed = true;
							if (followUpPatches.ContainsKey(entry.Key))
							{
								replacement = followUpPatches[entry.Key];
								if (text.IndexOf(replacement.Key, StringComparison.InvariantCultureIgnoreCase) >= 0)
								{
									text = text.Replace(replacement.Key, replacement.Value);
								}
							}
						}
					}
					// The version-specific replacement runs only after at least one main patch
					// succeeded, and only for versions above 8.
					if (patched && version > 8d && text.IndexOf(StringResolver.GetString(-646514900), StringComparison.InvariantCultureIgnoreCase) > 0)
					{
						text = text.Replace(StringResolver.GetString(-646514900), StringResolver.GetString(-646514997));
						changed = true;
					}
					// With ensurePreamble false, the file is written back whether or not anything
					// changed.
					WriteFileText(text, stream, false);
				}
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format(StringResolver.GetString(-646515050), path, ex.Message));
			}
			return changed;
		}

		/// <summary>
		/// Tries every known target name against the same line; each match adds one entry keyed by
		/// its name.
		/// </summary>
		internal static void AddPatchesForAllTargets(ProjectInfo project, Dictionary<string, KeyValuePair<string, string>> patches, string line)
		{
			foreach (string target in TargetFileNames)
			{
				AddPatchForTarget(project, patches, line, target);
			}
		}

		/// <summary>
		/// Builds a replacement for a line that references target: a version-tagged file name
		/// placed under the project's target framework directory, with the original leading spaces.
		/// version comes from the project's version and targetVersion from its build output.
		/// Nothing is added unless the line contains the formatted search text.
		/// </summary>
		internal static void AddPatchForTarget(ProjectInfo project, Dictionary<string, KeyValuePair<string, string>> patches, string line, string target)
		{
			if (patches == null)
			{
				patches = new Dictionary<string, KeyValuePair<string, string>>();
			}
			string originalTarget = target;
			int version = ProjectInfo.ParseNumber(project.Version);
			int targetVersion = ProjectInfo.ParseNumber(project.GetBuildOutput());
			// For versions above 8, the target name gets a resolved separator and the version
			// number inserted before a resolved marker.
			if (version > 8)
			{
				string suffix = StringResolver.GetString(-646515037) + version + StringResolver.GetString(-646515032);
				target = target.Replace(StringResolver.GetString(-646515032), suffix);
			}
			string search = string.Format(StringResolver.GetString(-646515105), target);
			if (line.Contains(search))
			{
				string directory = project.GetTargetFramework();
				if (string.IsNullOrEmpty(directory))
				{
					// A matched line cannot be rewritten without a target framework directory, so
					// an exception is thrown, formatted with the build output.
					throw new Exception(string.Format(StringResolver.GetString(-646515128), project.GetBuildOutput()));
				}
				string newTarget = target;
				// For target version 9 the inserted tag is the first character of the build
				// output; above 9, the source version tag is swapped for the target version tag,
				// and version 11 is passed through an extra rewrite.
				if (targetVersion == 9)
				{
					string suffix = StringResolver.GetString(-646515037) + project.GetBuildOutput().Substring(0, 1) + StringResolver.GetString(-646515032);
					newTarget = target.Replace(StringResolver.GetString(-646515032), suffix);
				}
				else if (targetVersion > 9)
				{
					string oldSuffix = StringResolver.GetString(-646515037) + version + StringResolver.GetString(-646515032);
					string newSuffix = StringResolver.GetString(-646515037) + targetVersion + StringResolver.GetString(-646515032);
					newTarget = target.Replace(oldSuffix, newSuffix);
					if (targetVersion == 11)
					{
						newTarget = ProjectManagerPanel.RewriteLowercaseMatch(newTarget, newSuffix);
					}
				}
				// Names containing either of two resolved strings are placed in a subdirectory of
				// the same name under the framework directory.
				if (newTarget.Contains(StringResolver.GetString(-646516257)))
				{
					directory = Path.Combine(directory, StringResolver.GetString(-646516257));
				}
				else if (newTarget.Contains(StringResolver.GetString(-646516283)))
				{
					directory = Path.Combine(directory, StringResolver.GetString(-646516283));
				}
				string newPath = Path.Combine(directory, newTarget);
				string indent = GetIndent(line);
				string replacement = string.Format(StringResolver.GetString(-646516277), indent, newPath);
				// Add throws if this dictionary already holds an entry for the same target name.
				patches.Add(originalTarget, new KeyValuePair<string, string>(line, replacement));
			}
		}

		/// <summary>
		/// Fallback counterpart of AddPatchesForAllTargets, trying every target name against the
		/// line.
		/// </summary>
		internal static void AddFallbackPatchesForAllTargets(ProjectInfo project, Dictionary<string, KeyValuePair<string, string>> patches, string line)
		{
			foreach (string target in TargetFileNames)
			{
				AddFallbackPatchForTarget(project, patches, line, target);
			}
		}

		/// <summary>
		/// Variant that matches a shorter form of the target name and edits the line in place
		/// instead of rebuilding it from the framework directory.
		/// </summary>
		internal static void AddFallbackPatchForTarget(ProjectInfo project, Dictionary<string, KeyValuePair<string, string>> patches, string line, string target)
		{
			if (patches == null)
			{
				patches = new Dictionary<string, KeyValuePair<string, string>>();
			}
			string originalTarget = target;
			int version = ProjectInfo.ParseNumber(project.Version);
			int targetVersion = ProjectInfo.ParseNumber(project.GetBuildOutput());
			if (version > 8)
			{
				string suffix = StringResolver.GetString(-646515037) + version + StringResolver.GetString(-646515032);
				target = target.Replace(StringResolver.GetString(-646515032), suffix);
				// Only for version 10, when a resolved substring is present, another resolved
				// substring is removed from the tagged name.
				if (version == 10 && target.Contains(StringResolver.GetString(-646516247)))
				{
					target = target.Replace(StringResolver.GetString(-646523954), string.Empty);
				}
			}
			// Drops the last four characters of the target name before building the search text.
			target = target.Substring(0, target.Length - 4);
			string search = string.Format(StringResolver.GetString(-646516321), target);
			if (line.Contains(search))
			{
				string replacement = line;
				// When the line has commas, everything from the first comma on is replaced by a
				// resolved ending.
				string[] parts = replacement.Split(new char[] { ',' });
				if (parts.Length > 1)
				{
					replacement = parts[0] + StringResolver.GetString(-646514467);
				}
				string newTarget = target;
				// Version 9 appends the separator and 9 to the name; above 9 the tag for the
				// source version is swapped for the target version, with the extra rewrite for 11.
				if (targetVersion == 9)
				{
					newTarget = target + StringResolver.GetString(-646515037) + targetVersion;
				}
				else if (targetVersion > 9)
				{
					string oldSuffix = StringResolver.GetString(-646515037) + version;
					string newSuffix = StringResolver.GetString(-646515037) + targetVersion;
					newTarget = target.Replace(oldSuffix, newSuffix);
					if (targetVersion == 11)
					{
						newTarget = ProjectManagerPanel.RewriteLowercaseMatch(newTarget, newSuffix);
					}
				}
				replacement = replacement.Replace(target, newTarget);
				patches.Add(originalTarget, new KeyValuePair<string, string>(line, replacement));
			}
		}

		/// <summary>
		/// Counts leading space characters only, so a line indented with tabs yields an empty
		/// indent.
		/// </summary>
		internal static string GetIndent(string line)
		{
			int count = line.TakeWhile((char c) => c == ' ').Count();
			return new string(' ', count);
		}

		internal static bool IsInDesignMode(DependencyObject element)
		{
			return DesignerProperties.GetIsInDesignMode(element);
		}

		/// <summary>
		/// Looks at the parent of the application base folder; for a base of C:\a\b\ the trailing
		/// separator is stripped, the parent is C:\a and its name is "a". The name is kept only if
		/// it starts with a resolved prefix, ignoring case. All three outputs are always assigned,
		/// and error holds either the exception message or a resolved message when the name was
		/// rejected.
		/// </summary>
		internal static void GetParentFolderInfo(out string folderName, out DirectoryInfo parent, out string error)
		{
			string baseDirectory = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
			folderName = string.Empty;
			error = string.Empty;
			parent = null;
			try
			{
				parent = Directory.GetParent(baseDirectory);
				folderName = parent.Name;
				if (!folderName.StartsWith(StringResolver.GetString(-646516303), StringComparison.InvariantCultureIgnoreCase))
				{
					folderName = string.Empty;
				}
			}
			catch (Exception ex)
			{
				parent = null;
				folderName = string.Empty;
				error = ex.Message;
			}
			if (string.IsNullOrEmpty(error) && string.IsNullOrEmpty(folderName))
			{
				error = StringResolver.GetString(-646516317);
			}
		}

		/// <summary>
		/// Shows the error in a dialog if there is one, but returns the folder name and parent
		/// either way, which are empty or null on failure.
		/// </summary>
		internal async static Task<Tuple<string, DirectoryInfo>> GetParentFolderInfoAsync(DependencyObject owner)
		{
			GetParentFolderInfo(out var folderName, out var parent, out var error);
			if (!string.IsNullOrEmpty(error))
			{
				await ShowMessageAsync(error, StringResolver.GetString(-646524560), MessageDialogStyle.Affirmative, null, MessageDialogResult.Affirmative);
			}
			Tuple<string, DirectoryInfo> result = new Tuple<string, DirectoryInfo>(folderName, parent);
			return result;
		}

		/// <summary>
		/// Yes, No and Cancel captions and the default focus are supplied only for the two-button
		/// and three-button styles when no settings are given. The dialog is hosted on the
		/// application's main window, which is cast to MetroWindow.
		/// </summary>
		internal async static Task<MessageDialogResult> ShowMessageAsync(string message, string title, MessageDialogStyle style, MetroDialogSettings settings, MessageDialogResult defaultButtonFocus)
		{
			if (settings == null && (style == MessageDialogStyle.AffirmativeAndNegative || style == MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary))
			{
				settings = new MetroDialogSettings
				{
					AffirmativeButtonText = "Yes",
					NegativeButtonText = "No",
					FirstAuxiliaryButtonText = "Cancel",
					DefaultButtonFocus = defaultButtonFocus
				};
			}
			return await DialogManager.ShowMessageAsync(Application.Current.MainWindow as MetroWindow, title, message, style, settings);
		}

		/// <summary>
		/// Reformats a standard key while it is being typed. A dash is appended when the text
		/// reaches 4, 10, 16 or 21 characters (typing "ABCD" gives "ABCD-"), and longer text is cut
		/// to KeyLength. Assigning Text resets the caret, so it is moved back to the end.
		/// </summary>
		internal static bool HandleKeyTextChanged(TextBox textBox, TextChangedEventArgs e)
		{
			string text = textBox.Text;
			if (!string.IsNullOrEmpty(text) && e.Changes.Count((TextChange change) => true) > 0)
			{
				if (text.Length == 4 || text.Length == 10 || text.Length == 16 || text.Length == 21)
				{
					text += "-";
				}
				else if (text.Length > KeyLength)
				{
					text = text.Substring(0, KeyLength);
				}
				// At full length, or at 22 characters without dashes, all dashes are removed and
				// one is inserted after every full group of four, so "ABCDEFGH" becomes
				// "ABCD-EFGH-".
				if (text.Length == KeyLength || (!text.Contains("-") && text.Length == KeyLength - 4))
				{
					text = Regex.Replace(text.Replace("-", string.Empty), "(.{4})", "$1-");
				}
				textBox.Text = text;
				textBox.SelectionStart = textBox.Text.Length;
				textBox.SelectionLength = 0;
			}
			// The return value reflects the reformatted text, whether or not it was changed.
			return DetectKeyPlatform(text) != PlatformType.None;
		}

		/// <summary>
		/// Compares only the first character of value, upper-cased, with a case-sensitive
		/// StartsWith; either argument empty returns false.
		/// </summary>
		internal static bool StartsWithInitial(string text, string value)
		{
			if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(text))
			{
				return text.StartsWith(value.Substring(0, 1).ToUpper());
			}
			return false;
		}

		/// <summary>
		/// Same flow as HandleKeyTextChanged for 29-character keys: dashes are added at 6, 11, 17
		/// and 23 characters, and regrouping uses groups of six at length 29 or at 25 without
		/// dashes.
		/// </summary>
		internal static bool HandleLongKeyTextChanged(TextBox textBox, TextChangedEventArgs e)
		{
			string text = textBox.Text;
			if (!string.IsNullOrEmpty(text) && e.Changes.Count((TextChange change) => true) > 0)
			{
				if (text.Length == 6 || text.Length == 11 || text.Length == 17 || text.Length == 23)
				{
					text += "-";
				}
				else if (text.Length > 29)
				{
					text = text.Substring(0, 29);
				}
				if (text.Length == 29 || (text.Length == 25 && !text.Contains("-")))
				{
					text = Regex.Replace(text.Replace("-", string.Empty), "(.{6})", "$1-");
				}
				textBox.Text = text;
				textBox.SelectionStart = textBox.Text.Length;
				textBox.SelectionLength = 0;
			}
			return DetectLongKeyPlatform(text) != PlatformType.None;
		}

		/// <summary>
		/// Same flow for 25-character keys: dashes are added at 3, 9, 15 and 20 characters, and
		/// regrouping uses groups of five at length 25 or at 21 without dashes.
		/// </summary>
		internal static bool HandleShortKeyTextChanged(TextBox textBox, TextChangedEventArgs e)
		{
			string text = textBox.Text;
			int shortKeyLength = 25;
			if (!string.IsNullOrEmpty(text) && e.Changes.Count((TextChange change) => true) > 0)
			{
				if (text.Length == 3 || text.Length == 9 || text.Length == 15 || text.Length == 20)
				{
					text += "-";
				}
				else if (text.Length > shortKeyLength)
				{
					text = text.Substring(0, shortKeyLength);
				}
				if (text.Length == shortKeyLength || (!text.Contains("-") && text.Length == shortKeyLength - 4))
				{
					text = Regex.Replace(text.Replace("-", string.Empty), "(.{5})", "$1-");
				}
				textBox.Text = text;
				textBox.SelectionStart = textBox.Text.Length;
				textBox.SelectionLength = 0;
			}
			return DetectShortKeyPlatform(text) != PlatformType.None;
		}

		internal static string GetShortVersion()
		{
			// Takes the two characters at positions 2 and 3 of the plugin folder name; a name
			// shorter than four characters throws.
			return PluginHost.PluginFolderName.Substring(2, 2);
		}

		internal static string EscapePath(string text)
		{
			return Uri.EscapeDataString(text);
		}

		/// <summary>
		/// Requires exactly KeyLength characters before pattern matching.
		/// </summary>
		internal static bool IsValidProductKey(string key)
		{
			if (key.Length == KeyLength)
			{
				return DetectKeyPlatform(key) != PlatformType.None;
			}
			return false;
		}

		/// <summary>
		/// Any platform other than WPF, including None, uses the other resolved prefix.
		/// </summary>
		public static string FormatPlatformPath(PlatformType platform, string version)
		{
			if (platform == PlatformType.WPF)
			{
				return StringResolver.GetString(-646516487) + version + StringResolver.GetString(-646515032);
			}
			return StringResolver.GetString(-646516603) + version + StringResolver.GetString(-646515032);
		}

		/// <summary>
		/// Rejects input by length and the presence of a dash first; the WinForms pattern is tried
		/// before the WPF one, so a key matching both counts as WinForms.
		/// </summary>
		internal static PlatformType DetectKeyPlatform(string key)
		{
			if (key.Length != KeyLength || !key.Contains("-"))
			{
				return PlatformType.None;
			}
			Regex winFormsPattern = new Regex("^[(12\\-)]{4}-[(23\\-)]{4}-[(012\\-)]{4}-[(012\\-)]{4}-[(34\\-)]{4}-[(23\\-)]{6}([(34\\-)]{4})?$");
			if (winFormsPattern.IsMatch(key))
			{
				return PlatformType.WinForms;
			}
			Regex wpfPattern = new Regex("^[(01\\-)]{4}-[(34\\-)]{4}-[(01\\-)]{4}-[(34\\-)]{4}-[(01\\-)]{4}-[(12\\-)]{6}([(34\\-)]{4})?$");
			if (wpfPattern.IsMatch(key))
			{
				return PlatformType.WPF;
			}
			return PlatformType.None;
		}

		/// <summary>
		/// Short-key check with the same order: length 25 and a dash, then WinForms, then WPF.
		/// </summary>
		internal static PlatformType DetectShortKeyPlatform(string key)
		{
			if (key.Length != 25 || !key.Contains("-"))
			{
				return PlatformType.None;
			}
			Regex winFormsPattern = new Regex("^[(1\\-)]{1}[(2\\-)]{5}-[(2\\-)]{5}-[(01\\-)]{3}[(2\\-)]{2}-[(01\\-)]{3}[(2\\-)]{2}-[(1\\-)]{1}[(23\\-)]{7}([(4\\-)]{6})?$");
			if (winFormsPattern.IsMatch(key))
			{
				return PlatformType.WinForms;
			}
			Regex wpfPattern = new Regex("^[(0\\-)]{1}[(34\\-)]{5}-[(34\\-)]{5}-[(01\\-)]{3}[(23\\-)]{2}-[(01\\-)]{3}[(23\\-)]{2}-[(0\\-)]{1}[(12\\-)]{7}([(34\\-)]{6})?$");
			if (wpfPattern.IsMatch(key))
			{
				return PlatformType.WPF;
			}
			return PlatformType.None;
		}

		/// <summary>
		/// Long-key check with the same order: length 29 and a dash, then WinForms, then WPF.
		/// </summary>
		internal static PlatformType DetectLongKeyPlatform(string key)
		{
			if (key.Length != 29 || !key.Contains("-"))
			{
				return PlatformType.None;
			}
			Regex winFormsPattern = new Regex("^[(12\\-)]{6}-[(23\\-)]{5}-[(23\\-)]{5}-[(01\\-)]{3}[(2\\-)]{2}-[(01\\-)]{3}[(2\\-)]{2}-[(1\\-)]{1}[(23\\-)]{7}([(4\\-)]{6})?$");
			if (winFormsPattern.IsMatch(key))
			{
				return PlatformType.WinForms;
			}
			Regex wpfPattern = new Regex("^[(34\\-)]{6}-[(012\\-)]{5}-[(012\\-)]{5}-[(01\\-)]{3}[(23\\-)]{2}-[(01\\-)]{3}[(23\\-)]{2}-[(0\\-)]{1}[(12\\-)]{7}([(4\\-)]{6})?$");
			if (wpfPattern.IsMatch(key))
			{
				return PlatformType.WPF;
			}
			return PlatformType.None;
		}

		/// <summary>
		/// RightToLeft finds matches from the end of the input, and inserting at index 0 restores
		/// their original order, so matches A, B, C with matchCount 2 give B, C; a count of zero or
		/// less gives an empty list.
		/// </summary>
		internal static List<string> ExtractLastMatches(string input, int matchCount)
		{
			List<string> list = new List<string>();
			for (Match match = Regex.Match(input, StringResolver.GetString(-646515791), RegexOptions.Multiline | RegexOptions.RightToLeft); match.Success && list.Count < matchCount; match = match.NextMatch())
			{
				list.Insert(0, match.Value);
			}
			return list;
		}

		/// <summary>
		/// An unknown property makes GetProperty return null, and the resulting exception is caught
		/// and turned into default(T), as is a null value. The cast is outside the try, so a value
		/// of the wrong type throws InvalidCastException.
		/// </summary>
		internal static T GetPropertyValue<T>(object source, string propertyName)
		{
			object value;
			try
			{
				value = source.GetType().GetProperty(propertyName).GetValue(source, null);
			}
			catch
			{
				return default(T);
			}
			if (value == null)
			{
				return default(T);
			}
			return (T)value;
		}

		/// <summary>
		/// True when any claim value of the current Windows identity contains S-1-5-32-544, the
		/// well-known SID of the built-in Administrators group.
		/// </summary>
		internal static bool HasWindowsClaim()
		{
			WindowsIdentity current = WindowsIdentity.GetCurrent();
			if (current != null)
			{
				List<Claim> list = new List<Claim>(new WindowsPrincipal(current).UserClaims);
				if (list.Find((Claim claim) => claim.Value.Contains("S-1-5-32-544")) != null)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Invokes an empty delegate synchronously at ApplicationIdle priority, which blocks until
		/// the dispatcher has processed the pending higher-priority work for the element's thread.
		/// </summary>
		internal static void InvokeWhenIdle(DependencyObject element)
		{
			element.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new IdleCallback(delegate
			{
			}));
		}

		/// <summary>
		/// Rejects empty input and a trailing dot, then accepts whatever the MailAddress
		/// constructor parses; only FormatException is caught.
		/// </summary>
		internal static bool IsValidEmail(string address)
		{
			if (string.IsNullOrEmpty(address) || address.EndsWith(".", StringComparison.InvariantCultureIgnoreCase))
			{
				return false;
			}
			try
			{
				_ = new System.Net.Mail.MailAddress(address);
				return true;
			}
			catch (FormatException)
			{
				return false;
			}
		}

		/// <summary>
		/// Reads the three named values from the subkey under the current user. A missing value
		/// adds a null entry, a missing key gives an empty list, and any exception empties the
		/// list.
		/// </summary>
		internal static List<string> ReadRegistryValues()
		{
			List<string> list = new List<string>();
			try
			{
				using RegistryKey registryKey = OpenOrCreateSubKey(RegistryRoot, writable: false);
				if (registryKey != null)
				{
					foreach (string item in RegistryValueNames)
					{
						list.Add((string)registryKey.GetValue(item));
					}
				}
			}
			catch
			{
				list.Clear();
			}
			return list;
		}

		/// <summary>
		/// values must hold at least as many items as RegistryValueNames, in the same order. A
		/// short list, a null value or a registry error is caught, shown in a message box, and
		/// returns false.
		/// </summary>
		internal static bool WriteRegistryValues(List<string> values)
		{
			try
			{
				using (RegistryKey registryKey = OpenOrCreateSubKey(RegistryRoot, writable: true))
				{
					if (registryKey == null)
					{
						return false;
					}
					for (int i = 0; i < RegistryValueNames.Count; i++)
					{
						registryKey.SetValue(RegistryValueNames[i], values[i]);
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
				return false;
			}
			return true;
		}
	}
}
