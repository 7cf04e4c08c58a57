/*
 * Request data from the editor front end: the target content reference, the property name, an
 * optional image width and a TinyMCE flag.
 */
namespace Cymevex.ContentPlatform.Plugins.Optimizely.Models.Requests
{
    public record FrontEndProperties
    {
        public string ContentReferenceId { get; init; }
        public string PropertyName { get; init; }
        public int? ImageWidth { get; init; }
        public bool IsTinyMce { get; init; }

        public FrontEndProperties()
        {
            ContentReferenceId = string.Empty;
        }
    }
}
