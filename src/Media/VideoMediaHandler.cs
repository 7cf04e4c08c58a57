/*
 * Handles library videos. Their download URL is the asset URL as stored, with no width or other
 * transformation applied.
 */
using Cymevex.ContentPlatform.Plugins.Optimizely.Metadata;
using Cymevex.ContentPlatform.Plugins.Optimizely.Models;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Media
{
    public class VideoMediaHandler : MediaHandlerBase
    {
        public override string MediaType => "Video";

        public VideoMediaHandler(IMetadataSynchronizer metadataSynchronizer) : base(metadataSynchronizer)
        {
        }

        public override string GetAssetUrl(ICymevexAsset asset)
        {
            return asset.Url;
        }
    }
}
