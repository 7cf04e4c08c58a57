using EPiServer.Core;
using EPiServer.Web;
using Microsoft.Extensions.Options;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Configuration;

public interface ICymevexOptionsManager
{
    CymevexOptions GetRequiredOptions();
    CymevexOptions GetCurrentOptions();
}

public interface ICymevexOptionsValidator
{
    bool IsValid();
}

/// <summary>
/// The DAM API that the content client calls, with the key it sends.
/// </summary>
public record ApiOptions
{
    public string ApiKey { get; init; } = string.Empty;
    public string BaseUrl { get; init; } = string.Empty;
}

public class MissingConfigurationException : Exception
{
    public MissingConfigurationException(string message) : base(message)
    {
    }
}

/// <summary>
/// The required options are those bound from configuration; the current options are those of the
/// current site when one is configured for it.
/// </summary>
public class CymevexOptionsManager : ICymevexOptionsManager
{
    private readonly CymevexOptions _options;

    public CymevexOptionsManager(IOptions<CymevexOptions> options)
    {
        _options = options.Value;
    }

    public CymevexOptions GetRequiredOptions() => _options;

    public CymevexOptions GetCurrentOptions()
    {
        var siteOptions = _options.Sites?.FirstOrDefault(s => s.SiteId == SiteDefinition.Current?.Id);
        return siteOptions is null ? _options : _options.FromSiteOptions(siteOptions);
    }
}

/// <summary>
/// The configuration is complete when the API key and the API's base URL are set.
/// </summary>
public class CymevexOptionsValidator : ICymevexOptionsValidator
{
    private readonly ICymevexOptionsManager _cymevexOptionsManager;

    public CymevexOptionsValidator(ICymevexOptionsManager cymevexOptionsManager)
    {
        _cymevexOptionsManager = cymevexOptionsManager;
    }

    public bool IsValid()
    {
        var api = _cymevexOptionsManager.GetRequiredOptions().Api;
        return !string.IsNullOrEmpty(api?.ApiKey) && !string.IsNullOrEmpty(api.BaseUrl);
    }
}

public static class CymevexOptionsExtensions
{
    /// <summary>
    /// RootFolderId as a content reference, or null when none is configured.
    /// </summary>
    public static ContentReference GetRootFolderContentReference(this CymevexOptionsBase options) =>
        options.RootFolderId > 0 ? new ContentReference(options.RootFolderId) : null;
}
