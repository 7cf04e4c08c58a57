/*
 * Adds Cymevex values to the TinyMCE settings of rich-text fields. It is registered for every
 * XhtmlString property and again for the UI hint ContentPlatformXhtmlString, both placed last.
 * ModifyMetadata lets the base descriptor build the settings only when none exist yet. It then
 * writes the CDN base address and a per-property image width into that dictionary, taking the
 * width from GetConfiguration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Cms.TinyMce.Core;
using EPiServer.Core;
using EPiServer.Logging;
using EPiServer.ServiceLocation;
using EPiServer.Shell.ObjectEditing;
using Cymevex.ContentPlatform.Plugins.Optimizely.Configuration;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Property;

[EPiServer.Shell.ObjectEditing.EditorDescriptors.EditorDescriptorRegistration(
TargetType = typeof(XhtmlString),
EditorDescriptorBehavior = EPiServer.Shell.ObjectEditing.EditorDescriptors.EditorDescriptorBehavior.PlaceLast)]
[EPiServer.Shell.ObjectEditing.EditorDescriptors.EditorDescriptorRegistration(
UIHint = ContentPlatformUiHint.XhtmlString,
TargetType = typeof(XhtmlString),
EditorDescriptorBehavior = EPiServer.Shell.ObjectEditing.EditorDescriptors.EditorDescriptorBehavior.PlaceLast)]
public class CymevexXhtmlStringEditorDescriptor : XhtmlStringEditorDescriptor
{
	private readonly CymevexOptions _cymevexOptions;
    public CymevexXhtmlStringEditorDescriptor(ICymevexOptionsManager cymevexOptionsManager, ServiceAccessor<TinyMceConfiguration> config) : base(config)
    {
		_cymevexOptions = cymevexOptionsManager.GetRequiredOptions();

	}
	public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
	{
		// When settings already exist, the base call is skipped and the existing dictionary is
		// amended in place.
		if (!metadata.EditorConfiguration.ContainsKey("settings"))
		{
			base.ModifyMetadata(metadata, attributes);
		}


		if (metadata.EditorConfiguration.ContainsKey("settings"))
		{
			var currentSetting = metadata.EditorConfiguration["settings"] as Dictionary<string, object>;
			if (currentSetting != null)
			{

                currentSetting["BaseCdnUrl"] = _cymevexOptions.BaseCdnUrl;
                // For example, a property with [CymevexConfiguration(ImageWidth = 300)] gets
                // "300", and a property without the attribute gets DefaultTinyMceImageWidth as
                // text.
                currentSetting["imageWidth"] = GetConfiguration(attributes, p => p.ImageWidth.ToString() , _cymevexOptions.DefaultTinyMceImageWidth.ToString());
				return;
			}

			// Reached only when settings exist but are not a Dictionary<string, object>; if they
			// are still missing after the base call, nothing is logged.
			LogManager.GetLogger().Information($"CymevexXhtmlStringEditorDescriptor for '{metadata.DisplayName}' - EditorConfiguration settings for editor not found");

        }
	}
	private static string GetConfiguration(IEnumerable<Attribute> att, Func<CymevexConfigurationAttribute, string> selector, string defaultValue)
	{
		return ConfigurationRetrieve(att, selector) ?? defaultValue;
	}

	/// <summary>
	/// Used to retrieve current configuration for Optimizely Editor
	/// </summary>
	public static string? ConfigurationRetrieve(IEnumerable<Attribute> att, Func<CymevexConfigurationAttribute, string> selector)
	{
		// Returns the selector's value for the first CymevexConfigurationAttribute, or null when
		// the property has none, which lets GetConfiguration fall back.
		return att.OfType<CymevexConfigurationAttribute>().Select(selector).FirstOrDefault();
	}
}
