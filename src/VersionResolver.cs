using Cymevex.ContentPlatform.Plugins.Optimizely.Configuration;

namespace Cymevex.ContentPlatform.Plugins.Optimizely;

public static class VersionResolver
{
    public static string Resolve(bool realVersion = true)
    {
        return GetVersion();
    }

    private static string GetVersion()
    {
        var assemblyVersion = typeof(CymevexOptions).Assembly.GetName().Version;

        return assemblyVersion?.ToString(4) ?? "1.0.0.0";
    }
}
