/*
 * Runs the synchronize and force-synchronize jobs through their host routes and checks the summary
 * text each run returns and the media it leaves. ImportStale imports harbour and then backdates
 * the audit stored on the media, so the next plain synchronize sees the DAM's copy as newer. A
 * plain run updates only media the DAM changed since, while a force run rewrites every imported
 * item. One test builds the force job directly so it can be stopped before it runs.
 */
using System.Net;
using System.Text.Json.Nodes;
using Cymevex.ContentPlatform.Plugins.Optimizely.Extensions;
using Cymevex.ContentPlatform.Plugins.Optimizely.Jobs;
using Cymevex.ContentPlatform.Plugins.Optimizely.PicturePark;
using EPiServer;
using EPiServer.Core;
using Example;

namespace Tests;

public class JobTests
{
    /// <summary>
    /// Routes of the example site that run a job and answer its summary text; RunJob fails the test
    /// on any status that is not a success.
    /// </summary>
    private const string Synchronize = "/jobs/synchronize";
    private const string Force = "/jobs/synchronize-force";

    /// <summary>Imports harbour and dates its stored asset before the DAM's last change, as if imported earlier.</summary>
    private static async Task<int> ImportStale(Hosts hosts)
    {
        var id = await hosts.ImportId("harbour");
        var media = (ImageFile)hosts.Content<ImageFile>(id).CreateWritableClone();
        var json = JsonNode.Parse(media.CymevexJson)!;
        json["audit"]!["modificationDate"] = "2026-01-01T00:00:00Z";
        media.CymevexJson = json.ToJsonString();
        hosts.Get<IContentRepository>().Save(media);
        return id;
    }

    [Fact]
    public async Task Synchronize_RefreshesMediaWhoseAssetChangedInTheDam_ThenFindsNothingNew()
    {
        using var hosts = new Hosts();
        var id = await ImportStale(hosts);

        // The first run updates the stale item and copies the DAM's audit over the stored one, so
        // the second run finds the dates equal and updates nothing.
        var first = await hosts.RunJob(Synchronize);
        var second = await hosts.RunJob(Synchronize);

        Assert.StartsWith("Job Complete. Found a total of 1 assets from Cymevex, updated 1, 0 failed assets.", first);
        Assert.StartsWith("Job Complete. Found a total of 1 assets from Cymevex, updated 0, 0 failed assets.", second);
        // The stored modification date now equals the DAM's, compared in UTC.
        Assert.Equal(new DateTime(2026, 12, 1, 10, 30, 0), hosts.Content<ImageFile>(id).ToAsset<PictureParkAsset>().Audit!.ModificationDate.ToUniversalTime());
    }

    [Fact]
    public async Task Synchronize_WithASiteEntryForTheCurrentSite_KeepsTheGlobalApiSettings()
    {
        // This Sites entry sets its own root folder and media types but no Api keys; the job still
        // updating 1 shows the API settings are taken from the global section.
        using var hosts = new Hosts(("Sites:0:SiteId", Guid.Empty.ToString()), ("Sites:0:RootFolderId", "3"),
            ("Sites:0:MediaTypes:0:Name", "Image"), ("Sites:0:MediaTypes:0:FileExtensions", ".png"));
        await ImportStale(hosts);

        Assert.StartsWith("Job Complete. Found a total of 1 assets from Cymevex, updated 1, 0 failed assets.", await hosts.RunJob(Synchronize));
    }

    [Fact]
    public async Task ForceSynchronize_RewritesEveryMedia_AndLeavesItSynchronizable()
    {
        using var hosts = new Hosts();
        var id = await hosts.ImportId("harbour");
        var blob = hosts.Content<ImageFile>(id).BinaryData.ID;

        // Force updates even an unchanged item, so the blob is rewritten.
        Assert.StartsWith("Job Complete. Found a total of 1 assets from Cymevex, updated 1, 0 failed assets.", await hosts.RunJob(Force));
        Assert.NotEqual(blob, hosts.Content<ImageFile>(id).BinaryData.ID);
        // After the rewrite the stored content selection still carries the DAM id, so a second
        // force run and the webhook for harbour still find the item.
        Assert.Equal("harbour", hosts.Content<ImageFile>(id).ToAsset<PictureParkAsset>().ContentSelections.Single().Id);
        Assert.StartsWith("Job Complete. Found a total of 1 assets from Cymevex, updated 1,", await hosts.RunJob(Force));
        Assert.Equal(HttpStatusCode.OK, (await hosts.Client.PostAsync("/api/cymevex-alto/webhooks?contentid=harbour", null)).StatusCode);
    }

    [Fact]
    public async Task Job_WithNothingImported_SaysSo_AndWithoutApiKey_IsRefused()
    {
        using (var hosts = new Hosts())
        {
            Assert.Equal("No files from Cymevex found", await hosts.RunJob(Synchronize));
        }

        // With the API key cleared, both job routes answer 500; PostAsync is used because RunJob
        // would throw on that status.
        using var unconfigured = new Hosts(("Api:ApiKey", ""));
        Assert.Equal(HttpStatusCode.InternalServerError, (await unconfigured.Client.PostAsync(Synchronize, null)).StatusCode);
        Assert.Equal(HttpStatusCode.InternalServerError, (await unconfigured.Client.PostAsync(Force, null)).StatusCode);
    }

    [Fact]
    public async Task Job_CountsAnAssetTheDamNoLongerHolds_AsFailed()
    {
        using var hosts = new Hosts();
        // Rewrites the DAM id and every output's contentId to gone before the import, so the job's
        // later lookup of that id fails and the item counts as failed, not updated.
        await hosts.ImportId("harbour", change: c =>
        {
            c["id"] = "gone";
            foreach (var output in c["outputs"]!.AsArray()) output!["contentId"] = "gone";
        });

        Assert.Contains("updated 0, 1 failed assets.", await hosts.RunJob(Synchronize));
    }

    [Fact]
    public async Task Job_FindsMediaInAPagesAssetFolder()
    {
        using var hosts = new Hosts();
        // Media in a page's asset folder, outside the year and month folders, are still found;
        // nothing changed, so 0 are updated.
        var assets = hosts.Get<ContentAssetHelper>().GetOrCreateAssetFolder(hosts.SavePage());
        await hosts.ImportId("brochure", new { contentReferenceId = assets.ContentLink.ID.ToString() });

        Assert.StartsWith("Job Complete. Found a total of 1 assets from Cymevex, updated 0, 0 failed assets.", await hosts.RunJob(Synchronize));
    }

    [Fact]
    public async Task Job_UpdatesACopyOfImportedMedia_AsADuplicate()
    {
        using var hosts = new Hosts();
        var repository = hosts.Get<IContentRepository>();
        var id = await ImportStale(hosts);
        // Saving a clone with an empty content link creates a second item carrying the same stored
        // asset; the job reports it as a duplicate of the original and, both being stale, updates
        // both.
        var copy = (ImageFile)hosts.Content<ImageFile>(id).CreateWritableClone();
        copy.ContentLink = ContentReference.EmptyReference;
        var copyId = repository.Save(copy).ID;

        var result = await hosts.RunJob(Synchronize);

        Assert.Contains($"{copyId} is a duplicate of {id}", result);
        Assert.Contains("updated 2, 0 failed assets.", result);
    }

    [Fact]
    public async Task Job_StoppedBeforeAnItem_EndsWithoutUpdating()
    {
        using var hosts = new Hosts();
        var id = await hosts.ImportId("harbour");
        var blob = hosts.Content<ImageFile>(id).BinaryData.ID;
        // Built with new rather than through its route, so Stop can be called before Execute; the
        // job then returns the stop message and leaves the binary untouched.
        var job = new CymevexUpdateScheduledJobForce();

        job.Stop();

        Assert.Equal("Stop of job was called", job.Execute());
        Assert.Equal(blob, hosts.Content<ImageFile>(id).BinaryData.ID);
    }
}
