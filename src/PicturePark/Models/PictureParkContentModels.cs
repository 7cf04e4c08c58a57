/*
 * The DAM's content models as its API sends them: a content with its metadata, audit and outputs,
 * and an output with its file details and the URL it is downloaded from.
 */
using System.Text.Json.Serialization;

namespace PicturePark.Common.Serializers.SourceGenerators.Metadata;

public class PictureParkContentSelection
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("audit")]
    public PictureParkAudit? Audit { get; set; }

    /// <summary>
    /// The metadata as raw JSON, read by path in the metadata synchronization.
    /// </summary>
    [JsonPropertyName("metadata")]
    public object? Metadata { get; set; }

    [JsonPropertyName("outputs")]
    public ICollection<PictureParkOutput> Outputs { get; set; } = new List<PictureParkOutput>();
}

public class PictureParkAudit
{
    [JsonPropertyName("creationDate")]
    public DateTime CreationDate { get; set; }

    [JsonPropertyName("modificationDate")]
    public DateTime ModificationDate { get; set; }
}

public class PictureParkOutput
{
    [JsonPropertyName("contentId")]
    public string ContentId { get; set; }

    /// <summary>
    /// The variant's name, matched against the media type's content selection names.
    /// </summary>
    [JsonPropertyName("outputFormatId")]
    public string OutputFormatId { get; set; }

    [JsonPropertyName("viewUrl")]
    public string ViewUrl { get; set; }

    [JsonPropertyName("detail")]
    public PictureParkOutputDetail Detail { get; set; }
}

public class PictureParkOutputDetail
{
    [JsonPropertyName("width")]
    public int Width { get; set; }

    [JsonPropertyName("height")]
    public int Height { get; set; }

    [JsonPropertyName("fileExtension")]
    public string FileExtension { get; set; }

    [JsonPropertyName("fileSizeInBytes")]
    public long? FileSizeInBytes { get; set; }

    [JsonPropertyName("sha1Hash")]
    public string Sha1Hash { get; set; }

    [JsonPropertyName("originalFileName")]
    public string OriginalFileName { get; set; }
}

/// <summary>
/// The output to download and, when there is one, the output to build the preview from.
/// </summary>
public class PictureParkOutputContent
{
    public PictureParkOutput DownloadContent { get; init; }
    public PictureParkOutput? PreviewContent { get; init; }
}

public class PictureParkContent
{
    [JsonPropertyName("id")]
    public string Id { get; set; }
}

public class PictureParkData
{
}

public enum PictureParkOutputAccess
{
    Full,
    Preview,
    None
}
