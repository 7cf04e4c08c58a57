/*
 * Handles library PDFs. Their download URL is the asset URL, returned unchanged.
 */
using Cymevex.ContentPlatform.Plugins.Optimizely.Metadata;
using Cymevex.ContentPlatform.Plugins.Optimizely.Models;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Media
{
    public class PdfMediaHandler : MediaHandlerBase
    {
        public override string MediaType => "Pdf";

        public PdfMediaHandler(IMetadataSynchronizer metadataSynchronizer) : base(metadataSynchronizer)
        {
        }

        /// <summary>
        /// Unlike images, no width or other transformation is applied.
        /// </summary>
        public override string GetAssetUrl(ICymevexAsset asset)
        {
            return asset.Url;
        }
    }
}
