using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Cymevex.ContentPlatform.Plugins.Optimizely.Events;
using Cymevex.ContentPlatform.Plugins.Optimizely.Extensions;
using Cymevex.ContentPlatform.Plugins.Optimizely.Metadata;
using Cymevex.ContentPlatform.Plugins.Optimizely.Models;
using Cymevex.ContentPlatform.Plugins.Optimizely.PicturePark;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using Example;

namespace Tests;

public class ApiTests
{
    [Fact]
    public async Task Greeting()
    {
        using var hosts = new Hosts();
        // /Api/Index answers a fixed greeting, which shows the add-on's controller is routed in
        // the example site.
        Assert.Equal("Hello PicturePark", await hosts.Client.GetStringAsync("/Api/Index"));
    }

    [Fact]
    public async Task Import_CreatesMediaWithFileAndMetadata_ThenUpdatesItWhenTheFileChanges()
    {
        using var hosts = new Hosts();

        // The first import of a DAM id creates the media, and the reply flags it updated and gives
        // the CMS edit URL built from the new content id.
        var created = await (await hosts.Import("harbour")).Content.ReadFromJsonAsync<JsonObject>();
        var id = created!["contentId"]!.GetValue<int>();
        Assert.True(created["updated"]!.GetValue<bool>());
        Assert.Equal($"/episerver/cms/edit/{id}", (string)created["url"]);
        var media = hosts.Content<ImageFile>(id);
        Assert.Equal("harbour.png", media.Name);
        // ReadBytes(1000) reads at most 1000 bytes, so this equality holds only while the fixture
        // file is no larger than that.
        Assert.Equal(Hosts.DamFile("harbour.png"), new BinaryReader(media.BinaryData.OpenRead()).ReadBytes(1000));
        Assert.Equal("The harbour at dawn", media.Description);
        Assert.Equal("Boats in a harbour", media.CymevexAltText);
        // The DAM JSON is stored on the media, ToAsset reads it back, and the first output's
        // ContentId still names the DAM content.
        Assert.Equal("harbour", media.ToAsset<PictureParkAsset>().ContentSelections.Single().Outputs.First().ContentId);

        var updated = await (await hosts.Import("harbour", change: c => c["outputs"]![0]!["detail"]!["sha1Hash"] = "changed")).Content.ReadFromJsonAsync<JsonObject>();
        Assert.True(updated!["updated"]!.GetValue<bool>());
        Assert.Equal(id, updated["contentId"]!.GetValue<int>());
        Assert.Equal("changed", hosts.Content<ImageFile>(id).CymevexContentHash);
    }

    [Fact]
    public async Task Import_OfAnUnchangedAsset_LeavesTheMediaAsItIs_AndOfAMappedMediaThatIsGoneAnswersUnchanged()
    {
        using var hosts = new Hosts();
        var id = await hosts.ImportId("harbour");
        // The blob ID identifies the stored binary, so an ID that is unchanged later shows the
        // file was not rewritten.
        var blob = hosts.Content<ImageFile>(id).BinaryData.ID;
        // Maps the brochure's external identifier to content 999 without importing it, and the
        // DocumentFile is never saved, so that import finds a mapping whose media is not in the
        // repository.
        hosts.Get<IdentityMappingService>().MapContent(MappedIdentity.ConstructExternalIdentifier("Cymevex.ContentPlatform", "brochure"), new DocumentFile { ContentLink = new ContentReference(999) });

        var again = await (await hosts.Import("harbour")).Content.ReadFromJsonAsync<JsonObject>();
        var gone = await hosts.Import("brochure", new { isTinyMce = true });

        // A second import with an identical hash reports updated false and keeps the same blob.
        Assert.False(again!["updated"]!.GetValue<bool>());
        Assert.Equal(blob, hosts.Content<ImageFile>(id).BinaryData.ID);
        // The import whose mapped media is gone does not error: it answers 200 with the mapped
        // content id 999.
        Assert.Equal(HttpStatusCode.OK, gone.StatusCode);
        Assert.Equal(999, (await gone.Content.ReadFromJsonAsync<JsonObject>())!["contentId"]!.GetValue<int>());
    }

    [Fact]
    public async Task Import_WithoutADownloadVariant_IsBadRequest()
    {
        using var hosts = new Hosts();
        // output: 1 posts the brochure's second output in place of its first, and the add-on
        // rejects that import as having no suitable variant.
        var response = await hosts.Import("brochure", output: 1);
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains("No suitable content variant", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Import_WithoutApiKey_FailsWithTheConfigurationMessage()
    {
        // Hosts prefixes each key with ContentPlatform:, so this clears
        // ContentPlatform:Api:ApiKey; the import then fails with 500 and a message about
        // configuration.
        using var hosts = new Hosts(("Api:ApiKey", ""));
        var response = await hosts.Import("harbour");
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Contains("didn't complete the Cymevex configuration", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Import_OfAnExtensionNoMediaTypeTakes_Fails()
    {
        // Replaces the extension list of media type entry 2 with .docx, after which the brochure's
        // import is expected to be refused with 400.
        using var hosts = new Hosts(("MediaTypes:2:FileExtensions", ".docx"));
        var response = await hosts.Import("brochure");
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
    }

    [Fact]
    public async Task Thumbnail_IsMadeFromThePreview_ForMediaOtherThanImages()
    {
        using var hosts = new Hosts();
        var document = hosts.Content<DocumentFile>(await hosts.ImportId("brochure"));
        var image = hosts.Content<ImageFile>(await hosts.ImportId("harbour"));

        // A document gets its thumbnail from the DAM's preview file, compared within the first
        // 1000 bytes, while an image is left without one.
        Assert.Equal(Hosts.DamFile("brochure-preview.png"), new BinaryReader(document.Thumbnail.OpenRead()).ReadBytes(1000));
        Assert.Null(image.Thumbnail);
    }

    [Fact]
    public async Task Folders_YearAndMonthByDefault_TheChosenFolderWhenNamed_AndAMoveOnReimport()
    {
        using var hosts = new Hosts();
        var repository = hosts.Get<IContentRepository>();
        // GetDefault only builds a new folder under content 3; Save assigns its id, whose string
        // form the front end passes as contentReferenceId.
        var chosen = repository.GetDefault<ContentFolder>(new ContentReference(3));
        chosen.Name = "Chosen";
        var chosenId = repository.Save(chosen).ID.ToString();

        var dated = hosts.Content<ImageFile>(await hosts.ImportId("harbour"));
        var month = repository.Get<ContentFolder>(dated.ParentLink);
        var year = repository.Get<ContentFolder>(month.ParentLink);
        // With no folder named, media lands in a month folder inside a year folder under content
        // 3; the names come from ToString, so month 3 is "3", not "03".
        Assert.Equal((DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(), 3), (month.Name, year.Name, year.ParentLink.ID));

        // Naming a folder through contentReferenceId puts the media straight into it.
        var named = hosts.Content<DocumentFile>(await hosts.ImportId("brochure", new { contentReferenceId = chosenId }));
        Assert.Equal(chosenId, named.ParentLink.ID.ToString());

        // Importing the existing harbour again with a folder named moves the same media item, so
        // its id is unchanged and its parent becomes the chosen folder.
        await hosts.ImportId("harbour", new { contentReferenceId = chosenId });
        Assert.Equal(chosenId, hosts.Content<ImageFile>(dated.ContentLink.ID).ParentLink.ID.ToString());
    }

    [Fact]
    public async Task Events_DownloadingCanCancelTheImport_DownloadedTellsOfTheSavedMedia()
    {
        using var hosts = new Hosts();
        // A Downloading handler can cancel with a reason; the import then answers 500 with that
        // reason as the whole body and saves nothing, so OnContentDownloaded never fires.
        EventHandler<CymevexContentEventArgs> cancel = (_, e) => { e.CancelAction = true; e.CancelReason = "Held back by the site"; };
        var downloaded = new List<IContent>();
        EventHandler<CymevexContentEventArgs> tell = (_, e) => downloaded.Add(e.Content);
        // The events are reached through the type and not through a host, so handlers added here
        // would stay attached for later tests; the finally block detaches both, and removing
        // cancel again covers a failure before its first removal.
        CymevexEvents.Instance.OnContentDownloading += cancel;
        CymevexEvents.Instance.OnContentDownloaded += tell;
        try
        {
            var cancelled = await hosts.Import("harbour");
            Assert.Equal(HttpStatusCode.InternalServerError, cancelled.StatusCode);
            Assert.Equal("Held back by the site", await cancelled.Content.ReadAsStringAsync());
            Assert.Empty(downloaded);

            CymevexEvents.Instance.OnContentDownloading -= cancel;
            var id = await hosts.ImportId("harbour");
            // Once the cancelling handler is removed, the import saves, and OnContentDownloaded
            // fires exactly once, carrying the saved media.
            Assert.Equal(id, Assert.Single(downloaded).ContentLink.ID);
        }
        finally
        {
            CymevexEvents.Instance.OnContentDownloading -= cancel;
            CymevexEvents.Instance.OnContentDownloaded -= tell;
        }
    }

    [Fact]
    public async Task Webhook_RewritesMappedMedia_Answers404ForUnknownContent_And500WhenTheDamLostTheAsset()
    {
        using var hosts = new Hosts();
        var id = await hosts.ImportId("harbour");
        var blob = hosts.Content<ImageFile>(id).BinaryData.ID;
        // Rewrites the clip's stored DAM JSON to name gone.mp4 in place of clip.mp4, so the
        // webhook's refresh of the clip is expected to fail.
        var clip = (VideoFile)hosts.Content<VideoFile>(await hosts.ImportId("clip")).CreateWritableClone();
        clip.CymevexJson = clip.CymevexJson.Replace("/files/clip.mp4", "/files/gone.mp4");
        hosts.Get<IContentRepository>().Save(clip);

        // The webhook takes the DAM id in the contentid query: harbour is mapped, brochure was
        // never imported in this host, and clip carries the broken file name.
        var mapped = await hosts.Client.PostAsync("/api/cymevex-alto/webhooks?contentid=harbour", null);
        var unmapped = await hosts.Client.PostAsync("/api/cymevex-alto/webhooks?contentid=brochure", null);
        var lost = await hosts.Client.PostAsync("/api/cymevex-alto/webhooks?contentid=clip", null);

        Assert.Equal("Updated 1 assets", await mapped.Content.ReadAsStringAsync());
        // A successful webhook rewrites the binary, so the blob ID changes.
        Assert.NotEqual(blob, hosts.Content<ImageFile>(id).BinaryData.ID);
        Assert.Equal(HttpStatusCode.NotFound, unmapped.StatusCode);
        Assert.Equal(HttpStatusCode.InternalServerError, lost.StatusCode);
        Assert.Equal("Webhook processing failed", await lost.Content.ReadAsStringAsync());
        // The failed webhook leaves the clip's existing file still served.
        Assert.Equal(HttpStatusCode.OK, (await hosts.Client.GetAsync($"/content/{clip.ContentLink.ID}/clip.mp4")).StatusCode);
    }

    [Fact]
    public async Task PluginPage_IsServedToEditors()
    {
        using var hosts = new Hosts();
        var response = await hosts.Client.GetAsync("/plugin/cymevex/index");
        response.EnsureSuccessStatusCode();
        // The page is checked only for its cymevex-plugin element id.
        Assert.Contains("id=\"cymevex-plugin\"", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task MetadataSync_FollowsIndexesAndCollectedArrays_AndSkipsMappingsThatFail()
    {
        // Every key set below is a mapping of media type entry 0, whose name is a property of
        // harbour's ImageFile and whose value is a path into the DAM content.
        const string Mappings = "MediaTypes:0:MetadataPropertyMappings:";
        using (var hosts = new Hosts((Mappings + "Description", "metadata.people[1].name"), (Mappings + "CymevexAltText", "metadata.people.name[0]")))
        {
            // people[1].name picks the second person's name, while people.name[0] first collects
            // every person's name into a list and then takes its first entry.
            var media = hosts.Content<ImageFile>(await hosts.ImportId("harbour"));
            Assert.Equal("Bo", media.Description);
            Assert.Equal("Ann", media.CymevexAltText);
        }

        // Mappings that fail are skipped without failing the import: a whole array for a string
        // property, index 2 of a two-item keywords list, and a property named Nope that the type
        // lacks.
        using var failing = new Hosts((Mappings + "Description", "metadata.keywords"), (Mappings + "CymevexAltText", "metadata.keywords[2]"), (Mappings + "Nope", "metadata.keywords[1]"));
        var synchronized = failing.Content<ImageFile>(await failing.ImportId("harbour"));
        Assert.Null(synchronized.Description);
        Assert.Null(synchronized.CymevexAltText);
        // The skipped mappings leave the stored metadata as it came, keywords included.
        Assert.Equal(new[] { "boats", "dawn" }, ((System.Text.Json.JsonElement)synchronized.ToAsset<PictureParkAsset>().ContentSelections.Single().Metadata!).GetProperty("keywords").EnumerateArray().Select(k => k.GetString()));

        var measured = new MeasuredImage();
        // Called directly with its own mappings and an asset holding only a content id; collected
        // number arrays fill double[] properties, whole numbers included.
        await failing.Get<IMetadataSynchronizer>().SyncMetadataAsync(measured, new CymevexAsset { ContentId = "harbour" }, new() { ["Depths"] = "metadata.depths", ["Heights"] = "metadata.people.height" });
        Assert.Equal(new[] { 2, 3.5 }, measured.Depths);
        Assert.Equal(new[] { 1.7, 2 }, measured.Heights);
    }

    /// <summary>A site's image type with number-list properties that metadata can fill.</summary>
    public class MeasuredImage : ImageData
    {
        /// <summary>
        /// Filled only in memory by the direct SyncMetadataAsync call; a MeasuredImage is never
        /// saved.
        /// </summary>
        public double[] Depths { get; set; }
        public double[] Heights { get; set; }
    }
}
