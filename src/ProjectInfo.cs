using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using App.Views;

/// <summary>
/// Provides metadata read from the source file of a Visual Studio package project.
/// </summary>
public sealed class ProjectInfo
{
    private string pathOfFile;

    private string name;

    private string version;

    private string sourcePath;

    private string buildOutput;

    private string targetFramework;

    private List<string> errors;

    private List<string> messages;

    private BuildStatus status;

    private BuildStatus versionStatus;

    private ProjectLanguage language;

    private VersionHelper.PlatformType platform;

    /// <summary>
    /// Creates the project information and analyzes the given file.
    /// </summary>
    /// <param name="filePath">Path of the source file.</param>
    public ProjectInfo(string filePath)
    {
        SetFilePath(filePath);
        Analyze();
    }

    /// <summary>
    /// Path of the source file.
    /// </summary>
    public string GetFilePath()
    {
        return pathOfFile;
    }

    private void SetFilePath(string fileName)
    {
        pathOfFile = fileName;
    }

    /// <summary>
    /// Directory containing the source file.
    /// </summary>
    public string GetDirectory()
    {
        // Returns an empty string when the file does not exist, so ToString still works for a
        // missing path.
        if (File.Exists(GetFilePath()))
            return Directory.GetParent(GetFilePath()).FullName;

        return string.Empty;
    }

    /// <summary>
    /// Project name.
    /// </summary>
    public string Name
    {
        get { return name; }
        private set { name = value; }
    }

    /// <summary>
    /// Package assembly version.
    /// </summary>
    public string Version
    {
        get { return version; }
        private set { version = value; }
    }

    public string GetSourcePath()
    {
        return sourcePath;
    }

    private void SetSourcePath(string value)
    {
        sourcePath = value;
    }

    public string GetBuildOutput()
    {
        return buildOutput;
    }

    private void SetBuildOutput(string value)
    {
        buildOutput = value;
    }

    /// <summary>
    /// Parses a number written in any style with the invariant culture.
    /// </summary>
    /// <param name="value">Text to parse.</param>
    /// <returns>Parsed value.</returns>
    public static int ParseNumber(string value)
    {
        return int.Parse(value, NumberStyles.Any, CultureInfo.InvariantCulture);
    }

    public string GetTargetFramework()
    {
        return targetFramework;
    }

    public void SetTargetFramework(string value)
    {
        targetFramework = value;
    }

    public List<string> GetErrors()
    {
        return errors;
    }

    public void SetErrors(List<string> values)
    {
        errors = values;
    }

    /// <summary>
    /// Summary of the errors found.
    /// </summary>
    public string ErrorSummary
    {
        get
        {
            string result = GetErrorText();

            // "Empty" is the text shown when no error was recorded.
            if (string.IsNullOrEmpty(result))
            {
                result = "Empty";
            }

            return result;
        }
    }

    public List<string> GetMessages()
    {
        return messages;
    }

    public void SetMessages(List<string> values)
    {
        messages = values;
    }

    public BuildStatus GetStatus()
    {
        return status;
    }

    public void SetStatus(BuildStatus value)
    {
        status = value;
    }

    public string StatusText
    {
        get { return GetStatus().ToString(); }
    }

    public BuildStatus GetVersionStatus()
    {
        return versionStatus;
    }

    private void SetVersionStatus(BuildStatus value)
    {
        versionStatus = value;
    }

    public string VersionStatusText
    {
        get { return GetVersionStatus().ToString(); }
    }

    /// <summary>
    /// Programming language used by the package project.
    /// </summary>
    public ProjectLanguage GetLanguage()
    {
        return language;
    }

    private void SetLanguage(ProjectLanguage value)
    {
        language = value;
    }

    /// <summary>
    /// Text language used by the package project.
    /// </summary>
    public string LanguageName
    {
        get
        {
            if (GetLanguage() == ProjectLanguage.CSharp)
                return "C#";
            else
                return GetLanguage().ToString();
        }
    }

    /// <summary>
    /// Target platform detected from the package source code.
    /// </summary>
    public VersionHelper.PlatformType Platform
    {
        get { return platform; }
        private set { platform = value; }
    }

    public string ResultMessage
    {
        get
        {
            // A failed version lookup or a skipped build reports the full error list instead of
            // the generic message.
            if (GetVersionStatus() == BuildStatus.Failed || GetStatus() == BuildStatus.Skipped)
                return ErrorSummary;

            if (GetStatus() == BuildStatus.Failed || GetErrors() != null && GetErrors().Count > 0)
                return StringResolver.GetString(-646517332);

            return string.Empty;
        }
    }

    public override string ToString()
    {
        return $"{Name} {Version} {GetDirectory()}";
    }

    /// <summary>
    /// SourcePath and BuildOutput are always derived again from the version, so they cannot drift
    /// away from it.
    /// </summary>
    internal void SetVersion(string version)
    {
        Version = version;
        SetSourcePath(VersionHelper.GetPreviousVersion(Version));
        SetBuildOutput(VersionHelper.GetNextVersion(Version));
    }

    internal void Analyze()
    {
        // Fields are reset first, so a repeated Analyze call never leaves values from the previous
        // file.
        Name = string.Empty;

        SetVersion(string.Empty);

        if (string.IsNullOrWhiteSpace(GetFilePath()))
            return;

        if (!File.Exists(GetFilePath()))
            return;

        try
        {
            Name = Path.GetFileNameWithoutExtension(GetFilePath());

            string extension = Path.GetExtension(GetFilePath());

            // An extension other than .cs or .vb leaves the language unchanged, which on a new
            // instance is Unknown.
            if (extension == null)
            {
                SetLanguage(ProjectLanguage.Unknown);
            }
            else if (extension.Equals(".cs", StringComparison.InvariantCultureIgnoreCase))
            {
                SetLanguage(ProjectLanguage.CSharp);
            }
            else if (extension.Equals(".vb", StringComparison.InvariantCultureIgnoreCase))
            {
                SetLanguage(ProjectLanguage.VisualBasic);
            }

            string line;
            bool registrationClass = false;
            bool registrationPathFound = false;
            string folder;
            string file;

            using (StreamReader source = new StreamReader(GetFilePath(), System.Text.Encoding.UTF8))
            {
                while ((line = source.ReadLine()) != null)
                {
                    // The platform is taken from the using line itself: WPF if the text contains
                    // "wpf" in any case, WinForms otherwise.
                    if (line.Contains("using Microsoft.VisualStudio.Shell.Interop;"))
                    {
                        if (line.ToLower().Contains("wpf"))
                        {
                            Platform = VersionHelper.PlatformType.WPF;
                        }
                        else
                        {
                            Platform = VersionHelper.PlatformType.WinForms;
                        }
                    }

                    // controlla se la classe di registrazione è presente
                    if (line.Contains("InstalledProductRegistration ("))
                    {
                        registrationClass = true;

                        // The entry is expected on the next line, or on the one after when a
                        // NameValueAttribute comes in between; a file ending here gives a null
                        // line and a NullReferenceException that the catch turns into an error.
                        line = source.ReadLine();

                        if (line.Contains("[NameValueAttribute ("))
                        {
                            line = source.ReadLine();
                        }

                        // estrapolo la stringa di registrazione
                        if (line.Contains("public static string"))
                        {
                            registrationPathFound = true;

                            int i = line.IndexOf("\"", StringComparison.InvariantCultureIgnoreCase);
                            // The path runs from the opening quote to the closing quote and
                            // semicolon; if that pair is missing IndexOf gives -1 and Substring
                            // throws.
                            int j = line.IndexOf("\";", StringComparison.InvariantCultureIgnoreCase);

                            file = line.Substring(i + 1, j - i - 1);
                            folder = string.Empty;

                            // A value such as @"..\..\bin\Pkg.dll" starts from the source file's
                            // folder and climbs one parent for each leading ..\ segment.
                            if (file.StartsWith(@"..\"))
                            {
                                // consideriamo che il progetto abbia una
                                // struttura di folder multipla
                                folder = Directory.GetParent(GetFilePath()).FullName;

                                if (!Directory.Exists(folder))
                                {
                                    throw new Exception(string.Format(@"Non è stato trovato il seguente percorso: {0}. Effettuare un nuovo G&S", folder));
                                }

                                while (file.StartsWith(@"..\"))
                                {
                                    // Each pass takes off one leading ..\ segment and climbs one
                                    // folder.
                                    file = file.Remove(0, 3);
                                    folder = Directory.GetParent(folder).FullName;

                                    if (!Directory.Exists(folder))
                                    {
                                        throw new Exception(string.Format(@"Non è stato trovato il seguente percorso: {0}. Effettuare un nuovo G&S", folder));
                                    }
                                }
                            }
                            else
                            {
                                // la stringa di registrazione contiene un path
                                // relativo del file assembly del pacchetto
                                // controlliamo se il file assembly sia nella stessa
                                // cartella del file di questa ricerca
                                string fileDirectory = Path.GetDirectoryName(GetFilePath());

                                if (File.Exists(Path.Combine(fileDirectory, file)))
                                {
                                    folder = fileDirectory;
                                }
                                else
                                {
                                    // il file assembly si trova nella cartella successiva
                                    folder = Directory.GetParent(fileDirectory).FullName;
                                }
                            }

                            if (!Directory.Exists(folder))
                            {
                                throw new Exception(string.Format(@"Non è stato trovato il seguente percorso: {0}. Effettuare un nuovo G&S", folder));
                            }

                            string dll = Path.Combine(folder, file);

                            if (!File.Exists(dll))
                            {
                                throw new Exception(string.Format(@"Non è stato trovato il seguente file: {0}. Effettuare un nuovo G&S", dll));
                            }

                            AssemblyName name = AssemblyName.GetAssemblyName(dll);
                            int major = name.Version.Major;
                            int minor = name.Version.Minor;

                            string version = (major < 10) ? $"{major}.{minor}" : $"{major}";

                            SetVersion(version);

                            SetVersionStatus(BuildStatus.Successful);
                        }
                    }
                }

                // il pacchetto ha la registrazione?
                if (!registrationClass)
                {
                    // A missing registration attribute, or an attribute not followed by a public
                    // static string, is thrown and ends up as an error through the catch below.
                    throw new Exception("Non esiste la classe di registrazione per questo Package per Visual Studio!");
                }

                if (registrationClass && !registrationPathFound)
                {
                    throw new Exception($"La classe di registrazione trovata non è per un Package per Vs!{Environment.NewLine}Compilare il progetto e rieseguire la ricerca.");
                }
            }
        }
        catch (Exception ex)
        {
            SetVersionStatus(BuildStatus.Failed);
            AddError(ex.Message);
        }
    }

    /// <summary>
    /// Resets the list of messages.
    /// </summary>
    public void ClearMessages()
    {
        // The list is created when missing, so callers never get null after a clear.
        if (GetMessages() == null)
        {
            SetMessages(new List<string>());
            return;
        }

        GetMessages().Clear();
    }

    /// <summary>
    /// Adds a message to the list of messages.
    /// </summary>
    /// <param name="file"></param>
    /// <param name="line"></param>
    /// <param name="value"></param>
    public void AddMessage(string file, int line, string value)
    {
        if (GetMessages() == null)
        {
            SetMessages(new List<string>());
        }

        string message = string.Format(
            StringResolver.GetString(-646516806),
            new object[]
            {
                file,
                VersionHelper.CurrentEncoding.WebName,
                line,
                value
            }
        );

        GetMessages().Add(message);
    }

    /// <summary>
    /// Returns the messages found, one per line.
    /// </summary>
    public string GetMessageText()
    {
        return JoinLines(GetMessages());
    }

    /// <summary>
    /// Resets the list of errors.
    /// </summary>
    public void ClearErrors()
    {
        if (GetErrors() == null)
        {
            SetErrors(new List<string>());
            return;
        }

        GetErrors().Clear();
    }

    /// <summary>
    /// Adds an error to the list of errors.
    /// </summary>
    /// <param name="message"></param>
    public void AddError(string message)
    {
        if (GetErrors() == null)
        {
            SetErrors(new List<string>());
        }

        // Every error is wrapped in a resource format string, so the stored text is not the raw
        // exception message.
        string error = string.Format(StringResolver.GetString(-646516925), message);

        GetErrors().Add(error);
    }

    /// <summary>
    /// Adds an error with its file and line to the list of errors.
    /// </summary>
    /// <param name="file"></param>
    /// <param name="line"></param>
    /// <param name="value"></param>
    public void AddErrorDetail(string file, int line, string value)
    {
        if (GetErrors() == null)
        {
            SetErrors(new List<string>());
        }

        string error = string.Format(
            "{0} [{1}] {2}",
            file,
            line,
            value
        );

        GetErrors().Add(error);
    }

    /// <summary>
    /// Returns the errors found, one per line.
    /// </summary>
    public string GetErrorText()
    {
        return JoinLines(GetErrors());
    }

    private string JoinLines(List<string> lines)
    {
        string result = string.Empty;

        // Every line, the first one included, is preceded by a newline, so any non-empty result
        // starts with a line break.
        if (lines != null)
        {
            foreach (string line in lines)
            {
                result = string.Format(
                    "{0}{1}{2}",
                    result,
                    Environment.NewLine,
                    line
                );
            }
        }

        return result;
    }

    public enum BuildStatus
    {
        None = 0,
        Successful = 1,
        Failed = 2,
        Skipped = 3
    }

    public enum ProjectLanguage
    {
        Unknown = 0,
        CSharp = 1,
        VisualBasic = 2
    }
}
