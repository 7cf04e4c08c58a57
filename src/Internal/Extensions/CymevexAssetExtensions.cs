/*
 * Builds the external identifier that links a library asset to its imported CMS content. It does
 * this by passing the fixed provider name "Cymevex.ContentPlatform" and an asset id to
 * MappedIdentity. Both overloads use the same provider name, so the same id gives the same Uri
 * whichever one is called. The synchronization job calls the second overload with an id it reads
 * from the stored asset JSON, then looks the Uri up in the identity mapping service.
 */
using System;
using EPiServer.DataAbstraction;

using Cymevex.ContentPlatform.Plugins.Optimizely.Models;
using Cymevex.ContentPlatform.Plugins.Optimizely.PicturePark;

#nullable enable

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Internal.Extensions;

internal static class CymevexAssetExtensions
{
    /// <summary>
    /// Takes the id from the asset's own ContentId and throws ArgumentNullException when the asset
    /// is null.
    /// </summary>
    internal static Uri ConstructExternalIdentifier(this ICymevexAsset asset)
    {
        ArgumentNullException.ThrowIfNull(asset, nameof(asset));

        return MappedIdentity.ConstructExternalIdentifier("Cymevex.ContentPlatform", asset.ContentId);
    }

    /// <summary>
    /// The id comes from the assetId argument, not from the asset object, so a caller can pass an
    /// id read from a nested selection output.
    /// </summary>
    internal static Uri ConstructExternalIdentifier(this PictureParkAsset asset, string assetId)
    {
        ArgumentNullException.ThrowIfNull(nameof(asset));

        return MappedIdentity.ConstructExternalIdentifier("Cymevex.ContentPlatform", assetId);
    }
}
