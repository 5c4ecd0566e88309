/*
 * Registers or unregisters a package assembly, either in the GAC or under the Visual Studio
 * registry package keys of each selected Visual Studio version. Callers set the public fields
 * first (Mode, the include flags, AssemblyPath, Description and LogFileName) and then call Run,
 * which dispatches on Mode. A Visual Studio install works on the machine-wide Packages key and on
 * every matching per-user Packages key. In each key it first deletes entries of the same assembly
 * name, token and leading version digit, then writes a fresh subkey. Every step reports through
 * Log, which echoes to the console and builds up text that SaveLog later appends to a file in the
 * temp folder.
 */
using System;
using System.Collections.Generic;
using System.EnterpriseServices.Internal;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

internal sealed class VsRegistrar
{
    /// <summary>
    /// These flags choose the versions that Run visits in Install and Uninstall mode; the GAC modes
    /// ignore them. Selected versions are always handled in the fixed order 2005 to 2019.
    /// </summary>
    internal bool include2005 = false;
    internal bool include2008 = false;
    internal bool include2010 = false;
    internal bool include2012 = false;
    internal bool include2013 = false;
    internal bool include2015 = false;
    internal bool include2017 = false;
    internal bool include2019 = false;

    /// <summary>
    /// When true, InstallInVs also writes a LoadIn value of pkgdef into each package subkey;
    /// nothing else in this class reads it.
    /// </summary>
    internal bool verboseLog = false;
    internal RegistrationMode Mode;
    internal string Title = string.Empty;
    internal string AssemblyPath = string.Empty;
    internal string Description = string.Empty;
    /// <summary>
    /// Starts as None. The GAC modes set Success once their call returns, and each version handler
    /// sets it only after its Visual Studio root is found, so it stays None if no selected version
    /// is present.
    /// </summary>
    internal RegistrationResult Result = RegistrationResult.None;
    internal string LogFileName = string.Empty;
    /// <summary>
    /// Each Log call adds a newline before its text, so the saved text begins with an empty line.
    /// </summary>
    private string logText = string.Empty;

    /// <summary>
    /// Exceptions from the handlers are not caught here and reach the caller. Mode None, or any
    /// value not listed, throws.
    /// </summary>
    internal void Run()
    {
        switch (Mode)
        {
            case RegistrationMode.InstallGac:
                InstallInGac(); // GAC install
                Result = RegistrationResult.Success;
                break;
            case RegistrationMode.UninstallGac:
                UninstallFromGac(); // GAC uninstall
                Result = RegistrationResult.Success;
                break;
            case RegistrationMode.Install:
                if (include2005) InstallInVs(VisualStudioVersion.VisualStudio2005); // install in Visual Studio 2005
                if (include2008) InstallInVs(VisualStudioVersion.VisualStudio2008); // install in Visual Studio 2008
                if (include2010) InstallInVs(VisualStudioVersion.VisualStudio2010); // install in Visual Studio 2010
                if (include2012) InstallInVs(VisualStudioVersion.VisualStudio2012); // install in Visual Studio 2012
                if (include2013) InstallInVs(VisualStudioVersion.VisualStudio2013); // install in Visual Studio 2013
                if (include2015) InstallInVs(VisualStudioVersion.VisualStudio2015); // install in Visual Studio 2015
                if (include2017) InstallInVs(VisualStudioVersion.VisualStudio2017); // install in Visual Studio 2017
                if (include2019) InstallInVs(VisualStudioVersion.VisualStudio2019); // install in Visual Studio 2019
                break;
            case RegistrationMode.Uninstall:
                if (include2005) UninstallFromVs(VisualStudioVersion.VisualStudio2005); // uninstall in Visual Studio 2005
                if (include2008) UninstallFromVs(VisualStudioVersion.VisualStudio2008); // uninstall in Visual Studio 2008
                if (include2010) UninstallFromVs(VisualStudioVersion.VisualStudio2010); // uninstall in Visual Studio 2010
                if (include2012) UninstallFromVs(VisualStudioVersion.VisualStudio2012); // uninstall in Visual Studio 2012
                if (include2013) UninstallFromVs(VisualStudioVersion.VisualStudio2013); // uninstall in Visual Studio 2013
                if (include2015) UninstallFromVs(VisualStudioVersion.VisualStudio2015); // uninstall in Visual Studio 2015
                if (include2017) UninstallFromVs(VisualStudioVersion.VisualStudio2017); // uninstall in Visual Studio 2017
                if (include2019) UninstallFromVs(VisualStudioVersion.VisualStudio2019); // uninstall in Visual Studio 2019
                break;
            default:
                throw new Exception("Unknown operation");
        }
    }

    private void InstallInVs(VisualStudioVersion vsVersion)
    {
        if (!VsRootExists(vsVersion))
        {
            Log(string.Format("{0} not found", vsVersion));
            return;
        }
        // The loaded assembly supplies the full display name used as the new subkey name, plus the
        // name, token and version used to match old entries for removal.
        Assembly assembly = Assembly.LoadFrom(this.AssemblyPath);
        // For 2010 on a 64-bit OS this gives
        // SOFTWARE\Wow6432Node\Microsoft\VisualStudio\10.0\Packages\.
        string vsRootFramework = GetVsRootFramework(vsVersion) + @"\Packages\";
        List<string> packagesFolder = GetVsUserPackagesFolder(vsVersion, @"Packages\");
        // CreateSubKey opens the key or creates it when absent, so installing never skips HKLM;
        // without write rights to HKLM it throws.
        RegistryKey packageLocation = Registry.LocalMachine.CreateSubKey(vsRootFramework);
        // Removing before adding replaces entries left by earlier installs of the same assembly,
        // so they don't pile up next to the new one.
        UninstallFromVs(packageLocation, assembly);
        InstallInVs(packageLocation, assembly);
        packageLocation.Close();
        // An empty list, as for 2005 to 2010 or when no per-user hive matches, simply skips this
        // loop.
        foreach (string folder in packagesFolder)
        {
            packageLocation = Registry.CurrentUser.CreateSubKey(folder);
            UninstallFromVs(packageLocation, assembly);
            InstallInVs(packageLocation, assembly);
            packageLocation.Close();
        }
        Result = RegistrationResult.Success;
    }

    /// <summary>
    /// Unlike install, this opens the keys with OpenSubKey in writable mode and skips any key that
    /// does not exist, so an uninstall never creates registry keys.
    /// </summary>
    private void UninstallFromVs(VisualStudioVersion vsVersion)
    {
        if (!VsRootExists(vsVersion))
        {
            Log(string.Format("{0} not found", vsVersion));
            return;
        }
        Assembly assembly = Assembly.LoadFrom(this.AssemblyPath);
        string vsRootFramework = GetVsRootFramework(vsVersion) + @"\Packages\";
        List<string> packagesFolder = GetVsUserPackagesFolder(vsVersion, @"Packages\");
        RegistryKey packageLocation = Registry.LocalMachine.OpenSubKey(vsRootFramework, true);
        if (packageLocation != null)
        {
            UninstallFromVs(packageLocation, assembly);
            packageLocation.Close();
        }
        foreach (string folder in packagesFolder)
        {
            packageLocation = Registry.CurrentUser.OpenSubKey(folder, true);
            if (packageLocation != null)
            {
                UninstallFromVs(packageLocation, assembly);
                packageLocation.Close();
            }
        }
        Result = RegistrationResult.Success;
    }

    private void InstallInGac()
    {
        Publish publish = new Publish();
        publish.GacInstall(AssemblyPath);
        Log(AssemblyPath + " has been successfully registered in GAC");
    }

    private void UninstallFromGac()
    {
        Publish publish = new Publish();
        publish.GacRemove(AssemblyPath);
        Log(AssemblyPath + " has been successfully unregistered from GAC");
    }

    /// <summary>
    /// Presence is judged by the version's DTE ProgID under HKCR; for example, 2013 maps to
    /// VisualStudio.DTE.12.0. The numbers run from 8.0 to 16.0 and skip 13.0.
    /// </summary>
    private bool VsRootExists(VisualStudioVersion version)
    {
        string folder;
        switch (version)
        {
            case VisualStudioVersion.VisualStudio2005:
                folder = @"VisualStudio.DTE.8.0";
                break;
            case VisualStudioVersion.VisualStudio2008:
                folder = @"VisualStudio.DTE.9.0";
                break;
            case VisualStudioVersion.VisualStudio2010:
                folder = @"VisualStudio.DTE.10.0";
                break;
            case VisualStudioVersion.VisualStudio2012:
                folder = @"VisualStudio.DTE.11.0";
                break;
            case VisualStudioVersion.VisualStudio2013:
                folder = @"VisualStudio.DTE.12.0";
                break;
            case VisualStudioVersion.VisualStudio2015:
                folder = @"VisualStudio.DTE.14.0";
                break;
            case VisualStudioVersion.VisualStudio2017:
                folder = @"VisualStudio.DTE.15.0";
                break;
            case VisualStudioVersion.VisualStudio2019:
                folder = @"VisualStudio.DTE.16.0";
                break;
            default:
                throw new ApplicationException($"Unknown version selected: {version}");
        }
        using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(folder))
            return key != null;
    }

    /// <summary>
    /// The subkey is named after the assembly's full display name. Its default value holds
    /// Description, Codebase holds AssemblyPath, and vspackage holds a resolved format string.
    /// </summary>
    private void InstallInVs(RegistryKey registryKey, Assembly assembly)
    {
        string assemblyFullName = assembly.ToString();
        RegistryKey project = registryKey.CreateSubKey(assemblyFullName);
        Log(string.Concat(@"Project reference created:\", assemblyFullName, @",", registryKey.ToString()));
        // An empty value name writes the key's default value.
        project.SetValue(string.Empty, this.Description, RegistryValueKind.String);
        Log(string.Concat(@"Project reference value set:\", this.Description, @",", project));
        project.SetValue("Codebase", this.AssemblyPath, RegistryValueKind.String);
        Log(string.Concat(@"Project reference codebase value set: \", this.AssemblyPath, @",", project));
        string vsPackage = string.Format(StringResolver.GetString(-646537243), StringResolver.GetString(-646537339));
        project.SetValue("vspackage", vsPackage, RegistryValueKind.String);
        Log(string.Concat(@"Project reference vspackage value set: \", vsPackage, @",", project));
        if (this.verboseLog)
        {
            project.SetValue("LoadIn", "pkgdef", RegistryValueKind.String);
            Log(@"LoadIn is set: " + project.ToString());
        }
        project.Close();
    }

    private void UninstallFromVs(RegistryKey registryKey, Assembly assembly)
    {
        string assemblyName = assembly.GetName().Name;
        // BitConverter writes the token bytes as dash-separated hex pairs. Removing the dashes and
        // lowercasing gives the same form a display name uses after PublicKeyToken=.
        string assemblyKey = "PublicKeyToken=" + BitConverter.ToString(assembly.GetName().GetPublicKeyToken()).Replace("-", string.Empty).ToLowerInvariant();
        string assemblyVersion = "Version=" + assembly.GetName().Version.ToString().Substring(0, 1);
        // The names are copied into an array before the loop, so deleting subkeys while iterating
        // does not disturb it. DeleteSubKey throws if a subkey has its own subkeys; entries
        // written by InstallInVs hold only values.
        string[] projects = registryKey.GetSubKeyNames();
        foreach (string project in projects)
        {
            // The trailing comma after the name stops "Pkg" from matching "PkgExtra". Registry key
            // names compare without case, so the match does too.
            string key = project.ToLowerInvariant();
            if (key.Contains((assemblyName + ",").ToLowerInvariant()) && key.Contains(assemblyKey.ToLowerInvariant()) && key.Contains(assemblyVersion.ToLowerInvariant()))
            {
                registryKey.DeleteSubKey(project);
                Log(string.Concat(StringResolver.GetString(-646538225), project, StringResolver.GetString(-646537506), registryKey.ToString()));
            }
        }
    }

    /// <summary>
    /// The Wow6432Node branch is chosen whenever the operating system is 64-bit, whatever the
    /// bitness of this process. On a 32-bit OS, 2015 gives SOFTWARE\Microsoft\VisualStudio\14.0.
    /// </summary>
    private string GetVsRootFramework(VisualStudioVersion vsVersion)
    {
        string vsRootFramework = @"SOFTWARE\Microsoft\VisualStudio\";

        if (Environment.Is64BitOperatingSystem)
            vsRootFramework = @"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\";

        switch (vsVersion)
        {
            case VisualStudioVersion.VisualStudio2005:
                vsRootFramework += @"8.0";
                break;
            case VisualStudioVersion.VisualStudio2008:
                vsRootFramework += @"9.0";
                break;
            case VisualStudioVersion.VisualStudio2010:
                vsRootFramework += @"10.0";
                break;
            case VisualStudioVersion.VisualStudio2012:
                vsRootFramework += @"11.0";
                break;
            case VisualStudioVersion.VisualStudio2013:
                vsRootFramework += @"12.0";
                break;
            case VisualStudioVersion.VisualStudio2015:
                vsRootFramework += @"14.0";
                break;
            case VisualStudioVersion.VisualStudio2017:
                vsRootFramework += @"15.0";
                break;
            case VisualStudioVersion.VisualStudio2019:
                vsRootFramework += @"16.0";
                break;
            default:
                throw new ApplicationException($"Unknown version selected: {vsVersion}");
        }
        return vsRootFramework;
    }

    /// <summary>
    /// Returns HKCU-relative paths with folder appended. Versions 2005 to 2010 get an empty list,
    /// 2012 to 2015 get exactly one path, and 2017 and 2019 get one path per matching hive.
    /// </summary>
    private List<string> GetVsUserPackagesFolder(VisualStudioVersion vsVersion, string folder)
    {
        List<string> userPackagesFolder = new List<string>();
        // The 2012 to 2015 per-user path is the version's hive under HKCU, such as
        // "SOFTWARE\Microsoft\VisualStudio\11.0\Packages\".
        if (vsVersion == VisualStudioVersion.VisualStudio2012 || vsVersion == VisualStudioVersion.VisualStudio2013 || vsVersion == VisualStudioVersion.VisualStudio2015)
        {
            // Removing Wow6432Node turns the machine-wide path into the plain HKCU form, since
            // this hive is opened under Registry.CurrentUser.
            userPackagesFolder.Add(GetVsRootFramework(vsVersion).Replace(@"Wow6432Node\", string.Empty) + @"\" + folder);
        }
        else if (vsVersion == VisualStudioVersion.VisualStudio2017 || vsVersion == VisualStudioVersion.VisualStudio2019)
        {
            string visualStudioKey = @"SOFTWARE\Microsoft\VisualStudio\";
            using (RegistryKey hkCU = Registry.CurrentUser.OpenSubKey(visualStudioKey))
            {
                // If the HKCU Visual Studio key does not exist, there are no per-user hives.
                string[] appSubKeys = hkCU?.GetSubKeyNames() ?? new string[0];
                string match = string.Empty;
                switch (vsVersion)
                {
                    case VisualStudioVersion.VisualStudio2017:
                        match = "15.0";
                        break;
                    case VisualStudioVersion.VisualStudio2019:
                        match = "16.0";
                        break;
                    default:
                        break;
                }
                foreach (string subKey in appSubKeys)
                {
                    // Any subkey whose name begins with 15.0 or 16.0 matches, including names with
                    // a suffix, and each match gets its own Packages path.
                    if (subKey.StartsWith(match))
                    {
                        // Path.Combine joins with backslashes, giving for example
                        // SOFTWARE\Microsoft\VisualStudio\16.0\Packages\.
                        userPackagesFolder.Add(Path.Combine(visualStudioKey, subKey, folder));
                    }
                }
            }
        }
        return userPackagesFolder;
    }


    /// <summary>
    /// Only versions up to 2015 have an entry; 2017 and 2019 throw here.
    /// </summary>
    private string GetSdk(VisualStudioVersion vsVersion)
    {
        switch (vsVersion)
        {
            case VisualStudioVersion.VisualStudio2005:
                return @"v6.1A";
            case VisualStudioVersion.VisualStudio2008:
                return @"v6.0A";
            case VisualStudioVersion.VisualStudio2010:
                return @"v7.0A";
            case VisualStudioVersion.VisualStudio2012:
                return @"v8.0A";
            case VisualStudioVersion.VisualStudio2013:
                return @"v8.1A";
            case VisualStudioVersion.VisualStudio2015:
                return @"v8.1";
            default:
                throw new ApplicationException($"Unknown version selected: {vsVersion}");
        }
    }

    /// <summary>
    /// Output reaches the console at once but stays in memory until SaveLog is called.
    /// </summary>
    internal void Log(string text)
    {
        Console.WriteLine(text);
        this.logText = string.Format("{0}{1}{2}", this.logText, Environment.NewLine, text);
    }

    /// <summary>
    /// The writer opens in append mode and writes all text gathered so far, so a second SaveLog on
    /// the same instance writes the earlier lines again.
    /// </summary>
    internal void SaveLog()
    {
        using (StreamWriter sw = new StreamWriter(Path.Combine(Path.GetTempPath(), this.LogFileName), true))
        {
            sw.WriteLine(this.logText);
        }
    }

    internal enum RegistrationMode
    {
        None = 0,
        Install = 1,
        Uninstall = 2,
        InstallGac = 3,
        UninstallGac = 4
    }

    internal enum RegistrationResult
    {
        None = -1,
        Success = 0,
        Fail = 1
    }

    /// <summary>
    /// These values are ordinal positions, not Visual Studio's internal version numbers;
    /// VsRootExists and GetVsRootFramework hold the mapping to those numbers.
    /// </summary>
    internal enum VisualStudioVersion
    {
        VisualStudio2005 = 0,
        VisualStudio2008 = 1,
        VisualStudio2010 = 2,
        VisualStudio2012 = 3,
        VisualStudio2013 = 4,
        VisualStudio2015 = 5,
        VisualStudio2017 = 6,
        VisualStudio2019 = 7
    }
}
