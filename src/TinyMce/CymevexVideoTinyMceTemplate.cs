/*
 * Renders the HTML inserted into TinyMCE for a selected video asset. Query parameters come from
 * the edited property's attributes when the request identifies a loadable content item and
 * property. The CDN URL is always used, unlike the image and PDF templates, which read
 * UseImageCdnUrlInTinyMce.
 */
using EPiServer;
using EPiServer.Core;
using Cymevex.ContentPlatform.Plugins.Optimizely.Extensions;
using Cymevex.ContentPlatform.Plugins.Optimizely.Media;
using Cymevex.ContentPlatform.Plugins.Optimizely.Models.Requests;
using Cymevex.ContentPlatform.Plugins.Optimizely.Property;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.TinyMce;

public class CymevexVideoTinyMceTemplate: ICymevexTinyMceTemplate
{
    private readonly IContentLoader _contentLoader;
    public string MediaType => "Video";

    public CymevexVideoTinyMceTemplate(IContentLoader contentLoader)
    {
        _contentLoader = contentLoader;
    }

    public string GetHtml(ContentReference mediaContentReference, FrontEndProperties frontEndProperties)
    {
        if (_contentLoader.TryGet<MediaData>(mediaContentReference, out var mediaData)
            && mediaData is ICymevexMedia cymevexMedia)
        {
            string? queryParameters = null;

            if (frontEndProperties != null
                && !string.IsNullOrEmpty(frontEndProperties.PropertyName)
                && ContentReference.TryParse(frontEndProperties.ContentReferenceId, out var contentReference)
                && _contentLoader.TryGet<IContent>(contentReference, out var content))
            {
                // A null configuration or empty QueryParameters leaves queryParameters null.
                var cymevexConfiguration = CymevexAttributeHelper.GetPropertyAttributes(content, frontEndProperties.PropertyName);

                if (cymevexConfiguration != null && !string.IsNullOrEmpty(cymevexConfiguration.QueryParameters))
                {
                    queryParameters = cymevexConfiguration.QueryParameters;
                }
            }

            // The first object carries media options and query parameters. The second carries
            // element attributes, with alt text falling back to the content name when the asset
            // has none.
            var html = cymevexMedia.CymevexVideo(new
            {
                MediaOptions = new
                {
                    UseCdnUrl = true
                },
                QueryParameters = queryParameters
            }, new
            {
                alt = string.IsNullOrEmpty(cymevexMedia.CymevexAltText) ? mediaData.Name : cymevexMedia.CymevexAltText,
            }, null, false);
            return html.ToString();
        }

        // Same fallback as the other templates: plain text rather than markup when the media
        // cannot be loaded as Cymevex media.
        return "The selected media is not Cymevex media.";
    }
}
