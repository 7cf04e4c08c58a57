/*
 * Supplies the edit-mode widget for ContentReference properties with the UI hint
 * ContentPlatformImage. The options are read once, when the descriptor is built. On each metadata
 * pass, the result of EditorDescriptorHelper.ModifyMetadata picks either the Cymevex thumbnail
 * selector or the standard content reference editor, and the base image descriptor then finishes
 * the metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Cms.Shell.UI.ObjectEditing.EditorDescriptors;
using EPiServer.Cms.Shell.UI.ObjectEditing.Internal;
using EPiServer.Core;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using Cymevex.ContentPlatform.Plugins.Optimizely.Configuration;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Property;

[EditorDescriptorRegistration(
TargetType = typeof(ContentReference),
UIHint = ContentPlatformUiHint.Image)]
public class CymevexImageReferenceEditorDescriptor : ImageReferenceEditorDescriptor
{
	private readonly CymevexOptions _cymevexOptions;

	public CymevexImageReferenceEditorDescriptor(ICymevexOptionsManager cymevexOptionsManager, FileExtensionsResolver fileExtensionsResolver) : base(fileExtensionsResolver)
	{
		_cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
	}
	public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
	{
		// Materialised once so that the helper and the base call read the same attribute list.
		var allAttributes = attributes.ToList();
		ClientEditingClass = EditorDescriptorHelper.ModifyMetadata(_cymevexOptions, metadata, allAttributes)
			? "cymevexintegration/editors/CymevexThumbnailSelector"
			: "epi-cms/contentediting/editors/ContentReferenceEditor";
		base.ModifyMetadata(metadata, allAttributes);
	}
}
