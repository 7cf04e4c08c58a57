/*
 * Picks the editor for Url properties with the UI hint ContentPlatformMediaUrl. The constructor
 * captures the options. Each metadata pass hands those options and the attribute list to
 * EditorDescriptorHelper.ModifyMetadata, whose result selects either the Cymevex URL thumbnail
 * selector or the standard URL thumbnail selector. The media URL base descriptor then completes
 * the metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Cms.Shell.UI.ObjectEditing.EditorDescriptors;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using Cymevex.ContentPlatform.Plugins.Optimizely.Configuration;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Property;

[EditorDescriptorRegistration(
TargetType = typeof(Url),
UIHint = ContentPlatformUiHint.MediaUrl)]
public class CymevexMediaUrlEditorDescriptor : MediaUrlEditorDescriptor
{
	private readonly CymevexOptions _cymevexOptions;
	public CymevexMediaUrlEditorDescriptor(ICymevexOptionsManager cymevexOptionsManager)
	{
		_cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
	}

	public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
	{
		// Listed once, so the helper and the base see identical attributes.
		var allAttributes = attributes.ToList();
		ClientEditingClass = EditorDescriptorHelper.ModifyMetadata(_cymevexOptions, metadata, allAttributes)
			? "cymevexintegration/editors/CymevexUrlThumbnailSelector"
			: "epi-cms/widget/UrlThumbnailSelector";
		base.ModifyMetadata(metadata, allAttributes);
	}
}
