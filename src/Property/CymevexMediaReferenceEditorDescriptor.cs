/*
 * Picks the editor for ContentReference properties with the UI hint ContentPlatformMedia, on top
 * of the stock media reference descriptor. The options are fetched once in the constructor. On
 * every metadata pass, the helper's boolean result decides between the Cymevex thumbnail selector
 * and the standard content reference editor before the base descriptor runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Cms.Shell.UI.ObjectEditing.EditorDescriptors;
using EPiServer.Core;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using Cymevex.ContentPlatform.Plugins.Optimizely.Configuration;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Property;

[EditorDescriptorRegistration(
TargetType = typeof(ContentReference),
UIHint = ContentPlatformUiHint.Media)]
public class CymevexMediaReferenceEditorDescriptor : MediaReferenceEditorDescriptor
{
	private readonly CymevexOptions _cymevexOptions;

	public CymevexMediaReferenceEditorDescriptor(ICymevexOptionsManager cymevexOptionsManager)
	{
		_cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
	}
	public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
	{
		var allAttributes = attributes.ToList();
		// This must precede the base call, so that the base copies this widget rather than an
		// earlier one.
		ClientEditingClass = EditorDescriptorHelper.ModifyMetadata(_cymevexOptions, metadata, allAttributes)
			? "cymevexintegration/editors/CymevexThumbnailSelector"
			: "epi-cms/contentediting/editors/ContentReferenceEditor";
		base.ModifyMetadata(metadata, allAttributes);
	}
}
