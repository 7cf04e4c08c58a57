/*
 * Copies an asset's metadata onto a media item, following the given string-to-string property
 * mappings.
 */
using Cymevex.ContentPlatform.Plugins.Optimizely.Models;
using EPiServer.Core;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Metadata;

public interface IMetadataSynchronizer
{
    Task SyncMetadataAsync(MediaData mediaData, ICymevexAsset asset, Dictionary<string, string> metadataPropertyMappings);
}
