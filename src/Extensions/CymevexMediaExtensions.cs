/*
 * Turns the JSON kept on an imported media item back into a typed library model, which the
 * synchronization job then reads for ids and selections.
 */
using System.Text.Json;

using Cymevex.ContentPlatform.Plugins.Optimizely.Media;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Extensions;

public static class CymevexMediaExtensions
{
    /// <summary>
    /// Converts a Cymevex asset model to its original PicturePark model.
    /// </summary>
    /// <typeparam name="TAsset">The PicturePark model.</typeparam>
    /// <returns>An instance of <typeparamref name="TAsset"/> containing all the available Cymevex Json.</returns>
    public static TAsset ToAsset<TAsset>(this ICymevexMedia cymevexMedia)
    {
        // Uses JsonSerializer's default options, so property names must match the model exactly,
        // including case. A null CymevexJson throws ArgumentNullException, and the JSON literal
        // null gives default(TAsset).
        return JsonSerializer.Deserialize<TAsset>(cymevexMedia.CymevexJson);
    }
}
