using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Xunit;

public sealed class ProjectInfoTests : IDisposable
{
    private readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    private readonly string source;

    public ProjectInfoTests()
    {
        source = Path.Combine(Directory.CreateDirectory(Path.Combine(root, "src")).FullName, "Package.cs");
    }

    public void Dispose()
    {
        Directory.Delete(root, true);
    }

    private static string SavePackage(string folder)
    {
        string name = "Pkg" + Guid.NewGuid().ToString("N");
        AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name) { Version = new Version(11, 0) }, AssemblyBuilderAccess.Save, folder);
        builder.DefineDynamicModule(name, name + ".dll");
        builder.Save(name + ".dll");
        return name + ".dll";
    }

    [Theory]
    [InlineData("", "", "src")]
    [InlineData(@"..\", "", "")]
    [InlineData("", "", "")]
    [InlineData("", "    [NameValueAttribute (\"Wpf\")]", "src")]
    public void AnalyzeReadsThePackageThatTheRegistrationNames(string climb, string between, string packageFolder)
    {
        string package = SavePackage(Path.Combine(root, packageFolder));
        string usingLine = between.Length > 0 ? "using Microsoft.VisualStudio.Shell.Interop; // Wpf" : "using Microsoft.VisualStudio.Shell.Interop;";
        File.WriteAllLines(source, new[]
        {
            usingLine,
            "    [InstalledProductRegistration (true, null, null, null)]",
            between,
            "    public static string PackagePath = @\"" + climb + package + "\";"
        }.Where(line => line.Length > 0));

        var info = new ProjectInfo(source);

        Assert.Equal("Package", info.Name);
        Assert.Equal("11", info.Version);
        Assert.Equal(ProjectInfo.BuildStatus.Successful, info.GetVersionStatus());
        Assert.Equal("10", info.GetSourcePath());
        Assert.Equal("12", info.GetBuildOutput());
        Assert.Equal("C#", info.LanguageName);
        Assert.Equal(between.Length > 0 ? App.Views.VersionHelper.PlatformType.WPF : App.Views.VersionHelper.PlatformType.WinForms, info.Platform);
        Assert.DoesNotContain(AppDomain.CurrentDomain.GetAssemblies(), assembly => !assembly.IsDynamic && assembly.Location.EndsWith(package));
    }

    [Fact]
    public void AFileWithoutRegistrationFailsAndAMissingPathIsNotAnalysed()
    {
        File.WriteAllText(source, "using Microsoft.VisualStudio.Shell.Interop;");

        var info = new ProjectInfo(source);

        Assert.Equal(ProjectInfo.BuildStatus.Failed, info.GetVersionStatus());
        Assert.Contains(StringResolver.GetString(-646516925), info.ErrorSummary);

        var missing = new ProjectInfo(Path.Combine(root, "Missing.cs"));

        Assert.Equal(string.Empty, missing.Name);
        Assert.Equal(ProjectInfo.BuildStatus.None, missing.GetVersionStatus());
        Assert.Null(missing.GetErrors());
    }
}
