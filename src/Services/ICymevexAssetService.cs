/*
 * Adds or updates CMS media for a DAM asset, or checks an existing media item against its asset
 * and updates it, reporting a bool. Both methods take front-end properties and a forceOverride
 * flag.
 */
using Cymevex.ContentPlatform.Plugins.Optimizely.Media;
using Cymevex.ContentPlatform.Plugins.Optimizely.Models;
using Cymevex.ContentPlatform.Plugins.Optimizely.Models.Requests;
using Cymevex.ContentPlatform.Plugins.Optimizely.Models.Responses;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Services;

public interface ICymevexAssetService
{
    Task<CymevexAssetResponse> AddOrUpdateAssetAsync(ICymevexAsset asset, FrontEndProperties frontEndProperties, bool forceOverride = false);
    Task<bool> CheckAndUpdate(ICymevexAsset asset, ICymevexMedia cymevexMedia, FrontEndProperties frontEndProperties = null, bool forceOverride = false);
}
