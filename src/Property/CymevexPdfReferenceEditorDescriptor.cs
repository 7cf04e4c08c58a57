/*
 * Picks the editor for ContentReference properties with the UI hint ContentPlatformPdf, reusing
 * the media reference base descriptor. The options are read once at construction. Each metadata
 * pass lets EditorDescriptorHelper.ModifyMetadata choose between the Cymevex thumbnail selector
 * and the standard content reference editor, and then runs the base descriptor with the same
 * attributes.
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
UIHint = ContentPlatformUiHint.Pdf)]
public class CymevexPdfReferenceEditorDescriptor : MediaReferenceEditorDescriptor
{
	private readonly CymevexOptions _cymevexOptions;
	public CymevexPdfReferenceEditorDescriptor(ICymevexOptionsManager cymevexOptionsManager)
	{
		// GetRequiredOptions runs once here, so later option values are not seen by this instance.
		_cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
	}
	public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
	{
		var allAttributes = attributes.ToList();
		ClientEditingClass = EditorDescriptorHelper.ModifyMetadata(_cymevexOptions, metadata, allAttributes)
			? "cymevexintegration/editors/CymevexThumbnailSelector"
			: "epi-cms/contentediting/editors/ContentReferenceEditor";
		base.ModifyMetadata(metadata, allAttributes);
	}
}
