/*
 * Picks the editor for Url properties with the UI hint ContentPlatformPdfUrl, using the media URL
 * base descriptor. The options are captured at construction. Each metadata pass lets the helper's
 * result choose between the Cymevex URL thumbnail selector and the standard URL thumbnail
 * selector, and then the base descriptor finishes the metadata.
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
UIHint = ContentPlatformUiHint.PdfUrl)]
public class CymevexPdfUrlEditorDescriptor : MediaUrlEditorDescriptor
{
	private readonly CymevexOptions _cymevexOptions;

	public CymevexPdfUrlEditorDescriptor(ICymevexOptionsManager cymevexOptionsManager)
	{
		_cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
	}

	public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
	{
		var allAttributes = attributes.ToList();
		// Set before the base call so that the base applies the chosen widget.
		ClientEditingClass = EditorDescriptorHelper.ModifyMetadata(_cymevexOptions, metadata, allAttributes)
			? "cymevexintegration/editors/CymevexUrlThumbnailSelector"
			: "epi-cms/widget/UrlThumbnailSelector";
		base.ModifyMetadata(metadata, allAttributes);
	}
}
