/*
 * Renders the HTML inserted into TinyMCE for a selected PDF asset. Only query parameters from the
 * edited property's attributes are taken from the request context. There is no width handling, and
 * the CDN choice follows UseImageCdnUrlInTinyMce. Missing or non-Cymevex media yields a plain
 * message instead of markup.
 */
using EPiServer;
using EPiServer.Core;
using Cymevex.ContentPlatform.Plugins.Optimizely.Configuration;
using Cymevex.ContentPlatform.Plugins.Optimizely.Extensions;
using Cymevex.ContentPlatform.Plugins.Optimizely.Media;
using Cymevex.ContentPlatform.Plugins.Optimizely.Models.Requests;
using Cymevex.ContentPlatform.Plugins.Optimizely.Property;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.TinyMce;

public class CymevexPdfTinyMceTemplate : ICymevexTinyMceTemplate
{
    private readonly IContentLoader _contentLoader;
    private readonly CymevexOptions _cymevexOptions;
    public string MediaType => "Pdf";

    public CymevexPdfTinyMceTemplate(IContentLoader contentLoader, ICymevexOptionsManager cymevexOptionsManager)
    {
        _contentLoader = contentLoader;
        _cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
    }

    public string GetHtml(ContentReference mediaContentReference, FrontEndProperties frontEndProperties)
    {
        if (_contentLoader.TryGet<MediaData>(mediaContentReference, out var mediaData)
            && mediaData is ICymevexMedia cymevexMedia)
        {
            string? queryParameters = null;

            // Same gate as the image template: the request must name a property whose content
            // reference parses and loads. Otherwise the media is rendered without query
            // parameters.
            if (frontEndProperties != null
                && !string.IsNullOrEmpty(frontEndProperties.PropertyName)
                && ContentReference.TryParse(frontEndProperties.ContentReferenceId, out var contentReference)
                && _contentLoader.TryGet<IContent>(contentReference, out var content))
            {
                var cymevexConfiguration = CymevexAttributeHelper.GetPropertyAttributes(content, frontEndProperties.PropertyName);
                if (cymevexConfiguration != null && !string.IsNullOrEmpty(cymevexConfiguration.QueryParameters))
                {
                    queryParameters = cymevexConfiguration.QueryParameters;
                }
            }

            // Empty or absent attribute query parameters leave QueryParameters null here.
            var html = cymevexMedia.CymevexMedia(new
            {
                QueryParameters = queryParameters,
                MediaOptions = new
                {
                    UseCdnUrl = _cymevexOptions.UseImageCdnUrlInTinyMce
                }
            }, false);
            return html.ToString();
        }

        // This is returned as text, so the editor inserts the message when the reference does not
        // load or is not ICymevexMedia.
        return "The selected media is not Cymevex media.";
    }
}
