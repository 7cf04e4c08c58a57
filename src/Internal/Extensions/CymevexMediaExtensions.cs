/*
 * Copies asset data onto an imported media item.
 */
using Cymevex.ContentPlatform.Plugins.Optimizely.Media;
using Cymevex.ContentPlatform.Plugins.Optimizely.Models;

#nullable enable

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Internal.Extensions;

internal static class CymevexMediaExtensions
{
    /// <summary>
    /// Overwrites the media's URL, preview URL, JSON and content hash with the asset's values. It
    /// only sets properties, so a caller that wants the change kept must still save the content.
    /// </summary>
    internal static void AssignDataFromAsset(this ICymevexMedia media, ICymevexAsset asset)
    {
        media.CymevexUrl = asset.Url;
        media.CymevexPreviewUrl = asset.PreviewUrl;
        media.CymevexJson = asset.Json;
        media.CymevexContentHash = asset.Hash;
    }
}
