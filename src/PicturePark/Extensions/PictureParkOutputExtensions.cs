/*
 * Builds the add-on's asset record from a PicturePark content selection or asset plus an output
 * content pair. The download content supplies the content id, URL, file name, extension, size,
 * dimensions and hash. The preview content is optional, so its URL and extension fall back to
 * empty strings and its dimensions to 0. Json holds the source as an asset record, the form that
 * ToAsset reads back, serialized with the caller's options, and the source's audit modification
 * date becomes ModifiedDate.
 */
using System.Text.Json;
using Cymevex.ContentPlatform.Plugins.Optimizely.Models;
using PicturePark.Common.Serializers.SourceGenerators.Metadata;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.PicturePark.Extensions;

internal static class PictureParkOutputExtensions
{
    /// <summary>
    /// The output content, its download content and that content's Detail are dereferenced directly
    /// and must be present. Only the preview values and the download URL, file name and extension
    /// tolerate null.
    /// </summary>
    public static ICymevexAsset ToCymevexAsset(this PictureParkContentSelection pictureParkAsset, PictureParkOutputContent outputContent, JsonSerializerOptions jsonSerializerOptions)
    {
        return new CymevexAsset
        {
            Id = pictureParkAsset.Id,
            ContentId = outputContent.DownloadContent.ContentId,
            Url = outputContent.DownloadContent.ViewUrl ?? string.Empty,
            PreviewUrl = outputContent.PreviewContent?.ViewUrl ?? string.Empty,
            FileName = outputContent.DownloadContent.Detail.OriginalFileName ?? string.Empty,
            FileExtension = outputContent.DownloadContent.Detail.FileExtension ?? string.Empty,
            PreviewFileExtension = outputContent.PreviewContent?.Detail.FileExtension ?? string.Empty,
            FileSize = outputContent.DownloadContent.Detail.FileSizeInBytes,
            Width = outputContent.DownloadContent.Detail.Width,
            Height = outputContent.DownloadContent.Detail.Height,
            PreviewWidth = outputContent.PreviewContent?.Detail.Width ?? 0,
            PreviewHeight = outputContent.PreviewContent?.Detail.Height ?? 0,
            Hash = outputContent.DownloadContent.Detail.Sha1Hash,
            ModifiedDate = pictureParkAsset?.Audit?.ModificationDate,
            Json = JsonSerializer.Serialize(new PictureParkAsset { Id = pictureParkAsset.Id, Audit = pictureParkAsset.Audit, ContentSelections = new[] { pictureParkAsset } }, jsonSerializerOptions)
        };
    }

    /// <summary>
    /// Same mapping as the overload above, but it reads Id, Audit and Json from a PictureParkAsset
    /// instead of a content selection.
    /// </summary>
    public static ICymevexAsset ToCymevexAsset(this PictureParkAsset? pictureParkAsset, PictureParkOutputContent outputContent, JsonSerializerOptions jsonSerializerOptions)
    {
        return new CymevexAsset
        {
            Id = pictureParkAsset.Id,
            ContentId = outputContent.DownloadContent.ContentId,
            Url = outputContent.DownloadContent.ViewUrl ?? string.Empty,
            PreviewUrl = outputContent.PreviewContent?.ViewUrl ?? string.Empty,
            FileName = outputContent.DownloadContent.Detail.OriginalFileName ?? string.Empty,
            FileExtension = outputContent.DownloadContent.Detail.FileExtension ?? string.Empty,
            PreviewFileExtension = outputContent.PreviewContent?.Detail.FileExtension ?? string.Empty,
            FileSize = outputContent.DownloadContent.Detail.FileSizeInBytes,
            Width = outputContent.DownloadContent.Detail.Width,
            Height = outputContent.DownloadContent.Detail.Height,
            PreviewWidth = outputContent.PreviewContent?.Detail.Width ?? 0,
            PreviewHeight = outputContent.PreviewContent?.Detail.Height ?? 0,
            Hash = outputContent.DownloadContent.Detail.Sha1Hash,
            ModifiedDate = pictureParkAsset?.Audit?.ModificationDate,
            Json = JsonSerializer.Serialize(pictureParkAsset, jsonSerializerOptions)
        };
    }
}
