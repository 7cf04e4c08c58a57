/*
 * An imported DAM asset as the plugin reads it: its identifiers, download and preview URLs, file
 * details, both renditions' sizes, hash, raw JSON and modification date.
 */
namespace Cymevex.ContentPlatform.Plugins.Optimizely.Models;

public interface ICymevexAsset
{
    string Id { get; }
    string ContentId { get; }
    string Url { get; }
    string PreviewUrl { get; }
    string FileName { get; }
    string FileExtension { get; }
    string PreviewFileExtension { get; }
    long? FileSize { get; }
    int Width { get; }
    int Height { get; }
    int PreviewWidth { get; }
    int PreviewHeight { get; }
    string Hash { get; }
    string Json { get; }
    DateTime? ModifiedDate { get; }
}
