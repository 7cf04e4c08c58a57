/*
 * Shared base for media handlers. Subclasses supply the media type name and the URL rule. The base
 * holds the metadata synchronizer and options that are assigned once, and uses those options'
 * property mappings when it syncs metadata.
 */
using EPiServer.Core;
using Cymevex.ContentPlatform.Plugins.Optimizely.Configuration;
using Cymevex.ContentPlatform.Plugins.Optimizely.Metadata;
using Cymevex.ContentPlatform.Plugins.Optimizely.Models;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Media
{
    public abstract class MediaHandlerBase : ICymevexMediaHandler
    {
        protected readonly IMetadataSynchronizer MetadataSynchronizer;

        public abstract string MediaType { get; }
        public abstract string GetAssetUrl(ICymevexAsset asset);
        /// <summary>
        /// Only SetMediaTypeOptionsIfNull can set this; the resolver calls it while building its
        /// extension index.
        /// </summary>
        public CymevexMediaTypeOptions? MediaTypeOptions { get; private set; }

        protected MediaHandlerBase(IMetadataSynchronizer metadataSynchronizer)
        {
            MetadataSynchronizer = metadataSynchronizer;
        }

        public Task SyncMetadataAsync(MediaData mediaData, ICymevexAsset asset)
        {
            // Without options the mappings argument is null, and the synchronizer decides what
            // that means.
            return MetadataSynchronizer.SyncMetadataAsync(mediaData, asset, MediaTypeOptions?.MetadataPropertyMappings);
        }

        public void SetMediaTypeOptionsIfNull(CymevexMediaTypeOptions cymevexMediaTypeOptions)
        {
            // The first call wins; later calls with other options have no effect.
            MediaTypeOptions ??= cymevexMediaTypeOptions;
        }
    }
}
