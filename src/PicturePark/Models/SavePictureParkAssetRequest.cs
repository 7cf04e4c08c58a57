/*
 * Request body that pairs an asset record with one output and optional front-end properties, each
 * under an explicit camelCase JSON name.
 */
using System.Text.Json.Serialization;
using Cymevex.ContentPlatform.Plugins.Optimizely.Models;
using Cymevex.ContentPlatform.Plugins.Optimizely.Models.Requests;
using PicturePark.Common.Serializers.SourceGenerators.Metadata;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.PicturePark.Models;

public record SavePictureParkAssetRequest
{
    [JsonPropertyName("asset")]
    public PictureParkAsset Asset { get; init; } = new PictureParkAsset();

    /// <summary>
    /// Output starts as null, so the deserializer or the caller must supply it, whereas Asset
    /// defaults to an empty instance.
    /// </summary>
    [JsonPropertyName("output")]
    public PictureParkOutput Output { get; init; } = null!;

    [JsonPropertyName("frontEndProperties")]
    public FrontEndProperties? FrontEndProperties { get; init; }
}
