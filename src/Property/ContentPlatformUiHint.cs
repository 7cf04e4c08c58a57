/*
 * UI hint names for the editing interface, one pair per media kind: the plain name for a
 * content-reference property and the Url variant for a URL property, plus one for rich text.
 */
namespace Cymevex.ContentPlatform.Plugins.Optimizely.Property
{
    public class ContentPlatformUiHint
    {
        public const string XhtmlString = "ContentPlatformXhtmlString";

        public const string Image = "ContentPlatformImage";
        public const string ImageUrl = "ContentPlatformImageUrl";

        public const string Pdf = "ContentPlatformPdf";
        public const string PdfUrl = "ContentPlatformPdfUrl";

        public const string Video = "ContentPlatformVideo";
        public const string VideoUrl = "ContentPlatformVideoUrl";

        public const string Media = "ContentPlatformMedia";
        public const string MediaUrl = "ContentPlatformMediaUrl";
    }
}
