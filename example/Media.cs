// The example site's media types that hold assets imported from the DAM.
using Cymevex.ContentPlatform.Plugins.Optimizely.Media;
using EPiServer.Core;
using EPiServer.Framework.DataAnnotations;

namespace Example;

/// <summary>
/// ContentMediaResolver matches these extensions to this type, ignoring case.
/// PictureParkContentResolver accepts a DAM output only when some media type lists the output's
/// file extension, so an extension missing from every descriptor keeps such outputs from being
/// imported.
/// </summary>
[MediaDescriptor(ExtensionString = "png,jpg,jpeg")]
public class ImageFile : ImageData, ICymevexMedia
{
    public string CymevexUrl { get; set; }
    public string CymevexPreviewUrl { get; set; }
    public string CymevexJson { get; set; }
    public string CymevexContentHash { get; set; }
    public string CymevexAltText { get; set; }
    public string Description { get; set; }
}

/// <summary>
/// This type has the same properties as ImageFile; only the base class and the mp4 extension
/// differ.
/// </summary>
[MediaDescriptor(ExtensionString = "mp4")]
public class VideoFile : VideoData, ICymevexMedia
{
    public string CymevexUrl { get; set; }
    public string CymevexPreviewUrl { get; set; }
    public string CymevexJson { get; set; }
    public string CymevexContentHash { get; set; }
    public string CymevexAltText { get; set; }
    public string Description { get; set; }
}

/// <summary>
/// Pdf files are stored as this plain MediaData type.
/// </summary>
[MediaDescriptor(ExtensionString = "pdf")]
public class DocumentFile : MediaData, ICymevexMedia
{
    public string CymevexUrl { get; set; }
    public string CymevexPreviewUrl { get; set; }
    public string CymevexJson { get; set; }
    public string CymevexContentHash { get; set; }
    public string CymevexAltText { get; set; }
    public string Description { get; set; }
}
