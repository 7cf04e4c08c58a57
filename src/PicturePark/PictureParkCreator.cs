using System.Text.Json.Serialization;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.PicturePark;

/// <summary>
/// Creator for PictureParkAsset
/// </summary>
public record PictureParkCreator
{
	/// <summary>
	/// Display name of the creator
	/// </summary>
	[JsonPropertyName("displayName")]
	public string DisplayName { get; init; }

	/// <summary>
	/// Md5 hash of mail adress used in Profile User data.
	/// </summary>
	[JsonPropertyName("emailHash")]
	public string EmailHash { get; init; }
}
