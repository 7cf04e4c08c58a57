/*
 * Extends the CMS structure-tree model transform so that library media other than images get a
 * thumbnail URL in the editing tree. The base transform runs first. A URL is added only when the
 * base left the thumbnail empty and the item has a stored thumbnail and a library preview URL.
 * That URL is the item's preview URL with the thumbnail property name appended as a path segment.
 */
using EPiServer;
using EPiServer.Cms.Shell;
using EPiServer.Cms.Shell.UI.Rest.Models;
using EPiServer.Cms.Shell.UI.Rest.Models.Transforms;
using EPiServer.Cms.Shell.UI.Rest.Models.Transforms.Internal;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Web;
using EPiServer.Web.Routing;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Media
{
    public class ThumbnailStructureStoreModelTransform : StructureStoreModelTransform
    {
        private readonly IUrlResolver _urlResolver;
        private readonly ITemplateResolver _templateResolver;

        public ThumbnailStructureStoreModelTransform(IContentProviderManager contentProviderManager, ILanguageBranchRepository languageBranchRepository, IContentLanguageSettingsHandler contentLanguageSettingsHandler, ISiteDefinitionRepository siteDefinitionRepository, IEnumerable<IHasChildrenEvaluator> hasChildrenEvaluators, IContentLanguageAccessor languageResolver, IUrlResolver urlResolver, ITemplateResolver templateResolver) : base(contentProviderManager, languageBranchRepository, contentLanguageSettingsHandler, siteDefinitionRepository, hasChildrenEvaluators, languageResolver, urlResolver, templateResolver)
        {
            _urlResolver = urlResolver;
            _templateResolver = templateResolver;
        }

        public override void TransformInstance(IContent source, StructureStoreContentDataModel target, IModelTransformContext context)
        {
            // The base runs first so that a thumbnail URL it already set is kept and never
            // overwritten below.
            base.TransformInstance(source, target, context);

            // Images are skipped here because the base transform handles them. The pattern checks
            // also bind mediaData and cymevexMedia for the steps that follow.
            if (!string.IsNullOrEmpty(target.ThumbnailUrl) ||
                source is ImageData ||
                source is not MediaData mediaData ||
                source is not ICymevexMedia cymevexMedia ||
                mediaData.Thumbnail == null ||
                string.IsNullOrEmpty(cymevexMedia.CymevexPreviewUrl))
            {
                return;
            }

            target.ThumbnailUrl = GetThumbnailUrl(mediaData, "Thumbnail");
        }

        private string GetThumbnailUrl(IContent content, string propertyName)
        {
            string? url;
            try
            {
                // If the loaded assembly lacks this two-argument overload, the runtime throws
                // MissingMethodException and the parameterless overload is used instead.
                url = content.PreviewUrl(_urlResolver, _templateResolver);
            }
            catch (MissingMethodException)
            {
                url = content.PreviewUrl();
            }

            if (string.IsNullOrEmpty(url))
            {
                // With no preview URL, the thumbnail stays empty rather than pointing at a bare
                // "/Thumbnail" path.
                return string.Empty;
            }

            var uriBuilder = new UrlBuilder(url);
            // Only the path changes and the query string is kept: "/x/file.pdf?id=5" becomes
            // "/x/file.pdf/Thumbnail?id=5".
            uriBuilder.Path = $"{uriBuilder.Path}/{propertyName}";
            return uriBuilder.ToString();
        }
    }
}
