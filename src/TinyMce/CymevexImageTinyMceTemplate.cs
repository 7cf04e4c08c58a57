/*
 * Renders the HTML that TinyMCE inserts for a selected image asset. The width comes from the
 * editor request, a positive per-property attribute width or the configured default, falling back
 * to 1000. Property-level query parameters, when present, are passed through instead of the
 * attribute width. Anything that does not load as Cymevex media yields a plain message string
 * rather than markup.
 */
using EPiServer;
using EPiServer.Core;
using Cymevex.ContentPlatform.Plugins.Optimizely.Configuration;
using Cymevex.ContentPlatform.Plugins.Optimizely.Extensions;
using Cymevex.ContentPlatform.Plugins.Optimizely.Media;
using Cymevex.ContentPlatform.Plugins.Optimizely.Models.Requests;
using Cymevex.ContentPlatform.Plugins.Optimizely.Property;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.TinyMce;

public class CymevexImageTinyMceTemplate: ICymevexTinyMceTemplate
{
    private readonly IContentLoader _contentLoader;
    private readonly CymevexOptions _cymevexOptions;
    public string MediaType => "Image";

    public CymevexImageTinyMceTemplate(IContentLoader contentLoader, ICymevexOptionsManager cymevexOptionsManager)
    {
        _contentLoader = contentLoader;
        _cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
    }
    public string GetHtml(ContentReference mediaContentReference, FrontEndProperties frontEndProperties)
    {
        if(_contentLoader.TryGet<MediaData>(mediaContentReference, out var mediaData)
            && mediaData is ICymevexMedia cymevexMedia)
        {
            string? queryParameters = null;
            var imageWidth = frontEndProperties?.ImageWidth;

            // Property attributes apply only when the request names a property and its content
            // reference parses and loads. Otherwise only the request width and the defaults are
            // used.
            if (frontEndProperties != null
                && !string.IsNullOrEmpty(frontEndProperties.PropertyName)
                && ContentReference.TryParse(frontEndProperties.ContentReferenceId, out var contentReference)
                && _contentLoader.TryGet<IContent>(contentReference, out var content))
            {
                var cymevexConfiguration = CymevexAttributeHelper.GetPropertyAttributes(content, frontEndProperties.PropertyName);
                if (cymevexConfiguration != null)
                {
                    // Non-empty QueryParameters take precedence: the attribute width is then
                    // ignored and the request width is kept.
                    if (!string.IsNullOrEmpty(cymevexConfiguration.QueryParameters))
                    {
                        queryParameters = cymevexConfiguration.QueryParameters;
                    }
                    else if (cymevexConfiguration.ImageWidth > 0)
                    {
                        imageWidth = cymevexConfiguration.ImageWidth;
                    }
                }
            }

            // Example: with a request width of 0, no attribute width and DefaultTinyMceImageWidth
            // of 0, the width is 1000. A null request width also counts as not positive.
            imageWidth = imageWidth > 0 ? imageWidth : (_cymevexOptions.DefaultTinyMceImageWidth > 0 ? _cymevexOptions.DefaultTinyMceImageWidth : 1000);

            // Alt text falls back to the content name when the asset has none.
            var html = cymevexMedia.CymevexImage(new
            {
                Attributes = new
                {
                    alt = string.IsNullOrEmpty(cymevexMedia.CymevexAltText) ? mediaData.Name : cymevexMedia.CymevexAltText
                },
                MediaOptions = new
                {
                    Width = imageWidth,
                    UseCdnUrl = _cymevexOptions.UseImageCdnUrlInTinyMce
                },
                QueryParameters = queryParameters
            }, false);
            return html.ToString();
        }

        return "The selected media is not Cymevex media.";
    }
}
