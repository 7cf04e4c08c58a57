/*
 * Gives Razor views helpers that turn a CMS media item into a video element, an image element or a
 * download link. Each kind has a chain of overloads: a Url is routed to content, a
 * ContentReference is loaded as ICymevexMedia, and the IHtmlHelper overload passes on to a static
 * builder that also works without a view. All builders share one options object, either an
 * anonymous object or a ViewDataDictionary, read by member name for Attributes, QueryStrings,
 * QueryParameters and MediaOptions. CymevexMediaUrl turns these into the CMS URL or a CDN URL
 * from a per-kind delegate, then appends query values.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.Framework.Web;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using EPiServer.Web.Routing;
using Cymevex.ContentPlatform.Plugins.Optimizely.Assets;
using Cymevex.ContentPlatform.Plugins.Optimizely.Media;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web;

namespace Cymevex.ContentPlatform.Plugins.Optimizely
{
    public static class HtmlHelperExtensions
    {
        public static HtmlString CymevexVideo(this IHtmlHelper htmlHelper, Url url, object options = null, object imageAttributes = null, object sourceAttributes = null)
        {
            // Routing the URL finds the content it points to. A URL that routes to no content
            // renders nothing instead of throwing.
            var content = UrlResolver.Current.Route(new UrlBuilder(url));
            if (content is null)
            {
                return HtmlString.Empty;
            }

            return htmlHelper.CymevexVideo(content.ContentLink, options, imageAttributes, sourceAttributes);
        }

        public static HtmlString CymevexVideo(this IHtmlHelper htmlHelper, ContentReference contentReference, object options = null, object imageAttributes = null, object sourceAttributes = null)
        {
            var media = GetMediaContent(contentReference);
            if (media != null)
            {
                return htmlHelper.CymevexVideo(media, options, imageAttributes, sourceAttributes);
            }
            return HtmlString.Empty;
        }

        public static HtmlString CymevexVideo(this IHtmlHelper htmlHelper, ICymevexMedia cymevexMedia, object options = null, object imageAttributes = null, object sourceAttributes = null)
        {
            return CymevexVideo(cymevexMedia, options, imageAttributes, sourceAttributes);
        }

        /// <summary>
        /// Builds a video element with a controls attribute, a child img showing the preview URL
        /// and a child source whose src follows the options. MergeAttributes keeps keys that
        /// already exist, so Attributes in options cannot replace controls. imageAttributes and
        /// sourceAttributes are read the same way as options, so their attributes must also sit
        /// under an Attributes member.
        /// </summary>
        public static HtmlString CymevexVideo(this ICymevexMedia cymevexMedia, object options = null, object imageAttributes = null, object sourceAttributes = null, bool useInternalUrl = false)
        {
            var video = new TagBuilder("video");
            video.Attributes.Add("controls", string.Empty);

            if (options != null)
            {
                video.MergeAttributes(new RouteValueDictionary(GetAttributes(options)));
            }

            var image = new TagBuilder("img");

            image.Attributes.Add("src", cymevexMedia.CymevexPreviewUrl);
            // The alt text falls back to the item's Name when the asset's own alt text is null or
            // empty.
            image.Attributes.Add("alt", string.IsNullOrEmpty(cymevexMedia.CymevexAltText) ? cymevexMedia.Name : cymevexMedia.CymevexAltText);

            if (imageAttributes != null)
            {
                image.MergeAttributes(new RouteValueDictionary(GetAttributes(imageAttributes)));
            }

            var source = new TagBuilder("source");

            // For video the CDN URL is the stored asset URL unchanged, so a Width in MediaOptions
            // has no effect here.
            var url = CymevexMediaUrl(cymevexMedia, GetVideoCdnUrl, options, useInternalUrl: useInternalUrl);

            source.Attributes.Add("src", url);

            if (sourceAttributes != null)
            {
                source.MergeAttributes(new RouteValueDictionary(GetAttributes(sourceAttributes)));
            }

            // Both children are rendered as self-closing tags and appended as HTML, so their
            // markup is not escaped again inside the video element.
            video.InnerHtml.AppendHtml(GetString(image.RenderSelfClosingTag()));
            video.InnerHtml.AppendHtml(GetString(source.RenderSelfClosingTag()));

            return new HtmlString(GetString(video));
        }

        public static HtmlString CymevexImage(this IHtmlHelper htmlHelper, Url url, object options = null)
        {
            var content = UrlResolver.Current.Route(new UrlBuilder(url));
            if (content is null)
            {
                return HtmlString.Empty;
            }

            return htmlHelper.CymevexImage(content.ContentLink, options);
        }

        public static HtmlString CymevexImage(this IHtmlHelper htmlHelper, ContentReference contentReference, object options = null)
        {
            var media = GetMediaContent(contentReference);
            if (media is null)
            {
                return HtmlString.Empty;
            }

            return htmlHelper.CymevexImage(media, options);
        }

        public static HtmlString CymevexImage(this IHtmlHelper htmlHelper, ICymevexMedia cymevexMedia, object options = null)
        {
            return CymevexImage(cymevexMedia, options);
        }

        /// <summary>
        /// src is set before the options' attributes are merged, and merging keeps existing keys,
        /// so an Attributes.src cannot replace the computed URL. An Attributes.alt is honoured
        /// because alt is only defaulted after the merge.
        /// </summary>
        public static HtmlString CymevexImage(this ICymevexMedia cymevexMedia, object options = null, bool useInternalUrl = false)
        {
            var url = CymevexMediaUrl(cymevexMedia, GetImageCdnUrl, options, useInternalUrl: useInternalUrl);
            var image = new TagBuilder("img");

            image.Attributes.Add("src", url);

            if (options != null)
            {
                image.MergeAttributes(new RouteValueDictionary(GetAttributes(options)));
            }

            if (!image.Attributes.ContainsKey("alt"))
            {
                image.Attributes.Add("alt", string.IsNullOrEmpty(cymevexMedia.CymevexAltText) ? cymevexMedia.Name : cymevexMedia.CymevexAltText);
            }

            return new HtmlString(GetString(image.RenderSelfClosingTag()));
        }

        public static HtmlString CymevexMedia(this IHtmlHelper htmlHelper, Url url, object options = null)
        {
            var content = UrlResolver.Current.Route(new UrlBuilder(url));
            if (content is null)
            {
                return HtmlString.Empty;
            }

            return htmlHelper.CymevexMedia(content.ContentLink, options);
        }

        public static HtmlString CymevexMedia(this IHtmlHelper htmlHelper, ContentReference contentReference, object options = null)
        {
            var media = GetMediaContent(contentReference);
            if (media is null)
            {
                return HtmlString.Empty;
            }

            return htmlHelper.CymevexMedia(media, options);

        }

        public static HtmlString CymevexMedia(this IHtmlHelper htmlHelper, ICymevexMedia cymevexMedia, object options = null)
        {
            return CymevexMedia(cymevexMedia, options);
        }

        /// <summary>
        /// Renders a link whose text is the item's Name. Append HTML-encodes that text, unlike the
        /// raw HTML used for the video children.
        /// </summary>
        public static HtmlString CymevexMedia(this ICymevexMedia cymevexMedia, object options = null, bool useInternalUrl = false)
        {
            var url = CymevexMediaUrl(cymevexMedia, GetMediaCdnUrl, options, useInternalUrl);
            var anchor = new TagBuilder("a");

            anchor.Attributes.Add("href", url);

            if (options != null)
            {
                anchor.MergeAttributes(new RouteValueDictionary(GetAttributes(options)));
            }

            anchor.InnerHtml.Append(cymevexMedia.Name);

            return new HtmlString(GetString(anchor));
        }

        /// <summary>
        /// Returns an empty string for media that is not IContent. With no options the result is
        /// the plain CMS URL. Otherwise UseCdnUrl and Width are read from MediaOptions, the base
        /// URL comes from getCdnUrl or the CMS, and QueryStrings members and then the
        /// QueryParameters string are added to its query. Example: with the image helper,
        /// MediaOptions = new { UseCdnUrl = true, Width = 400 } and QueryStrings = new { v = 2 }
        /// give the image resolver's URL for width 400 plus v=2.
        /// </summary>
        internal static string CymevexMediaUrl(ICymevexMedia cymevexMedia, Func<ICymevexMedia, MediaOptions, string> getCdnUrl, object options = null, bool useInternalUrl = false)
        {
            if (cymevexMedia is not IContent content)
            {
                return string.Empty;
            }

            var urlResolver = ServiceLocator.Current.GetInstance<IUrlResolver>();
            // When useInternalUrl is set, the URL is resolved in Preview context mode instead of
            // the default mode.
            var resolverArguments = new UrlResolverArguments { ContextMode = useInternalUrl ? ContextMode.Preview : ContextMode.Default };

            if (options is null)
            {
                return urlResolver.GetUrl(content.ContentLink, null, resolverArguments);
            }

            var queryStrings = GetQueryStringsValue(options);
            var queryParameters = GetQueryParametersValue(options);
            var mediaOptions = GetMediaOptions(options);

            var useCdn = false;
            int? width = null;
            if (mediaOptions is not null)
            {
                var mediaOptionsProperties = GetProperties(mediaOptions);
                if (mediaOptionsProperties.TryGetValue("UseCdnUrl", out var useCdnOption) && useCdnOption is not null)
                {
                    // The value is parsed from its string form, so true or "True" turns CDN use
                    // on, and any value that cannot be parsed leaves it off.
                    _ = bool.TryParse(useCdnOption.ToString(), out useCdn);
                }

                // Width must parse as a positive integer. A value of 0, a negative number or text
                // leaves it null, so the CDN delegate gets no width.
                if (mediaOptionsProperties.TryGetValue("Width", out var widthOption) && widthOption is not null && int.TryParse(widthOption.ToString(), out var w) && w > 0)
                {
                    width = w;
                }
            }

            var url = new UrlBuilder(useCdn ? getCdnUrl(cymevexMedia, new MediaOptions { Width = width }) : urlResolver.GetUrl(content.ContentLink, null, resolverArguments));

            if (queryStrings != null)
            {
                var queryStringProperties = GetProperties(queryStrings);
                foreach (var kv in queryStringProperties)
                {
                    url.QueryCollection.Add(kv.Key, kv.Value?.ToString() ?? string.Empty);
                }
            }

            // QueryParameters is used only when it is a string such as a=1&b=2. The string is
            // parsed and each pair is added to the query.
            if (queryParameters is string queryParamsAsString)
            {
                url.QueryCollection.Add(HttpUtility.ParseQueryString(queryParamsAsString));
            }

            return url.ToString();
        }

        /// <summary>
        /// Passes the asset's stored URL and the optional width to the registered
        /// IImageUrlResolver. GetRequiredService throws if no resolver is registered.
        /// </summary>
        private static string GetImageCdnUrl(ICymevexMedia cymevexMedia, MediaOptions mediaOptions)
        {
            return ServiceLocator.Current.GetRequiredService<IImageUrlResolver>().GetUrl(cymevexMedia.CymevexUrl, mediaOptions.Width);
        }

        private static string GetVideoCdnUrl(ICymevexMedia cymevexMedia, MediaOptions _)
        {
            return cymevexMedia.CymevexUrl;
        }

        private static string GetMediaCdnUrl(ICymevexMedia cymevexMedia, MediaOptions _)
        {
            return cymevexMedia.CymevexUrl;
        }

        /// <summary>
        /// Writes the tag into a string with the default HTML encoder, so it can be nested in
        /// another tag or wrapped in an HtmlString.
        /// </summary>
        private static string GetString(IHtmlContent content)
        {
            using var sw = new StringWriter();
            content.WriteTo(sw, System.Text.Encodings.Web.HtmlEncoder.Default);
            return sw.ToString();
        }

        /// <summary>
        /// Yields the members of the Attributes value inside the given object as name and string
        /// pairs, with null values becoming empty strings. An object without an Attributes member
        /// yields nothing.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, object>> GetAttributes(object attributesAndQueryStrings)
        {
            if (attributesAndQueryStrings is null)
            {
                yield break;
            }

            var attributes = GetAttributesValue(attributesAndQueryStrings);
            if (attributes is null)
            {
                yield break;
            }

            var attributeProperties = GetProperties(attributes);
            foreach (var attribute in attributeProperties)
            {
                yield return new KeyValuePair<string, object>(attribute.Key, (attribute.Value?.ToString() ?? string.Empty));
            }
        }

        private static object GetAttributesValue(object options)
        {
            return GetOptionsValue(options, "Attributes");
        }

        private static object GetQueryStringsValue(object options)
        {
            return GetOptionsValue(options, "QueryStrings");
        }

        private static object GetQueryParametersValue(object options)
        {
            return GetOptionsValue(options, "QueryParameters");
        }

        private static object GetMediaOptions(object options)
        {
            return GetOptionsValue(options, "MediaOptions");
        }

        /// <summary>
        /// A ViewDataDictionary is looked up by key. Any other object is searched for a public
        /// property with exactly this name, and the match is case-sensitive, so a member named
        /// attributes is ignored.
        /// </summary>
        private static object GetOptionsValue(object attributesAndQueryStrings, string name)
        {
            if (attributesAndQueryStrings is ViewDataDictionary dictionary)
            {
                if (!dictionary.TryGetValue(name, out var attributes) || attributes is null)
                {
                    return null;
                }
                return attributes;
            }
            else
            {
                var properties = attributesAndQueryStrings.GetType().GetProperties();
                foreach (var property in properties)
                {
                    if (string.Equals(property.Name, name))
                    {
                        return property.GetValue(attributesAndQueryStrings);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// A ViewDataDictionary is returned as it is. Any other object is flattened into a
        /// dictionary of its public property values, and TryAdd keeps the first of any repeated
        /// name.
        /// </summary>
        private static IDictionary<string, object> GetProperties(object data)
        {
            if (data is ViewDataDictionary dictionary)
            {
                return dictionary;
            }

            var dict = new Dictionary<string, object>();

            var properties = data.GetType().GetProperties();
            foreach (var property in properties)
            {
                if (!string.IsNullOrEmpty(property.Name))
                    _ = dict.TryAdd(property.Name, property.GetValue(data));
            }

            return dict;
        }

        /// <summary>
        /// Returns null when the reference does not load or the content is not ICymevexMedia, and
        /// the callers turn null into empty output.
        /// </summary>
        private static ICymevexMedia GetMediaContent(ContentReference contentReference)
        {
            _ = ServiceLocator.Current.GetInstance<IContentLoader>().TryGet<ICymevexMedia>(contentReference, out var media);
            return media;
        }

        /// <summary>
        /// Carries only the width on to the CDN delegates. The video and media delegates ignore it.
        /// </summary>
        internal record MediaOptions
        {
            public int? Width { get; init; }
        }
    }
}
