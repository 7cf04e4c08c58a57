/*
 * Picks, for each configured media type in turn, the output named by its
 * DownloadContentSelectionName whose file extension the media type allows and the CMS can store,
 * and the output of the same content named by its PreviewContentSelectionName.
 */
using Cymevex.ContentPlatform.Plugins.Optimizely.Configuration;
using EPiServer.Core;
using EPiServer.Core.Internal;
using PicturePark.Common.Serializers.SourceGenerators.Metadata;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.PicturePark;

public interface IPictureParkContentResolver
{
    PictureParkOutputContent? Resolve(PictureParkAsset asset);
    PictureParkOutputContent? Resolve(PictureParkAsset asset, PictureParkOutput? output);
}

public class PictureParkContentResolver : IPictureParkContentResolver
{
    private readonly CymevexOptions _cymevexOptions;
    private readonly ContentMediaResolver _contentMediaResolver;

    public PictureParkContentResolver(ICymevexOptionsManager cymevexOptionsManager, ContentMediaResolver contentMediaResolver)
    {
        _cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
        _contentMediaResolver = contentMediaResolver;
    }

    public PictureParkOutputContent? Resolve(PictureParkAsset asset) => Resolve(asset, null);

    /// <summary>
    /// With an output, only that output is tried as the download; without one, all outputs of the asset.
    /// </summary>
    public PictureParkOutputContent? Resolve(PictureParkAsset asset, PictureParkOutput? output)
    {
        var outputs = asset.ContentSelections.SelectMany(s => s.Outputs ?? new List<PictureParkOutput>()).ToList();
        var candidates = output is null ? outputs : new List<PictureParkOutput> { output };
        foreach (var mediaType in _cymevexOptions.MediaTypes)
        {
            var download = candidates.FirstOrDefault(o => o.OutputFormatId == mediaType.DownloadContentSelectionName && IsAccepted(mediaType, o));
            if (download is null)
            {
                continue;
            }

            return new PictureParkOutputContent
            {
                DownloadContent = download,
                PreviewContent = outputs.FirstOrDefault(o => o.OutputFormatId == mediaType.PreviewContentSelectionName && o.ContentId == download.ContentId)
            };
        }

        return null;
    }

    private bool IsAccepted(CymevexMediaTypeOptions mediaType, PictureParkOutput output)
    {
        var extension = output.Detail?.FileExtension;
        return !string.IsNullOrEmpty(extension)
            && mediaType.AllowedFileExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase)
            && _contentMediaResolver.ListAllMatching(extension).Any();
    }
}
