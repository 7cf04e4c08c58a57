/*
 * Imports a file from the asset library into the CMS media library, keyed by an external
 * identifier built from the asset. AddOrUpdateAssetAsync looks that identifier up in the identity
 * mapping. Unmapped assets are created through SaveAssetAsync and then mapped. Mapped ones are
 * reloaded and passed to CheckAndUpdate, which rewrites the binary when the content changed and
 * moves the item when the editor chose another folder. Every write goes through SaveMediaAsync,
 * which raises a cancelable event, downloads the file, builds a thumbnail and optionally syncs
 * metadata, then saves. Each call returns the content ID, an edit-mode URL and, for TinyMCE
 * callers, an HTML snippet.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using EPiServer;
using EPiServer.Core;
using EPiServer.Core.Internal;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Framework.Blobs;
using EPiServer.ImageLibrary;
using EPiServer.Security;
using EPiServer.Shell.Configuration;
using EPiServer.Web;
using EPiServer.Web.Routing;
using Cymevex.ContentPlatform.Plugins.Optimizely.Configuration;
using Cymevex.ContentPlatform.Plugins.Optimizely.Events;
using Cymevex.ContentPlatform.Plugins.Optimizely.Extensions;
using Cymevex.ContentPlatform.Plugins.Optimizely.Interfaces;
using Cymevex.ContentPlatform.Plugins.Optimizely.Internal.Extensions;
using Cymevex.ContentPlatform.Plugins.Optimizely.Media;
using Cymevex.ContentPlatform.Plugins.Optimizely.Models;
using Cymevex.ContentPlatform.Plugins.Optimizely.Models.Requests;
using Cymevex.ContentPlatform.Plugins.Optimizely.Models.Responses;
using Cymevex.ContentPlatform.Plugins.Optimizely.PicturePark;
using Cymevex.ContentPlatform.Plugins.Optimizely.TinyMce;
using Microsoft.Extensions.Logging;
using UrlSegmentOptions = EPiServer.Web.UrlSegmentOptions;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Services
{
    public class CymevexAssetService : ICymevexAssetService
    {
        private readonly ILogger _logger;
        private readonly IdentityMappingService _identityMappingService;
        private readonly CymevexEvents _cymevexEvents;
        private readonly IContentLoader _contentLoader;
        private readonly IContentRepository _contentRepository;
        private readonly UIOptions _uiOptions;
        private readonly ContentMediaResolver _contentMediaResolver;
        private readonly UrlResolver _urlResolver;
        private readonly CymevexOptions _cymevexOptions;
        private readonly IContentTypeRepository _contentTypeRepository;
        private readonly IFolderResolver _folderResolver;
        private readonly IUrlSegmentCreator _urlSegmentCreator;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IBlobFactory _blobFactory;
        private readonly ICymevexMediaHandlerResolver _cymevexMediaHandlerResolver;
        private readonly ICymevexTinyMceTemplateResolver _cymevexTinyMceTemplateResolver;
        private readonly IImageService _imageService;
        private readonly IMimeTypeResolver _mimeTypeResolver;

        public CymevexAssetService(
            ILogger<CymevexAssetService> logger,
            IdentityMappingService identityMappingService,
            CymevexEvents cymevexEvents,
            UIOptions uiOptions,
            ContentMediaResolver contentMediaResolver,
            UrlResolver urlResolver,
            ICymevexOptionsManager cymevexOptionsManager,
            IContentLoader contentLoader,
            IContentRepository contentRepository,
            IContentTypeRepository contentTypeRepository,
            IFolderResolver folderResolver,
            IUrlSegmentCreator urlSegmentCreator,
            IHttpClientFactory httpClientFactory,
            IBlobFactory blobFactory,
            ICymevexMediaHandlerResolver cymevexMediaHandlerResolver,
            ICymevexTinyMceTemplateResolver cymevexTinyMceTemplateResolver,
            IImageService imageService,
            IMimeTypeResolver mimeTypeResolver
        )
        {
            _logger = logger;
            _identityMappingService = identityMappingService;
            _cymevexEvents = cymevexEvents;
            _uiOptions = uiOptions;
            _contentMediaResolver = contentMediaResolver;
            _urlResolver = urlResolver;
            // Options are read once here, so the metadata-sync switch used in SaveMediaAsync is
            // fixed for the lifetime of this service instance.
            _cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
            _contentLoader = contentLoader;
            _contentRepository = contentRepository;
            _contentTypeRepository = contentTypeRepository;
            _folderResolver = folderResolver;
            _urlSegmentCreator = urlSegmentCreator;
            _httpClientFactory = httpClientFactory;
            _blobFactory = blobFactory;
            _cymevexMediaHandlerResolver = cymevexMediaHandlerResolver;
            _cymevexTinyMceTemplateResolver = cymevexTinyMceTemplateResolver;
            _imageService = imageService;
            _mimeTypeResolver = mimeTypeResolver;
        }

        public async Task<CymevexAssetResponse> AddOrUpdateAssetAsync(ICymevexAsset asset, FrontEndProperties frontEndProperties, bool forceOverride = false)
        {
            // Checking for a media handler first means an unsupported extension fails before any
            // content, mapping or blob is created; later steps call Resolve again and rely on it
            // not being null.
            if (_cymevexMediaHandlerResolver.Resolve(asset) == null)
            {
                var message = $"Cymevex - Could not find any media type associated to {asset.FileExtension} - please check the configuration in appsettings and ICymevexMediaHandler implementation.";
                _logger.LogError(message);
                throw new MissingConfigurationException(message);
            }
            var customIdentity = asset.ConstructExternalIdentifier();
            var mappedIdentity = _identityMappingService.Get(customIdentity);

            // A missing mapping means the asset was never imported, so it is created; otherwise
            // the existing media item is reloaded and refreshed.
            return mappedIdentity == null
                ? await AddAssetAsync(asset, customIdentity, frontEndProperties)
                : await UpdateAssetAsync(asset, mappedIdentity, frontEndProperties, forceOverride);
        }

        private async Task<CymevexAssetResponse> AddAssetAsync(ICymevexAsset asset, Uri customIdentity, FrontEndProperties frontEndProperties)
        {
            var mediaData = await SaveAssetAsync(asset, frontEndProperties);
            // Mapping the identifier to the new content is what makes the next call for the same
            // asset take the update path instead of creating a duplicate.
            _identityMappingService.MapContent(customIdentity, mediaData);

            var eventArgs = new CymevexContentEventArgs { Content = mediaData, CymevexAsset = asset };
            // The downloaded event is raised only after the content is saved and mapped, so
            // handlers receive content that already has a ContentLink.
            _cymevexEvents.RaiseCymevexEvent(CymevexEvents.ContentDownloadedEvent, this, eventArgs);

            var cymevexMediaHandler = _cymevexMediaHandlerResolver.Resolve(asset);
            var cymevexTinyMceTemplate = _cymevexTinyMceTemplateResolver.Resolve(cymevexMediaHandler.MediaType);

            // Updated is always true for a new import, and Html is filled only when the caller
            // says it is TinyMCE and a template exists for the handler's media type.
            return new CymevexAssetResponse
            {
                ContentId = mediaData.ContentLink.ID,
                Url = GetContentPreviewUrl(mediaData),
                Updated = true,
                Html = frontEndProperties?.IsTinyMce == true && cymevexTinyMceTemplate != null ? cymevexTinyMceTemplate.GetHtml(mediaData.ContentLink, frontEndProperties) : null
            };
        }

        private async Task<CymevexAssetResponse> UpdateAssetAsync(ICymevexAsset asset, MappedIdentity mappedIdentity, FrontEndProperties frontEndProperties, bool forceOverride = false)
        {
            var updated = false;
            // Content is updated only when the mapped item can be loaded as MediaData and its
            // writable clone implements ICymevexMedia; otherwise Updated stays false, and with no
            // loaded item Url and Html stay null.
            if (_contentLoader.TryGet(mappedIdentity.ContentLink, out MediaData loadedMediaData))
            {
                if (loadedMediaData.CreateWritableClone() is ICymevexMedia cymevexMedia)
                {
                    updated = await CheckAndUpdate(asset, cymevexMedia, frontEndProperties, forceOverride);
                }
            }
            var cymevexMediaHandler = _cymevexMediaHandlerResolver.Resolve(asset);
            var cymevexTinyMceTemplate = _cymevexTinyMceTemplateResolver.Resolve(cymevexMediaHandler.MediaType);

            return new CymevexAssetResponse
            {
                ContentId = mappedIdentity.ContentLink.ID,
                Url = loadedMediaData != null ? GetContentPreviewUrl(loadedMediaData) : null,
                Updated = updated,
                Html = frontEndProperties?.IsTinyMce == true && cymevexTinyMceTemplate != null && loadedMediaData != null ? cymevexTinyMceTemplate.GetHtml(loadedMediaData.ContentLink, frontEndProperties) : null
            };
        }

        /// <summary>
        /// Decides from the stored asset data whether the binary must be rewritten, saves if so,
        /// and then moves the item when the front end named a different parent folder. Returns
        /// whether a save happened.
        /// </summary>
        public async Task<bool> CheckAndUpdate(ICymevexAsset asset, ICymevexMedia cymevexMedia, FrontEndProperties frontEndProperties, bool forceOverride)
        {
            var updated = false;
            // The previous asset record is read before any changes, so the modification-date check
            // below compares against the state stored before this call.
            var oldPictureParkAsset = cymevexMedia.ToAsset<PictureParkAsset>();
            // The media as passed in is not changed below, so it keeps the old blobs.
            var previousMediaData = cymevexMedia as MediaData;
            var mediaData = previousMediaData?.CreateWritableClone() as MediaData;
            cymevexMedia = mediaData as ICymevexMedia;
            if (mediaData != null && cymevexMedia != null)
            {

                // A rewrite happens when either hash is missing, the hashes differ, or the caller
                // forces it. For example, a stored hash "a1" with an incoming "b2" rebuilds the
                // blobs, and so does an empty incoming hash.
                if ((string.IsNullOrEmpty(asset.Hash)
                    || string.IsNullOrEmpty(cymevexMedia.CymevexContentHash)
                    || !string.Equals(asset.Hash, cymevexMedia.CymevexContentHash)) || forceOverride)
                {
                    // Rebuild blob with new hash value; the old blobs are removed only once the
                    // new ones are saved
                    var mediaBlob = _blobFactory.CreateBlob(mediaData.BinaryDataContainer, asset.FileExtension);
                    // Asset data is copied onto the media before saving, so the new hash is stored
                    // and the next call with the same hash skips this branch.
                    cymevexMedia.AssignDataFromAsset(asset);
                    await SaveMediaAsync(asset, mediaData, mediaBlob);
                    RemoveBlobs(previousMediaData);
                    updated = true;
                }
                else if (asset.ModifiedDate > oldPictureParkAsset?.Audit.ModificationDate)
                {
                    var mediaBlob = _blobFactory.CreateBlob(mediaData.BinaryDataContainer, asset.FileExtension);
                    await SaveMediaAsync(asset, mediaData, mediaBlob); //Forces update of metadata
                    updated = true;
                }

                if (!string.IsNullOrEmpty(frontEndProperties?.ContentReferenceId))
                {
                    // The folder ID arrives as a string and is compared with the current parent's
                    // ID as text. For example, "57" against a parent of 42 triggers a move, while
                    // "42" does nothing.
                    if (frontEndProperties?.ContentReferenceId != mediaData.ParentLink.ID.ToString())
                    {
                        var contentReferenceId = new ContentReference(frontEndProperties?.ContentReferenceId);
                        // An item in the waste basket is moved to the folder that the folder
                        // resolver derives for the asset, not straight to the requested ID.
                        if (mediaData.ParentLink.CompareToIgnoreWorkID(ContentReference.WasteBasket))
                        {
                            var folder = _folderResolver.GetAssetFolder(asset, frontEndProperties?.ContentReferenceId);
                            // Each move happens only when the target loads as a ContentFolder, so
                            // an ID that points to a page or to nothing leaves the item where it
                            // is.
                            if (_contentLoader.TryGet(folder, out ContentFolder _))
                            {
                                _contentRepository.Move(mediaData.ContentLink, folder, AccessLevel.NoAccess, AccessLevel.NoAccess);
                            }
                        }
                        else if (_contentLoader.TryGet(contentReferenceId, out ContentFolder _)) // If a folder has been changed from media browser, try move it!
                        {
                            _contentRepository.Move(mediaData.ContentLink, contentReferenceId, AccessLevel.NoAccess, AccessLevel.NoAccess);
                        }
                    }
                }
            }
            return updated;
        }

        /// <summary>
        /// Creates a new media item for an asset that has never been imported, and saves it. The
        /// second parameter supplies only the target folder ID.
        /// </summary>
        private async Task<MediaData> SaveAssetAsync(ICymevexAsset asset, FrontEndProperties insertTinyMceMedia)
        {
            // The type lookup uses the extension taken from FileName, for example "photo.jpg"
            // gives ".jpg", while blob creation later uses asset.FileExtension.
            var fileExtension = Path.GetExtension(asset.FileName);
            var matchingTypes = _contentMediaResolver.ListAllMatching(fileExtension);
            Type cymevexMediaDataType = null;
            // Several content types can match one extension; the first whose class implements
            // ICymevexMedia is used, and the others are ignored.
            foreach (var matchingType in matchingTypes)
                if (matchingType.GetInterfaces().Contains(typeof(ICymevexMedia)))
                {
                    cymevexMediaDataType = matchingType;
                    break;
                }

            if (cymevexMediaDataType == null)
            {
                var message = $"Cymevex - Could not find any ContentType associated to {fileExtension} - please check ICymevexMedia implementation.";
                _logger.LogError(message);
                throw new MissingConfigurationException(message);
            }

            var contentType = _contentTypeRepository.Load(cymevexMediaDataType);
            if (contentType == null)
            {
                var message = $"Cymevex - Could not find any ContentType associated to {fileExtension} - please check ICymevexMedia implementation.";
                _logger.LogError(message);
                throw new MissingConfigurationException(message);
            }

            var contentReference = _folderResolver.GetAssetFolder(asset, insertTinyMceMedia?.ContentReferenceId);
            // The folder resolver chooses the parent folder, using the front-end folder ID when
            // one is given, and the item is created as a default instance of the resolved content
            // type there.
            var mediaData = _contentRepository.GetDefault<MediaData>(contentReference, contentType.ID);
            mediaData.Name = asset.FileName;
            // The route segment is built after Name is set, because it is derived from the media
            // item.
            mediaData.RouteSegment = _urlSegmentCreator.Create(mediaData);

            // This check guards against a content type model that differs from the matched class;
            // without it, AssignDataFromAsset could not be called.
            if (mediaData is not ICymevexMedia cymevexMedia)
            {
                var message = $"Cymevex configuration error: Asset of file type '{fileExtension}' is mapped to {contentType.ModelType.FullName} which do not implement interface {typeof(ICymevexMedia).FullName}.";
                _logger.LogError(message);
                throw new MissingConfigurationException(message);
            }

            cymevexMedia.AssignDataFromAsset(asset);
            var mediaBlob = _blobFactory.CreateBlob(mediaData.BinaryDataContainer, asset.FileExtension);
            await SaveMediaAsync(asset, mediaData, mediaBlob);

            return mediaData;
        }

        /// <summary>
        /// Writes the downloaded file and thumbnail into the media item and saves it. Both the
        /// create and the update paths use it.
        /// </summary>
        private async Task SaveMediaAsync(ICymevexAsset asset, MediaData mediaData, Blob mediaBlob)
        {
            var eventArgs = new CymevexContentEventArgs { Content = mediaData, CymevexAsset = asset };
            // A false result from the downloading event means a handler cancelled, so the import
            // stops with OperationCanceledException before anything is downloaded or saved.
            if (!_cymevexEvents.RaiseCymevexEvent(CymevexEvents.ContentDownloadingEvent, this, eventArgs))
            {
                _logger.LogWarning($"AddAssetAsync: OperationCanceled by ImageDownloadingEvent {eventArgs.CancelReason}");
                throw new OperationCanceledException(eventArgs.CancelReason);
            }

            var cymevexMediaHandler = _cymevexMediaHandlerResolver.Resolve(asset);
            // The download, thumbnail and metadata sync start together and run at the same time;
            // the thumbnail needs only the media blob's identity, not its content.
            var getMediaDataStreamTask = GetMediaDataStreamAsync(cymevexMediaHandler.GetAssetUrl(asset));
            var generateThumbnailTask = GenerateThumbnailAsync(asset, mediaData, mediaBlob);
            // A null task stands for disabled sync, so it is left out of WhenAll below.
            var syncMetadataTask = _cymevexOptions.EnableMetadataSynchronization ? cymevexMediaHandler.SyncMetadataAsync(mediaData, asset) : null;

            try
            {
                if (syncMetadataTask == null)
                    await Task.WhenAll(getMediaDataStreamTask, generateThumbnailTask);
                else
                    await Task.WhenAll(getMediaDataStreamTask, generateThumbnailTask, syncMetadataTask);
            }
            catch when (getMediaDataStreamTask.IsCompletedSuccessfully)
            {
                // The download succeeded but another task failed; its stream is released here.
                await getMediaDataStreamTask.Result.DisposeAsync();
                throw;
            }

            // Result is safe to read here because WhenAll has already completed the task; the
            // await using disposes the download stream after it is copied into the blob.
            await using var inputStream = getMediaDataStreamTask.Result;
            mediaBlob.Write(inputStream);
            mediaData.BinaryData = mediaBlob;
            mediaData.Thumbnail = generateThumbnailTask.Result;
            // BinaryData and Thumbnail must be assigned before saving, otherwise the saved version
            // would point to the old or empty blobs.
            _contentRepository.Save(mediaData, GetSaveAction(), AccessLevel.NoAccess);
        }

        /// <summary>
        /// Downloads a URL through a client from the factory. EnsureSuccessStatusCode throws on a
        /// non-success status, so the caller never receives an error page as file content.
        /// </summary>
        private async Task<Stream> GetMediaDataStreamAsync(string url)
        {
            var client = _httpClientFactory.CreateClient();
            var response = await client.GetAsync(url);
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStreamAsync();
        }

        private SaveAction GetSaveAction()
        {
            // Publish when the CMS UI is set to auto-publish uploads, otherwise save a draft.
            return _uiOptions.AutoPublishMediaOnUpload ? SaveAction.Publish : SaveAction.Save;
        }

        private string GetContentPreviewUrl(MediaData mediaData)
        {
            // Builds the URL in edit context mode, so the address returned to the editor points to
            // the edit view of the item.
            return _urlResolver.GetUrl(mediaData.ContentLink, string.Empty, new VirtualPathArguments { ContextMode = ContextMode.Edit });
        }

        private async Task<Blob> GenerateThumbnailAsync(ICymevexAsset cymevexAsset, MediaData mediaData, Blob mediaBlob)
        {
            // No thumbnail is built when the asset has no preview URL or the media is ImageData;
            // the null result is assigned to Thumbnail as it stands.
            if (string.IsNullOrEmpty(cymevexAsset.PreviewUrl) || mediaData is ImageData)
                return null;

            await using var previewStream = await GetMediaDataStreamAsync(cymevexAsset.PreviewUrl);
            // An empty preview gives a null thumbnail rather than an empty image blob.
            if (previewStream.Length <= 0)
                return null;

            // The preview is resized to fit 150 by 80 pixels, keeping its aspect ratio, and stored
            // under the "Thumbnail" property name.
            return await CreateThumbnailBlobAsync(cymevexAsset, mediaBlob, previewStream, 150, 80, "Thumbnail");
        }

        private async Task<Blob> CreateThumbnailBlobAsync(ICymevexAsset cymevexAsset, Blob mediaBlob, Stream inputStream, int width, int height, string propertyName)
        {
            // The thumbnail blob location is derived from the media blob and property name, so
            // each media blob has its own thumbnail slot.
            var thumbnailUri = ThumbnailManager.CreateThumbnailUri(mediaBlob, propertyName);
            var thumbnailBlob = _blobFactory.GetBlob(thumbnailUri);
            // The MIME type comes from the preview's extension rather than the main file's,
            // because the thumbnail is rendered from the preview image.
            var mimeType = _mimeTypeResolver.GetMimeMapping(cymevexAsset.PreviewFileExtension);
            var operation = new ImageOperation(ImageEditorCommand.ResizeKeepScale, width, height);

            await using var outputStream = thumbnailBlob.OpenWrite();
            // Renders at zoom 1.0 and quality 50, writing straight into the thumbnail blob's
            // stream.
            _imageService.RenderImage(inputStream, outputStream, new RenderRequest { Operations = new[] { operation }, MimeType = mimeType, ZoomFactor = 1.0f, Quality = 50 });

            return thumbnailBlob;
        }

        private void RemoveBlobs(MediaData mediaData)
        {
            // Delete errors are logged and swallowed, so a failed cleanup does not stop the blob
            // rebuild in CheckAndUpdate.
            try
            {
                if (mediaData.Thumbnail?.ID != null)
                    _blobFactory.Delete(mediaData.Thumbnail.ID);

                if (mediaData.BinaryData?.ID != null)
                    _blobFactory.Delete(mediaData.BinaryData.ID);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, exception.Message);
            }
        }
    }
}
