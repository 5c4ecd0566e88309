/*
 * Finds the plugin folder, loads a per-platform assembly from its Classes subfolder and drives a
 * public type named frmMain in it through reflection. The constructor first resolves the plugin
 * path and directory. It then derives the config path from them and calls Initialize, which
 * creates the frmMain instance once and caches its type and instance in fields. The Invoke methods
 * call named handlers on that cached instance, so they need Initialize to have found the type.
 * Problems with finding or loading are appended to the log string rather than thrown.
 */
using System;
using System.IO;
using System.Reflection;
using App.Views;

internal sealed partial class PluginHost
{
    private VersionHelper.PlatformType platformType;
    private Type hostType;
    private object hostInstance;
    private string log;
    private string lastError;
    private string status;
    private string title;
    private int retryCount;
    private int timeoutSeconds;
    private bool isLoaded;
    private bool isEnabled;
    private bool isInitialized;
    private bool isDisposed;
    private string basePath;
    private string assemblyName;
    private DirectoryInfo directory;
    private string pluginPath;
    private string configPath;

    public PluginHost(VersionHelper.PlatformType platformType)
    {
        this.platformType = platformType;
        // The log starts empty before LoadCurrentEyeshotVersion may append to it.
        SetLog(string.Empty);
        var info = LoadCurrentEyeshotVersion();
        pluginPath = info.Item1;
        directory = info.Item2;
        // Strips the branch prefix and the "-" plus plugin folder name suffix from the plugin
        // path, so a path of the form prefix + "Main-" + PluginFolderName gives "Main". Replace
        // removes every occurrence, not only the ends.
        configPath = GetPluginPath().Replace(AppBranchCommon.FolderBranchPrefix, string.Empty).Replace("-" + PluginFolderName, string.Empty);
        // Runs last because Initialize reads the plugin path and directory set just above.
        Initialize();
    }

    internal static string PluginFolderName = AppBranchCommon.EyeshotBranchProdefName;

    /// <summary>
    /// Static initializers run in textual order, so PluginFolderName is already set when it is
    /// escaped here.
    /// </summary>
    internal static string PluginFolderKey = VersionHelper.EscapePath(PluginFolderName);

    public VersionHelper.PlatformType GetPlatform()
    {
        return platformType;
    }

    public Type GetHostType()
    {
        return hostType;
    }

    public object GetHostInstance()
    {
        return hostInstance;
    }

    public string GetLog()
    {
        return log;
    }

    public void SetLog(string value)
    {
        log = value;
    }

    private void AppendLog(string value)
    {
        SetLog(GetLog() + value + Environment.NewLine);
    }

    public string GetLastError()
    {
        return lastError;
    }

    public string GetStatus()
    {
        return status;
    }

    public string GetTitle()
    {
        return title;
    }

    public int GetRetryCount()
    {
        return retryCount;
    }

    public int GetTimeoutSeconds()
    {
        return timeoutSeconds;
    }

    public bool GetIsLoaded()
    {
        return isLoaded;
    }

    public bool GetIsEnabled()
    {
        return isEnabled;
    }

    public bool GetIsInitialized()
    {
        return isInitialized;
    }

    public bool GetIsDisposed()
    {
        return isDisposed;
    }

    public string GetBasePath()
    {
        return basePath;
    }

    public string GetAssemblyName()
    {
        return assemblyName;
    }

    public DirectoryInfo GetDirectory()
    {
        return directory;
    }

    public string GetPluginPath()
    {
        return pluginPath;
    }

    public string GetConfigPath()
    {
        return configPath;
    }

    public Version Version { get; private set; }

    /// <summary>
    /// Loads the plugin assembly once and creates its "frmMain" instance; later calls reuse the
    /// cached instance and only invoke refreshClasses, the refresh handler and the grid URL
    /// subscription again.
    /// </summary>
    public void Initialize()
    {
        if (string.IsNullOrEmpty(GetPluginPath()))
            return;
        
        var platformType = GetPlatform();
        int platformTypePosition = ProjectItem.ResolveProjectId();
        // The resolved project id, as text, selects the platform-specific assembly file, which is
        // looked for at directory/Classes/prefix.
        var assemblyPrefix = VersionHelper.FormatPlatformPath(platformType, platformTypePosition.ToString());
        var dllPath = Path.Combine(GetDirectory().FullName, "Classes");
        dllPath = Path.Combine(dllPath, assemblyPrefix);
        if (GetHostInstance() != null)
        {
            // The handlers use GetHostInstance(); a previous load that found "frmMain" but no
            // parameterless constructor is retried below.
            this.InvokeEntry();
            this.InvokeHandler();
            this.AssemblySubscribeGridUrls();
            // Returning here skips reloading, so Version keeps the value read at the first load.
            return;
        }
        // A missing or unloadable file makes LoadFrom throw. The message is logged and the host
        // type stays null, which leads to the null-type log entry below.
        try
        {
            var asm = Assembly.LoadFrom(dllPath);
            this.Version = asm.GetName().Version;
            // Only public types are searched, and the first one named frmMain in any letter case
            // wins.
            var types = asm.GetExportedTypes();
            if (types.Length != 0)
                foreach (var item in types)
                    if (item.Name.Equals("frmMain", StringComparison.OrdinalIgnoreCase))
                    {
                        this.hostType = item;
                        break;
                    }
        }
        catch (Exception ex)
        {
            AppendLog(ex.Message);
        }
        if (this.GetHostType() != null)
        {
            // Looks up a public constructor without parameters; if there is none, the type is kept
            // but no instance is made.
            var constructor = this.GetHostType().GetConstructor(new Type[0]);
            if (constructor != null)
            {
                this.hostInstance = constructor.Invoke(new object[0]);
                // Grid URLs are subscribed only once an instance exists.
                this.AssemblySubscribeGridUrls();
            }
            else
                this.AppendLog("Constructor not Founded!");
        }
        else
            AppendLog("TypeEyeshot is Null");
    }

    public void InvokeHandler()
    {
        var hostType = this.GetHostType();
        // GetMethod needs an exact (object, EventArgs) signature. If none matches, m is null and
        // the Invoke call throws, as it also does when Initialize found no host type.
        var m = hostType.GetMethod("renewClassesData_MenuItemClick", new Type[2]
        {
            typeof (object),
            typeof (EventArgs)
        });
        // The instance is passed both as the target and as the sender, with null event args.
        m.Invoke(this.GetHostInstance(), new object[2]
        {
            this.GetHostInstance(),
            null
        });
    }

    public void InvokeHandlerWithValues(string urlRss, string urlHead, string urlSample)
    {
        var hostType = this.GetHostType();
        // Picks the five-parameter overload of the same handler, passing the three URLs after the
        // sender and null event args.
        var m = hostType.GetMethod("renewClassesData_MenuItemClick", new Type[5]
        {
            typeof (object),
            typeof (EventArgs),
            typeof (string),
            typeof (string),
            typeof (string)
        });
        m.Invoke(this.GetHostInstance(), new object[5]
        {
            this.GetHostInstance(),
            null,
            urlRss,
            urlHead,
            urlSample
        });
    }

    public void InvokeHandlerSafely()
    {
        var hostType = this.GetHostType();
        
        // Any failure, including a missing method or an exception thrown inside the handler, is
        // swallowed, so the call may do nothing without any sign.
        try
        {
            var m = hostType.GetMethod("versionToolStripMenuItem_Click", new Type[2]
            {
                typeof (object),
                typeof (EventArgs)
            });
            m.Invoke(this.GetHostInstance(), new object[2]
            {
                this.GetHostInstance(),
                null
            });
        }
        catch
        {

        }
    }

    public void InvokeEntry()
    {
        var hostType = this.GetHostType();
        // The method is looked up by name alone, so an overloaded refreshClasses would make
        // GetMethod throw; the null argument array fits only a method without parameters.
        var m = hostType.GetMethod("refreshClasses");
        m.Invoke(this.GetHostInstance(), null);
    }

    private Tuple<string, DirectoryInfo> LoadCurrentEyeshotVersion()
    {
        // A non-empty message reports a problem finding the folder. It is logged, yet the branch
        // and directory are still returned and used by the constructor.
        VersionHelper.GetParentFolderInfo(out string currentBranch, out DirectoryInfo workingPath, out string message);

        if (!string.IsNullOrEmpty(message))
        {
            AppendLog(message);
        }

        return new Tuple<string, DirectoryInfo>(currentBranch, workingPath);
    }

}
