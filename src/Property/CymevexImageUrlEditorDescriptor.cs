/*
 * Chooses the edit-mode widget for Url properties with the UI hint ContentPlatformImageUrl. The
 * options snapshot from the constructor and the property's attributes go to
 * EditorDescriptorHelper.ModifyMetadata. A true result selects the Cymevex URL thumbnail selector
 * and false keeps the standard URL thumbnail selector; the base image URL descriptor then
 * completes the metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Cms.Shell.UI.ObjectEditing.EditorDescriptors;
using EPiServer.Cms.Shell.UI.ObjectEditing.Internal;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using Cymevex.ContentPlatform.Plugins.Optimizely.Configuration;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Property;

[EditorDescriptorRegistration(
TargetType = typeof(Url),
UIHint = ContentPlatformUiHint.ImageUrl)]

public class CymevexImageUrlEditorDescriptor : ImageUrlEditorDescriptor
{
	private readonly CymevexOptions _cymevexOptions;
	public CymevexImageUrlEditorDescriptor(ICymevexOptionsManager cymevexOptionsManager, FileExtensionsResolver fileExtensionsResolver) : base(fileExtensionsResolver)
	{
		_cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
	}

	public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
	{
		var allAttributes = attributes.ToList();
		// Assigned before the base call, which applies the descriptor's ClientEditingClass to the
		// metadata; each call overwrites the previous value.
		ClientEditingClass = EditorDescriptorHelper.ModifyMetadata(_cymevexOptions, metadata, allAttributes)
			? "cymevexintegration/editors/CymevexUrlThumbnailSelector"
			: "epi-cms/widget/UrlThumbnailSelector";
		base.ModifyMetadata(metadata, allAttributes);
	}
}
