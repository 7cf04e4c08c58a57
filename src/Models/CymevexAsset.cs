/*
 * Immutable record describing one library asset: its identifiers, download and preview URLs, file
 * name and extensions, dimensions, hash, raw JSON and modification time. The parameterless
 * constructor sets every string except Hash to empty and sets ModifiedDate to the local current
 * time, so Hash and FileSize stay null unless an initializer supplies them.
 */
using EPiServer.DataAnnotations;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Models
{
    public record CymevexAsset : ICymevexAsset
    {
        public string Id { get; init; }
        public string ContentId { get; init; }
        public string Url { get; init; }
        public string PreviewUrl { get; init; }
        public string FileName { get; init; }
        public string FileExtension { get; init; }
        public string PreviewFileExtension { get; init; }
        public long? FileSize { get; init; }
        public int Width { get; init; }
        public int Height { get; init; }
        public int PreviewWidth { get; init; }
        public int PreviewHeight { get; init; }
        public string Hash { get; init; }
        public string Json { get; init; }
        public DateTime? ModifiedDate { get; init; }

        public CymevexAsset()
        {
            Id = string.Empty;
            ContentId = string.Empty;
            Url = string.Empty;
            PreviewUrl = string.Empty;
            FileName = string.Empty;
            FileExtension = string.Empty;
            PreviewFileExtension = string.Empty;
            Json = string.Empty;
            ModifiedDate = DateTime.Now;
        }
    }
}
