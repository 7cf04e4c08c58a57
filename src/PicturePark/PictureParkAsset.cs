/*
 * Models one asset record from the asset library's API for System.Text.Json, binding each property
 * to a fixed JSON name and reading OutputAccess by enum name. The constructor gives Id and both
 * content lists empty defaults, which remain when the JSON omits those fields. ToJson writes the
 * record back out using the same names.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using PicturePark.Common.Serializers.SourceGenerators.Metadata;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.PicturePark;

/// <summary>
/// Picturepark Asset Object - Used to parse response and facilitate controllers
/// </summary>
public record PictureParkAsset
{
	/// <summary>
	/// Assetid
	/// </summary>
	[JsonPropertyName("id")]
	public string Id { get; init; }

	[JsonPropertyName("name")]
	public string Name { get; init; }

	/// <summary>
	/// UserInformation of uploader
	/// </summary>
	[JsonPropertyName("creator")]
	public PictureParkCreator? Creator { get; init; }

	[JsonPropertyName("audit")]
	public PictureParkAudit? Audit { get; init; }

	[JsonPropertyName("activity")]
	public Activity? Activity { get; init; }

	[JsonPropertyName("contentSelections")]
	public ICollection<PictureParkContentSelection> ContentSelections { get; init; }

	[JsonPropertyName("contents")]
	public ICollection<PictureParkContent> Contents { get; init; }

	[JsonPropertyName("layerSchemaIds")]
	public ICollection<string> LayerSchemaIds { get; init; }

	[JsonPropertyName("data")]
	public PictureParkData? Data { get; init; }

	/// <summary>
	/// Null when the JSON omits the field or sends null.
	/// </summary>
	[JsonPropertyName("expirationDate")]
	public DateTime? ExpirationDate { get; init; }

	[JsonPropertyName("expired")]
	public bool Expired { get; init; }

	/// <summary>
	/// Read and written by enum member name; a name that matches no member makes deserialization
	/// throw.
	/// </summary>
	[JsonPropertyName("outputAccess")]
	[JsonConverter(typeof(JsonStringEnumConverter))]
	public PictureParkOutputAccess OutputAccess { get; init; }

	/// <summary>
	/// Used to GET Next Page.
	/// </summary>
	[JsonPropertyName("pageToken")]
	public string PageToken { get; init; }

	/// <summary>
	///Number of assets in the content list.
	///Only populated when “contentDetail”: “MetadataWithCount” is set.
	/// </summary>
	[JsonPropertyName("contentCount")]
	public int ContentCount { get; init; }

	/// <summary>
	/// The serializer calls this constructor before setting the init properties. Name, PageToken
	/// and LayerSchemaIds get no default and stay null when they are absent.
	/// </summary>
	public PictureParkAsset()
	{
		Id = string.Empty;
		ContentSelections = new List<PictureParkContentSelection>();
		Contents = new List<PictureParkContent>();
	}

	public string? ToJson(System.Text.Json.JsonSerializerOptions? options = null)
	{
		return System.Text.Json.JsonSerializer.Serialize(this, options);
	}
}
