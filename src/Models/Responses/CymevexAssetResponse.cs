/*
 * Result of an asset operation, giving the content id, URL, HTML and an Updated flag.
 */
namespace Cymevex.ContentPlatform.Plugins.Optimizely.Models.Responses
{
    public record CymevexAssetResponse
    {
        public bool Updated { get; set; }
        public int ContentId { get; init; }
        public string Url { get; init; }
        public string Html { get; init; }

        /// <summary>
        /// Only Url is defaulted to empty, so Html stays null unless it is set.
        /// </summary>
        public CymevexAssetResponse()
        {
            Url = string.Empty;
        }
    }
}
