/*
 * Links imported DAM assets to CMS media. Site media types carry the asset's URLs, JSON, hash and
 * alt text. A handler per media type builds asset URLs and syncs metadata. A resolver picks the
 * handler by file extension, by asset or by media type name.
 */
using Cymevex.ContentPlatform.Plugins.Optimizely.Configuration;
using Cymevex.ContentPlatform.Plugins.Optimizely.Models;
using EPiServer.Core;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Media;

/// <summary>
/// Media content types of the site that hold imported assets implement this.
/// </summary>
public interface ICymevexMedia : IContent
{
    string CymevexUrl { get; set; }
    string CymevexPreviewUrl { get; set; }
    string CymevexJson { get; set; }
    string CymevexContentHash { get; set; }
    string CymevexAltText { get; set; }
}

public interface ICymevexMediaHandler
{
    string MediaType { get; }
    CymevexMediaTypeOptions? MediaTypeOptions { get; }
    string GetAssetUrl(ICymevexAsset asset);
    Task SyncMetadataAsync(MediaData mediaData, ICymevexAsset asset);
    void SetMediaTypeOptionsIfNull(CymevexMediaTypeOptions cymevexMediaTypeOptions);
}

public interface ICymevexMediaHandlerResolver
{
    ICymevexMediaHandler? Resolve(string fileExtension);
    ICymevexMediaHandler? Resolve(ICymevexAsset cymevexAsset);
    ICymevexMediaHandler? ResolveByMediaType(string mediaType);
}
