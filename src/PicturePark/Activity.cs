/*
 * Holds the creation and modification timestamps for PictureParkAsset.Activity; JSON binds them by
 * their exact property names.
 */
namespace Cymevex.ContentPlatform.Plugins.Optimizely.PicturePark;

public class Activity
{
	/// <summary>
	/// creation date
	/// </summary>
	public System.DateTime creationDate { get; set; }

	/// <summary>
	/// modified date
	/// </summary>
	public System.DateTime modificationDate { get; set; }
}
