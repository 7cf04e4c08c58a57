/*
 * Picks the CMS folder an imported asset is stored in; contentid is optional.
 */
using Cymevex.ContentPlatform.Plugins.Optimizely.Models;
using EPiServer.Core;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Interfaces;

public interface IFolderResolver
{
    ContentReference GetAssetFolder(ICymevexAsset asset, string contentid = null);
}
