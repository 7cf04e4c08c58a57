using System;
using System.ComponentModel;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Property;

/// <summary>
/// Configure Cymevex default behavior
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class CymevexConfigurationAttribute : Attribute
{
	/// <summary>
	/// Additional querystring appended to CDN imageurl import into XHtmlString (TinyMCE) eg width=100&height=300&format=webp&quality=75.
	/// </summary>
	[Description("Additional querystring appended to CDN imageurl import into XHtmlString (TinyMCE) eg width=100&height=300&format=webp&quality=75.")]
	public string? QueryParameters { get; set; }

	/// <summary>
	/// If you want to turn off default Optimizely Media Selector, default is false.
	/// </summary>
	[Description("If you want to turn off default Optimizely Media Selector, default is false.")]
	public bool DisableDefaultMediaSelector { get; set; }

	/// <summary>
	/// Default Imagewidth imported into XHtmlString (TinyMCE).
	/// </summary>
	[Description("Default Imagewidth imported into XHtmlString (TinyMCE).")]
	public int ImageWidth { get; set; }
}
