/*
 * Picks the storage folder for an imported asset relative to the page being edited. A given id is
 * first tried as a content folder, then as content whose own asset folder is fetched or created.
 * When no id is given, or neither step yields a folder, the configured root folder is used, and
 * failing that the site's global assets root.
 */
using EPiServer;
using EPiServer.Core;
using Cymevex.ContentPlatform.Plugins.Optimizely.Configuration;
using Cymevex.ContentPlatform.Plugins.Optimizely.Interfaces;
using Cymevex.ContentPlatform.Plugins.Optimizely.Models;
using EPiServer.Web;


namespace Cymevex.ContentPlatform.Plugins.Optimizely
{
    public class ForThisPageFolderResolver : IFolderResolver
    {
        private readonly CymevexOptions _cymevexOptions;
        private readonly IContentLoader loader;
        private readonly ContentAssetHelper contentAssetHelper;

        public ForThisPageFolderResolver(ICymevexOptionsManager cymevexOptionsManager, IContentLoader loader, ContentAssetHelper contentAssetHelper)
        {
            _cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
            this.loader = loader;
            this.contentAssetHelper = contentAssetHelper;
        }

        public ContentReference GetAssetFolder(ICymevexAsset asset, string currentPageId = null)
        {
            if (!string.IsNullOrEmpty(currentPageId))
            {
                ContentReference currentPageSubFolder = new ContentReference(currentPageId);

                if (loader.TryGet<ContentFolder>(currentPageSubFolder, out var result))
                {
                    return result.ContentLink;
                }

                // Here the id did not load as a folder, so it is treated as the page itself.
                // GetOrCreateAssetFolder may create that page's asset folder, and the
                // null-conditional turns a missing folder into null instead of throwing.
                var contentAssetFolder = contentAssetHelper.GetOrCreateAssetFolder(new ContentReference(currentPageId))?.ContentLink;

                if (contentAssetFolder != null)
                {
                    return contentAssetFolder;
                }
            }

            //If everything is null (or we could not find a content folder for this page) we can go with the options
            return _cymevexOptions.GetRootFolderContentReference() ?? SiteDefinition.Current.GlobalAssetsRoot;
        }
    }
}
