/*
 * Maps library assets to the handler for their media type. Handlers arrive through dependency
 * injection and are indexed by their MediaType name. The configured media types are then walked to
 * index each handler by its allowed file extensions and to hand each handler its options. Callers
 * resolve either by file extension or asset, or by media type name.
 */
using Cymevex.ContentPlatform.Plugins.Optimizely.Configuration;
using Cymevex.ContentPlatform.Plugins.Optimizely.Models;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Media
{
    public class CymevexMediaHandlerResolver : ICymevexMediaHandlerResolver
    {
        private readonly Dictionary<string, ICymevexMediaHandler> _mediaTypeMediaHandlers;
        private readonly Dictionary<string, ICymevexMediaHandler> _extensionsMediaHandlers;
        private readonly CymevexOptions _cymevexOptions;

        public CymevexMediaHandlerResolver(ICymevexOptionsManager cymevexOptionsManager, IEnumerable<ICymevexMediaHandler> cymevexMediaHandlers)
        {
            _cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
            // ToDictionary throws if two injected handlers report the same MediaType.
            _mediaTypeMediaHandlers = cymevexMediaHandlers.ToDictionary(k => k.MediaType, v => v);
            // Must run after the media-type index is built, because the extension index reads that
            // index.
            _extensionsMediaHandlers = BuildExtensionMediaHandlersDictionary();
        }

        public ICymevexMediaHandler? Resolve(string fileExtension)
        {
            // The lookup is lower-cased to match the lower-cased keys: with ".JPG" configured for
            // Image, both ".jpg" and ".Jpg" resolve to the image handler. An unknown extension
            // yields null.
            _extensionsMediaHandlers.TryGetValue(fileExtension.ToLowerInvariant(), out var handler);
            return handler;
        }

        public ICymevexMediaHandler? Resolve(ICymevexAsset cymevexAsset)
        {
            return Resolve(cymevexAsset.FileExtension);
        }

        public ICymevexMediaHandler? ResolveByMediaType(string mediaType)
        {
            // This match is exact and case-sensitive, unlike the extension lookup.
            _mediaTypeMediaHandlers.TryGetValue(mediaType, out var handler);
            return handler;
        }

        private Dictionary<string, ICymevexMediaHandler> BuildExtensionMediaHandlersDictionary()
        {
            var extensionsMediaHandlers = new Dictionary<string, ICymevexMediaHandler>();
            foreach (var mediaType in _cymevexOptions.MediaTypes)
            {
                // Configured media types with no matching handler are skipped, so their extensions
                // resolve to null.
                if (_mediaTypeMediaHandlers.TryGetValue(mediaType.Name, out var cymevexMediaHandler))
                {
                    cymevexMediaHandler.SetMediaTypeOptionsIfNull(mediaType);
                    foreach (var extension in mediaType.AllowedFileExtensions)
                    {
                        // TryAdd keeps the first media type that lists an extension; a later media
                        // type listing the same extension is ignored.
                        extensionsMediaHandlers.TryAdd(extension.ToLowerInvariant(), cymevexMediaHandler);
                    }
                }
            }

            return extensionsMediaHandlers;
        }
    }
}
