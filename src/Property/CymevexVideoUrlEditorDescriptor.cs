/*
 * Picks the editor for Url properties with the UI hint ContentPlatformVideoUrl, on top of the
 * video URL base descriptor. The options are captured at construction. Each metadata pass uses the
 * helper's result to select either the Cymevex URL thumbnail selector or the standard URL
 * thumbnail selector, and then lets the base descriptor finish the metadata.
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
UIHint = ContentPlatformUiHint.VideoUrl)]
public class CymevexVideoUrlEditorDescriptor : VideoUrlEditorDescriptor
{
	private readonly CymevexOptions _cymevexOptions;

	public CymevexVideoUrlEditorDescriptor(ICymevexOptionsManager cymevexOptionsManager)
	{
		_cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
	}

	public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
	{
        // Materialised once, so the helper and the base walk the same list.
        var allAttributes = attributes.ToList();
        ClientEditingClass = EditorDescriptorHelper.ModifyMetadata(_cymevexOptions, metadata, allAttributes)
			? "cymevexintegration/editors/CymevexUrlThumbnailSelector"
			: "epi-cms/widget/UrlThumbnailSelector";
		base.ModifyMetadata(metadata, allAttributes);
	}
}
