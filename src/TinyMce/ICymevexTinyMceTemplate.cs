/*
 * Renders a media item as rich-text HTML with one template per media type, which the resolver
 * finds by media type name.
 */
using Cymevex.ContentPlatform.Plugins.Optimizely.Models.Requests;
using EPiServer.Core;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.TinyMce;

public interface ICymevexTinyMceTemplate
{
    string MediaType { get; }
    string GetHtml(ContentReference mediaContentReference, FrontEndProperties frontEndProperties);
}

public interface ICymevexTinyMceTemplateResolver
{
    ICymevexTinyMceTemplate? Resolve(string mediaType);
}
