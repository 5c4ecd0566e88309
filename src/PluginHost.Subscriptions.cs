internal sealed partial class PluginHost
{
    /// <summary>
    /// Runs once a host instance exists, and again on every later Initialize; it records that the
    /// host is loaded.
    /// </summary>
    private void AssemblySubscribeGridUrls()
    {
        isLoaded = true;
    }
}
