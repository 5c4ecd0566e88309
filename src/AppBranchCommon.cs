/// <summary>
/// Names shared by the version helpers and the plugin host: the prefix of a branch folder and the
/// product version folder name.
/// </summary>
internal static class AppBranchCommon
{
    internal static readonly string FolderBranchPrefix = StringResolver.GetString(-646516303);

    internal const string EyeshotBranchProdefName = "2023";
}
