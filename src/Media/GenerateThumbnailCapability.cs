/*
 * Decides whether the CMS may offer thumbnail generation for a content item. Images qualify when
 * they have binary data, are not served by an external content provider and are not SVG files.
 * Library media qualify when they already have a thumbnail and a handler is resolved for the
 * extension of their name. Anything else is refused.
 */
using EPiServer.Cms.Shell.UI.Rest.Capabilities;
using EPiServer.Core;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Media
{
    public class GenerateThumbnailCapability : IContentCapability
    {

        private readonly ICymevexMediaHandlerResolver _cymevexMediaHandlerResolver;
        private readonly string[] _ignoredExtensions = { ".svg" };

        public string Key => "generateThumbnail";
        public int SortOrder => 10;

        public GenerateThumbnailCapability(ICymevexMediaHandlerResolver cymevexMediaHandlerResolver)
        {
            _cymevexMediaHandlerResolver = cymevexMediaHandlerResolver;
        }

        public bool IsCapable(IContent content)
        {
            // An item that is both ImageData and library media is decided here only, because this
            // branch always returns.
            if (content is ImageData imageData)
            {
                if (imageData.BinaryData == null || imageData.ContentLink.IsExternalProvider)
                {
                    return false;
                }

                var fileExtension = Path.GetExtension(imageData.Name);
                // Path.GetExtension keeps the leading dot, and the comparison ignores case, so
                // "logo.SVG" gives ".SVG", matches ".svg" and is refused.
                return !_ignoredExtensions.Any(ignoredExtension => string.Equals(ignoredExtension, fileExtension, StringComparison.OrdinalIgnoreCase));
            }

            if (content is MediaData mediaData && mediaData is ICymevexMedia cymevexMedia)
            {
                if (mediaData.Thumbnail == null)
                {
                    return false;
                }
                var extension = Path.GetExtension(cymevexMedia.Name);
                // The extension passed in includes the dot, so it is found only when the
                // configured extensions are written with a dot.
                var foundHandler = _cymevexMediaHandlerResolver.Resolve(extension);
                if (foundHandler != null)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
