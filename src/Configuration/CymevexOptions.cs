using System;
using System.Collections.Generic;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Configuration;

/// <summary>
/// Commerce specific options record derived from base<see cref="CymevexOptions"/>
/// </summary>
public record CymevexCommerceOptions : CymevexOptions
{
    /// <summary>
    /// Property to stop Editor Descriptors overwriting any Commerce Editor specific details
    /// </summary>
    public bool PreventCommerceEditorIntegration { get; init; } = false;
}

/// <summary>
/// Knows about the Cymevex options for the whole Optimizely installation.
/// </summary>
public record CymevexOptionsBase
{
    /// <summary>
    /// The root folder id to start searching for images in Optimizely Pictures (e.g. 2303)
    /// </summary>
    public int RootFolderId { get; init; }

    /// <summary>
    /// Configured media types, can be empty
    /// </summary>
    public List<CymevexMediaTypeOptions> MediaTypes { get; init; } = new();
}

/// <summary>
/// Knows about the Cymevex options for a single Cymevex site.
/// </summary>
public record CymevexOptions : CymevexOptionsBase
{
    /// <summary>
    /// Read <see cref="CymevexOptions"/> from appsettings with this key
    /// </summary>
    public const string ConfigurationSectionName = "ContentPlatform";

    /// <summary>
    /// The base URL for the delivery of images.
    /// </summary>
    public string BaseCdnUrl { get; init; } = string.Empty;

    /// <summary>
    /// A flag which indicates whether the Optimizely media-picker ribbon button can link to images other than those pulled from Cymevex.
    /// </summary>
    public bool EnableOnAllMedia { get; init; } = true;

    /// <summary>
    /// A flag which indicates if the Asset selector will not be shown
    /// </summary>
    public bool DisableAssetPane { get; init; }

    /// <summary>
    /// A flag which indicates if the default browse for file in Optimizely will not be shown
    /// </summary>
    public bool DisableDefaultMediaSelector { get; init; }

    /// <summary>
    /// The default width of an embedded image in TinyMCE
    /// </summary>
    public int DefaultTinyMceImageWidth { get; init; }

    /// <summary>
    /// A flag which indicates whether the image path to insert into the TinyMce editor is the Image CDN URL or not.
    /// </summary>
    public bool UseImageCdnUrlInTinyMce { get; init; }

    /// <summary>
    /// Allows manual updating of Optimizely image metadata changes with Cymevex
    /// With this setting to true, this will happen automatically on refreshing the Optimizely image details page
    /// </summary>
    public bool EnableMetadataSynchronization { get; init; }

    public ApiOptions Api { get; init; }

    public List<CymevexSiteOptions> Sites { get; init; }

    /// <summary>
    /// Create a CymevexOptions object from CymevexSiteOptions
    /// </summary>
    /// <param name="cymevexSiteOptions"><see cref="CymevexSiteOptions"/> instance</param>
    public CymevexOptions FromSiteOptions(CymevexSiteOptions cymevexSiteOptions) => new()
    {
        BaseCdnUrl = this.BaseCdnUrl,
        RootFolderId = cymevexSiteOptions.RootFolderId,
        EnableOnAllMedia = this.EnableOnAllMedia,
        DisableAssetPane = this.DisableAssetPane,
        DisableDefaultMediaSelector = this.DisableDefaultMediaSelector,
        DefaultTinyMceImageWidth = this.DefaultTinyMceImageWidth,
        UseImageCdnUrlInTinyMce = this.UseImageCdnUrlInTinyMce,
        EnableMetadataSynchronization = this.EnableMetadataSynchronization,
        Api = this.Api,
        MediaTypes = cymevexSiteOptions.MediaTypes
    };
}

public record CymevexSiteOptions : CymevexOptionsBase
{
    public Guid SiteId { get; init; }
}

/// <summary>
/// Knows about the Cymevex options for a single media type.
/// </summary>
// ReSharper disable InconsistentNaming
public record CymevexMediaTypeOptions
{
    /// <summary>
    /// Name of the Media Type
    /// </summary>
    public string Name { get; init; } = string.Empty;

    /// <summary>
    /// Allowed file extensions, comma separated
    /// </summary> 
    public string FileExtensions { get; init; } = string.Empty;

    /// <summary>
    /// The width of the media content output saved to the picturepark Optimizely media (e.g. 1920)
    /// </summary>
    public int? PreferredDownloadWidth { get; init; }

    /// <summary>
    /// The variant used by 'Download this image' option(e.g. Original)
    /// </summary>
    public string DownloadContentSelectionName { get; init; } = "Original";

    /// <summary>
    /// The variant used by editors and integration (e.g. Preview) 
    /// </summary>
    public string PreviewContentSelectionName { get; init; } = "Preview";

    /// <summary>
    /// Get file extension as IEnumerable
    /// </summary>
    public IEnumerable<string> AllowedFileExtensions => FileExtensions.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>
    /// Optimizely specific metadata mappings
    /// </summary>
    public Dictionary<string, string> MetadataPropertyMappings { get; set; }
}
// ReSharper restore InconsistentNaming
