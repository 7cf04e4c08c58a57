/*
 * Scheduled job that finds media imported from the asset library and brings each item up to date
 * with the library. It gathers candidates from two places: the global and site block folders, and
 * the asset folders of every page under the site root. It merges the two lists. For each merged
 * item it reads the asset id from the stored JSON, fetches the current selection from the library,
 * picks a download variant and builds an asset model. That model goes to the asset service, which
 * either updates the item as a duplicate of another mapped item or adds or updates it. Counts and
 * messages are collected into the status and result text. Stop sets a flag that is checked once
 * per item.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Logging;
using EPiServer.PlugIn;
using EPiServer.Scheduler;
using EPiServer.ServiceLocation;
using PicturePark.Common.Serializers.SourceGenerators.Metadata;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

using Cymevex.ContentPlatform.Plugins.Optimizely.Apis;
using Cymevex.ContentPlatform.Plugins.Optimizely.Configuration;
using Cymevex.ContentPlatform.Plugins.Optimizely.Extensions;
using Cymevex.ContentPlatform.Plugins.Optimizely.Internal.Extensions;
using Cymevex.ContentPlatform.Plugins.Optimizely.Media;
using Cymevex.ContentPlatform.Plugins.Optimizely.PicturePark;
using Cymevex.ContentPlatform.Plugins.Optimizely.PicturePark.Apis.Contents;
using Cymevex.ContentPlatform.Plugins.Optimizely.PicturePark.Extensions;
using Cymevex.ContentPlatform.Plugins.Optimizely.Services;

#nullable enable

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Jobs;

[ScheduledPlugIn(
    DisplayName = "Cymevex - Synchronize assets",
    Description = "Synchronizes previously imported assets from Cymevex"
)]
public class CymevexUpdateScheduledJob : ScheduledJobBase
{
    /// <summary>
    /// Passed to AddOrUpdateAssetAsync for every item. The force variant sets it in its
    /// constructor, after the base constructor has run and before Execute reads it.
    /// </summary>
    protected bool ForceUpdate;
    private static readonly ILogger Logger = LogManager.GetLogger();
    private readonly IContentLoader _contentLoader;
    private readonly IContentRepository _contentRepository;
    private readonly IPictureParkContentClient contentClient;
    private readonly IConfiguration configuration;
    private readonly IPictureParkContentResolver pictureParkContentResolver;
    private readonly JsonSerializerOptions jsonSerializerOptions;
    private readonly CymevexOptions options;
    private readonly ContentAssetHelper contentAssetHelper;
    private readonly IdentityMappingService identityMappingService;
    private readonly ICymevexAssetService cymevexAssetService;


    /// <summary>
    /// Set by Stop from outside the run and read once per item in the Execute loop.
    /// </summary>
    private bool _stopSignaled;

    /// <summary>
    /// Parameterless constructor that takes all dependencies from the service locator and passes
    /// them to the main constructor.
    /// </summary>
    public CymevexUpdateScheduledJob()
        : this(
        ServiceLocator.Current.GetInstance<IContentLoader>(),
        ServiceLocator.Current.GetInstance<IContentRepository>(),
        ServiceLocator.Current.GetInstance<ICymevexOptionsManager>(),
        ServiceLocator.Current.GetInstance<IPictureParkContentClient>(),
        ServiceLocator.Current.GetInstance<IConfiguration>(),
        ServiceLocator.Current.GetInstance<IPictureParkContentResolver>(),
        ServiceLocator.Current.GetInstance<IOptions<JsonSerializerOptions>>(),
        ServiceLocator.Current.GetInstance<ContentAssetHelper>(),
        ServiceLocator.Current.GetInstance<IdentityMappingService>(),
        ServiceLocator.Current.GetInstance<ICymevexAssetService>())
    {
    }

    public CymevexUpdateScheduledJob(
        IContentLoader contentLoader,
        IContentRepository contentRepository,
        ICymevexOptionsManager cymevexOptionsManager,
        IPictureParkContentClient contentClient,
        IConfiguration configuration,
        IPictureParkContentResolver pictureParkContentResolver,
        IOptions<JsonSerializerOptions> jsonSerializerOptions,
        ContentAssetHelper contentAssetHelper,
        IdentityMappingService identityMappingService,
        ICymevexAssetService cymevexAssetService
        )
    {
        IsStoppable = true;

        _contentLoader = contentLoader;
        _contentRepository = contentRepository;
        this.contentClient = contentClient;
        this.configuration = configuration;
        this.pictureParkContentResolver = pictureParkContentResolver;
        this.jsonSerializerOptions = jsonSerializerOptions.Value;
        // Options are read once here, so a job instance keeps the values that were current when it
        // was built.
        options = cymevexOptionsManager.GetCurrentOptions();
        this.contentAssetHelper = contentAssetHelper;
        this.identityMappingService = identityMappingService;
        this.cymevexAssetService = cymevexAssetService;
    }

    /// <summary>
    /// Called when a user clicks on Stop for a manually started job, or when ASP.NET shuts down.
    /// </summary>
    public override void Stop()
    {
        _stopSignaled = true;
    }

    /// <summary>
    /// Get all Media from the global and site block folders
    /// </summary>
    /// <returns></returns>
    public IEnumerable<ICymevexMedia> GetAllMedia()
    {
        // Distinct keeps a folder from being scanned twice when the global and site block folders
        // are the same reference. Null or empty references are filtered out on the next line.
        IEnumerable<ContentReference> folders = new[] { ContentReference.GlobalBlockFolder, ContentReference.SiteBlockFolder }.Distinct();

        foreach (var folder in folders.Where(r => !ContentReference.IsNullOrEmpty(r)))
        {
            foreach (var content in _contentLoader.GetDescendents(folder))
            {
                if (_contentLoader.TryGet(content, out ICymevexMedia media))
                {
                    if (!(string.IsNullOrEmpty(media?.CymevexJson)))
                    {
                        yield return media;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scheduled job entry point.
    /// </summary>
    /// <returns></returns>
    public override string Execute()
    {
        // Throws before any work starts when the API key is missing or no concrete media type
        // exists. The job then ends with the exception rather than a result string.
        ValidateJobSettings();

        OnStatusChanged($"Starting execution of {GetType()}");

        var allAssetsCount = 0;
        var totalChanged = 0;
        var totalErrors = 0;
        var assetsHandled = 0;
        var notCymevexAssetsCount = 0;
        var errorMessages = "";

        //Get all cymevex Medias across the site based on cymevexJson and contentID as starting point
        var allMedia = GetAllMedia();

        // Unlike GetAllMedia, this search does not filter on the JSON. Items with empty data are
        // sorted out inside the loop and counted as not from the library.
        IEnumerable<ICymevexMedia> mediaDataList = GetAllAssetsAcrossSite(ContentReference.RootPage);

        // Union merges the two searches and drops items that compare equal. The sequences are
        // lazy, so the content is read again by Any, by Count and by the loop.
        IEnumerable<ICymevexMedia> foundMediasAcrossSite = allMedia.Union(mediaDataList);

        if (!foundMediasAcrossSite.Any())
        {
            return "No files from Cymevex found";
        }

        string? lastProcessedMediaName = null;

        allAssetsCount = foundMediasAcrossSite.Count();

        // Loop through all Medias found on site
        foreach (var media in foundMediasAcrossSite)
        {
            assetsHandled++;

            // A missing URL or missing JSON makes the item count as not from the library. For
            // example, an item with JSON but no URL adds 1 to notCymevexAssetsCount and is
            // skipped.
            if (string.IsNullOrEmpty(media.CymevexUrl) || string.IsNullOrEmpty(media.CymevexJson))
            {
                // Not a cymevex file
                notCymevexAssetsCount++;
                continue;
            }
            
            // Reset for each item, so the error text in the catch block names only the current
            // media, or nothing if the failure comes before the clone.
            lastProcessedMediaName = string.Empty;

            // If stop is signaled, return
            if (_stopSignaled)
            {
                // Returns straight away with a short message. The counts gathered so far are not
                // included in it.
                return "Stop of job was called";
            }

            try
            {
                // Clone the Cymevex Media
                if (media is ICymevexMedia cymevexMediaData)
                {
                    // clone the media object
                    var cymevexMediaClone = (((MediaData)media).CreateWritableClone() as MediaData)!;
                    lastProcessedMediaName = cymevexMediaClone.Name;

                    var cymevexAsset = cymevexMediaData.ToAsset<PictureParkAsset>();

                    // Uses the content id of the first output of the first content selection. If
                    // either list is empty, the item is skipped without being counted as changed
                    // or failed.
                    var assetId = cymevexAsset.ContentSelections.FirstOrDefault()?.Outputs.FirstOrDefault()?.ContentId;

                    if (assetId == null)
                    {
                        // Asset does not exist in Cymevex
                        continue;
                    }

                    PictureParkContentSelection response;
                    try
                    {
                        // Blocks on the async call. An ApiException caught here is logged and
                        // counted as one error, and processing moves to the next item.
                        response = contentClient.GetContentAsync(assetId).GetAwaiter().GetResult();
                    }
                    catch (ApiException apiException)
                    {
                        Logger.Error(apiException.Message, apiException);
                        totalErrors++;
                        continue;
                    }

                    var identifier = cymevexAsset.ConstructExternalIdentifier(assetId);
                    // Finds the content, if any, already mapped to this asset's external
                    // identifier.
                    var mappedId = identityMappingService.Get(identifier);

                    var downloadInfo = pictureParkContentResolver.Resolve(cymevexAsset);
                    // Resolve returns null when no content variant fits, for example when the file
                    // extension is unknown to the CMS or the configured selection name does not
                    // match. The item then counts as an error.
                    if (downloadInfo == null)
                    {
                        Logger.Error("No suitable content variant has been found. Please check if file extension exists in Optimizely and check the DownloadContentSelectionName in appsettings.");
                        totalErrors++;
                        continue;
                    }

                    // Construct a asset model which can be used to save to Media Manager
                    var cymevexAssetData = response.ToCymevexAsset(downloadInfo, jsonSerializerOptions);

                    // The identifier is mapped to a different content item, so this media is a
                    // duplicate. For example, if the mapping points at ID 120 and this item is ID
                    // 345, CheckAndUpdate is applied to item 345, and a true result adds it to the
                    // changed count and to the message as a duplicate of 120. The continue then
                    // skips the normal add-or-update step for this item.
                    if (mappedId != null && mappedId.ContentLink.ID != cymevexMediaClone.ContentLink.ID)
                    {
                        if (cymevexAssetService.CheckAndUpdate(cymevexAssetData, media).Result)
                        {
                            errorMessages = errorMessages + $" - {lastProcessedMediaName} {cymevexMediaClone.ContentLink.ID} is a duplicate of {mappedId.ContentLink.ID}. ";
                            totalChanged++;
                            errorMessages = errorMessages + $" ({cymevexMediaClone.ContentLink.ID})";
                        }
                        continue;
                    }

                    // Download the asset or update the data with latest from PicturePark if needed
                    if (cymevexAssetService.AddOrUpdateAssetAsync(cymevexAssetData, null, ForceUpdate).Result.Updated)
                    {
                        totalChanged++;
                        errorMessages = errorMessages + $" ({cymevexMediaClone.ContentLink.ID})";
                    }
                }
            }
            catch (Exception ex)
            {
                // We don't want it to stop now
                totalErrors++;
                // Any other failure for this item is recorded and the loop goes on, so one bad
                // item does not end the run.
                errorMessages = errorMessages + " Error 1 - " + lastProcessedMediaName + " " + ex.Message;

                Logger.Error("Error during Cymevex asset synchronization " + media.CymevexUrl, ex);
            }

            // Reports progress after each item that was not skipped by a continue.
            OnStatusChanged("Job in progress: Working on " + assetsHandled.ToString() +  " of " + allAssetsCount.ToString() + " assets from Cymevex, updated " + totalChanged.ToString() + " of these with " + totalErrors.ToString() + " failed assets. " + notCymevexAssetsCount.ToString() + " is not from Cymevex.");

        } // End loop all Medias

        // The final text lists the totals and then the collected messages, or "no errors" when
        // none were gathered.
        return "Job Complete. Found a total of " + allAssetsCount.ToString() + " assets from Cymevex, updated " + totalChanged.ToString() + ", " + totalErrors.ToString() + " failed assets. "+ notCymevexAssetsCount.ToString() + " is not from Cymevex. Displaying updated assets and errors if any: " + ( !string.IsNullOrEmpty(errorMessages) ? errorMessages : "no errors" );
    }

    /// <summary>
    /// Yields the direct ICymevexMedia children of the page's asset folder, or nothing when the
    /// page has no asset folder.
    /// </summary>
    public IEnumerable<ICymevexMedia> GetAssets(ContentReference pageLink)
    {
        var assetsFolder = this.contentAssetHelper.GetAssetFolder(pageLink);

        if (assetsFolder is null)
        {
            yield break;
        }

        var mediaDataList = this._contentLoader.GetChildren<ICymevexMedia>(assetsFolder.ContentLink);

        foreach (var media in mediaDataList)
        {
            yield return media;
        }
    }

    /// <summary>
    /// Like GetAssets, but walks every descendant of the asset folder. It loads them in one
    /// GetItems call with auto-detected language and keeps only ICymevexMedia items.
    /// </summary>
    public IEnumerable<ICymevexMedia> GetAssetsRecursive(ContentReference pageLink)
    {
        var assetsFolder = this.contentAssetHelper.GetAssetFolder(pageLink);

        if (assetsFolder is null)
        {
            yield break;
        }

        var attachmentIds = _contentLoader.GetDescendents(assetsFolder.ContentLink);

        foreach (var item in _contentLoader.GetItems(attachmentIds, LanguageSelector.AutoDetect()))
        {
            if (item is ICymevexMedia media)
            {
                yield return media;
            }
        }
    }

    /// <summary>
    /// Collects every descendant of startRoot that loads as PageData into a list first. It then
    /// yields the ICymevexMedia found anywhere under each page's asset folder, skipping pages that
    /// have none.
    /// </summary>
    public IEnumerable<ICymevexMedia> GetAllAssetsAcrossSite(ContentReference startRoot)
    {
        // Get all pages
        var allPages = this._contentLoader
            .GetDescendents(startRoot)
            .Where(r => _contentLoader.TryGet(r, out IContent content) && content is PageData)
            .ToList();

        // Loop pages
        foreach (var pageContentReference in allPages)
        {
            var assetsFolder = this.contentAssetHelper.GetAssetFolder(pageContentReference);

            if (assetsFolder is null)
            {
                continue;
            }

            var attachmentIds = _contentLoader.GetDescendents(assetsFolder.ContentLink);

            foreach (var item in _contentLoader.GetItems(attachmentIds, LanguageSelector.AutoDetect()))
            {
                if (item is ICymevexMedia media)
                {
                    yield return media;
                }
            }
        }
    }

    /// <summary>
    /// Checks that an API key is set and that some loaded assembly holds a concrete, non-interface
    /// type assignable to ICymevexMedia. Types whose names end in "Proxy" are left out, so a
    /// generated proxy alone does not pass the check.
    /// </summary>
    private void ValidateJobSettings()
    {
        if (string.IsNullOrEmpty(options?.Api?.ApiKey))
        {
            throw new ArgumentException("ApiKey is not set. Please give it a value in AppSettings.");
        }

        var cymevexMediaType = typeof(ICymevexMedia);
        if (AppDomain.CurrentDomain.GetAssemblies().SelectMany(s => s.GetTypes()).FirstOrDefault(x => cymevexMediaType.IsAssignableFrom(x)
             & !x.IsInterface & !x.Name.EndsWith("Proxy")) == null)
        {
            throw new ArgumentException($"A content type which implements the interface {nameof(ICymevexMedia)} could not be found.");
        }
    }
}
