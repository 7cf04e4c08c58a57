/*
 * Produces the download URL for library images from the asset URL, passing along the preferred
 * width from this handler's media type options.
 */
using Cymevex.ContentPlatform.Plugins.Optimizely.Assets;
using Cymevex.ContentPlatform.Plugins.Optimizely.Metadata;
using Cymevex.ContentPlatform.Plugins.Optimizely.Models;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Media
{
    public class ImageMediaHandler : MediaHandlerBase
    {
        private readonly IImageUrlResolver _imageUrlResolver;

        public override string MediaType => "Image";

        public ImageMediaHandler(IImageUrlResolver imageUrlResolver, IMetadataSynchronizer metadataSynchronizer) : base(metadataSynchronizer)
        {
            _imageUrlResolver = imageUrlResolver;
        }

        public override string GetAssetUrl(ICymevexAsset asset)
        {
            // The width is null until the resolver has assigned options to this handler.
            return _imageUrlResolver.GetUrl(asset.Url, MediaTypeOptions?.PreferredDownloadWidth);
        }
    }
}
