/*
 * Picks the editor for ContentReference properties with the UI hint ContentPlatformVideo, on top
 * of the video reference base descriptor. The options are fetched once in the constructor. On
 * every metadata pass, EditorDescriptorHelper.ModifyMetadata decides between the Cymevex
 * thumbnail selector and the standard content reference editor, and the base descriptor then runs
 * with the same attribute list.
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
UIHint = ContentPlatformUiHint.Video)]
public class CymevexVideoReferenceEditorDescriptor : VideoReferenceEditorDescriptor
{
	private readonly CymevexOptions _cymevexOptions;

	public CymevexVideoReferenceEditorDescriptor(ICymevexOptionsManager cymevexOptionsManager)
	{
		_cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
	}
	public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
	{
		var allAttributes = attributes.ToList();
		// Each call replaces the stored widget before the base reads it.
		ClientEditingClass = EditorDescriptorHelper.ModifyMetadata(_cymevexOptions, metadata, allAttributes)
			? "cymevexintegration/editors/CymevexThumbnailSelector"
			: "epi-cms/contentediting/editors/ContentReferenceEditor";
		base.ModifyMetadata(metadata, allAttributes);
	}
}
