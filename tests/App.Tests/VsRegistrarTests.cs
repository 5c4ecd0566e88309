using System;
using Microsoft.Win32;
using Xunit;

public sealed class VsRegistrarTests : IDisposable
{
    private const string DteKey = "VisualStudio.DTE.16.0";
    private static readonly string MachineRoot = (Environment.Is64BitOperatingSystem ? @"SOFTWARE\Wow6432Node\" : @"SOFTWARE\") + @"Microsoft\VisualStudio\16.0";
    private static readonly string PackageName = typeof(FactAttribute).Assembly.ToString();
    private readonly string userHive = @"SOFTWARE\Microsoft\VisualStudio\16.0_" + Guid.NewGuid().ToString("N");
    private readonly VsRegistrar registrar = new VsRegistrar
    {
        AssemblyPath = typeof(FactAttribute).Assembly.Location,
        Description = "Test package",
        include2019 = true
    };

    public VsRegistrarTests()
    {
        Registry.ClassesRoot.CreateSubKey(DteKey).Close();
        Registry.CurrentUser.CreateSubKey(userHive).Close();
    }

    public void Dispose()
    {
        Registry.ClassesRoot.DeleteSubKeyTree(DteKey, false);
        Registry.CurrentUser.DeleteSubKeyTree(userHive, false);
        Registry.LocalMachine.DeleteSubKeyTree(MachineRoot, false);
        Registry.ClassesRoot.DeleteSubKeyTree("VisualStudio.DTE.11.0", false);
        Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Microsoft\VisualStudio\11.0", false);
        Registry.LocalMachine.DeleteSubKeyTree(MachineRoot.Replace("16.0", "11.0"), false);
    }

    [Fact]
    public void InstallRegistersThePackageForTheVersionAndUninstallRemovesIt()
    {
        registrar.Mode = VsRegistrar.RegistrationMode.Install;
        registrar.Run();

        Assert.Equal(VsRegistrar.RegistrationResult.Success, registrar.Result);
        foreach (RegistryKey root in new[] { Registry.LocalMachine.OpenSubKey(MachineRoot + @"\Packages"), Registry.CurrentUser.OpenSubKey(userHive + @"\Packages") })
        {
            using (RegistryKey package = root.OpenSubKey(PackageName))
            {
                Assert.Equal("Test package", package.GetValue(string.Empty));
                Assert.Equal(registrar.AssemblyPath, package.GetValue("Codebase"));
            }
        }

        registrar.Mode = VsRegistrar.RegistrationMode.Uninstall;
        registrar.Run();

        Assert.Null(Registry.LocalMachine.OpenSubKey(MachineRoot + @"\Packages\" + PackageName));
        Assert.Null(Registry.CurrentUser.OpenSubKey(userHive + @"\Packages\" + PackageName));
    }

    [Fact]
    public void WithNoVersionNothingIsWrittenAndAnUnknownModeThrows()
    {
        registrar.include2019 = false;
        registrar.Mode = VsRegistrar.RegistrationMode.Install;
        registrar.Run();

        Assert.Equal(VsRegistrar.RegistrationResult.None, registrar.Result);
        Assert.Null(Registry.LocalMachine.OpenSubKey(MachineRoot));

        registrar.Mode = VsRegistrar.RegistrationMode.None;
        Assert.Throws<Exception>(() => registrar.Run());
    }

    [Fact]
    public void InstallRunsWithoutAUserHiveAndPutsAn2012PackageInTheUserHiveOfItsVersion()
    {
        Registry.CurrentUser.DeleteSubKeyTree(userHive);
        using (RegistryKey visualStudio = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio"))
        {
            if (visualStudio.SubKeyCount == 0)
                Registry.CurrentUser.DeleteSubKey(@"SOFTWARE\Microsoft\VisualStudio");
        }
        registrar.Mode = VsRegistrar.RegistrationMode.Install;
        registrar.Run();

        Assert.Equal(VsRegistrar.RegistrationResult.Success, registrar.Result);

        Registry.ClassesRoot.CreateSubKey("VisualStudio.DTE.11.0").Close();
        registrar.include2019 = false;
        registrar.include2012 = true;
        registrar.Run();

        Assert.NotNull(Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\11.0\Packages\" + PackageName));
    }
}
