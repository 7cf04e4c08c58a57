using Cymevex.ContentPlatform.Plugins.Optimizely.Configuration;
using Microsoft.AspNetCore.WebUtilities;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Assets;

public interface IImageUrlResolver
{
    string GetUrl(string url, int? width);
}

/// <summary>
/// Serves the image from BaseCdnUrl when one is configured, keeping the asset URL's path and query,
/// and asks for the width when one is given.
/// </summary>
public class PictureParkImageUrlResolver : IImageUrlResolver
{
    private readonly CymevexOptions _cymevexOptions;

    public PictureParkImageUrlResolver(ICymevexOptionsManager cymevexOptionsManager)
    {
        _cymevexOptions = cymevexOptionsManager.GetCurrentOptions();
    }

    public string GetUrl(string url, int? width)
    {
        if (!string.IsNullOrEmpty(_cymevexOptions.BaseCdnUrl) && Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            url = _cymevexOptions.BaseCdnUrl.TrimEnd('/') + uri.PathAndQuery;
        }

        return width is > 0 ? QueryHelpers.AddQueryString(url, "width", width.Value.ToString()) : url;
    }
}
