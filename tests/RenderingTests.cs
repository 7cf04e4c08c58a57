using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Cymevex.ContentPlatform.Plugins.Optimizely;
using Cymevex.ContentPlatform.Plugins.Optimizely.Interfaces;
using Cymevex.ContentPlatform.Plugins.Optimizely.Media;
using Cymevex.ContentPlatform.Plugins.Optimizely.Property;
using EPiServer;
using EPiServer.Cms.Shell.UI.Rest.Capabilities;
using EPiServer.Cms.Shell.UI.Rest.Models;
using EPiServer.Cms.Shell.UI.Rest.Models.Transforms.Internal;
using EPiServer.Cms.TinyMce.Core;
using EPiServer.Core;
using EPiServer.Shell.Modules;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Web.Routing;
using Example;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.DependencyInjection;

namespace Tests;

/// <summary>A page type of a site, whose properties set the add-on's options for TinyMCE.</summary>
public class ArticlePage : PageData
{
    /// <summary>
    /// This ImageWidth wins over the width the TinyMCE request sends: a request for 300 renders at
    /// 500.
    /// </summary>
    [CymevexConfiguration(ImageWidth = 500)]
    public virtual string MainBody { get; set; }

    /// <summary>
    /// QueryParameters are appended after the width; with no ImageWidth here, the request's width
    /// is kept, giving width=300&amp;format=webp.
    /// </summary>
    [CymevexConfiguration(QueryParameters = "format=webp")]
    public virtual string Teaser { get; set; }
}

public class RenderingTests
{
    [Fact]
    public async Task HtmlHelpers_RenderImageVideoAndLink()
    {
        using var hosts = new Hosts();
        var image = hosts.Content<ImageFile>(await hosts.ImportId("harbour"));
        var video = hosts.Content<VideoFile>(await hosts.ImportId("clip"));
        var document = hosts.Content<DocumentFile>(await hosts.ImportId("brochure"));
        // The helpers are extension methods called on a null IHtmlHelper, so they must not use the
        // helper itself.
        IHtmlHelper html = null;

        // UseCdnUrl switches from the CMS URL to the DAM's view URL, and Width adds a width query;
        // alt comes from CymevexAltText.
        Assert.Equal($"<img alt=\"Boats in a harbour\" src=\"http://localhost:5080/files/harbour.png?width=300\" />",
            html.CymevexImage(image.ContentLink, new { MediaOptions = new { Width = 300, UseCdnUrl = true } }).ToString());
        // Given only the media URL, the video helper finds the media, renders its preview as a
        // fallback image and uses the URL as the source.
        Assert.Equal($"<video controls=\"\"><img alt=\"clip.mp4\" src=\"{video.CymevexPreviewUrl}\" /><source src=\"/content/{video.ContentLink.ID}/clip.mp4\" /></video>",
            html.CymevexVideo(new Url($"/content/{video.ContentLink.ID}/clip.mp4")).ToString());
        Assert.Equal($"<a href=\"/content/{document.ContentLink.ID}/brochure.pdf\">brochure.pdf</a>", html.CymevexMedia(document).ToString());
        // A URL that resolves to no media renders as an empty string.
        Assert.Equal("", html.CymevexImage(new Url("/elsewhere/harbour.png")).ToString());
    }

    [Fact]
    public async Task MediaUrl_AddsQueryValues_KeepsItsSource_AndIgnoresOptionsThatDoNotParse()
    {
        using var hosts = new Hosts();
        var image = hosts.Content<ImageFile>(await hosts.ImportId("harbour"));

        // Attributes set alt, but src is replaced by the media URL; QueryStrings come before
        // QueryParameters and ampersands are HTML-encoded, while a width of 0 adds no width and
        // UseCdnUrl "yes" is no bool, so the CMS URL stays.
        Assert.Equal($"<img alt=\"Harbour\" src=\"/content/{image.ContentLink.ID}/harbour.png?v=2&amp;a=1&amp;b=2\" />", image.CymevexImage(new
        {
            Attributes = new { src = "/other.png", alt = "Harbour" },
            QueryStrings = new { v = 2 },
            QueryParameters = "a=1&b=2",
            MediaOptions = new { Width = 0, UseCdnUrl = "yes" }
        }).ToString());
        // Each option is read on its own: the width that does not parse is dropped while UseCdnUrl
        // still applies, giving the bare DAM URL with the default alt.
        Assert.Equal("<img alt=\"Boats in a harbour\" src=\"http://localhost:5080/files/harbour.png\" />",
            image.CymevexImage(new { MediaOptions = new { Width = "wide", UseCdnUrl = true } }).ToString());
    }

    [Fact]
    public async Task TinyMceTemplates_GiveTheHtmlOfEachMediaType()
    {
        using var hosts = new Hosts();
        var tinyMce = new { isTinyMce = true };

        // With isTinyMce set, the import reply carries ready HTML whose form depends on the media
        // type.
        var image = await TinyMceImport(hosts, "harbour", tinyMce);
        var video = await TinyMceImport(hosts, "clip", tinyMce);
        var document = await TinyMceImport(hosts, "brochure", tinyMce);

        Assert.Equal($"<img alt=\"Boats in a harbour\" src=\"/content/{image.Id}/harbour.png\" />", image.Html);
        var clip = hosts.Content<VideoFile>(video.Id);
        Assert.Equal($"<video controls=\"\"><img alt=\"clip.mp4\" src=\"{clip.CymevexPreviewUrl}\" /><source src=\"{clip.CymevexUrl}\" /></video>", video.Html);
        Assert.Equal($"<a href=\"/content/{document.Id}/brochure.pdf\">brochure.pdf</a>", document.Html);
        // Without front end properties, the reply's html is null.
        Assert.Null((await (await hosts.Import("harbour")).Content.ReadFromJsonAsync<JsonObject>())!["html"]);
    }

    [Fact]
    public async Task TinyMceImageWidth_FromTheRequest_ThePropertysAttribute_TheSettingOr1000()
    {
        // With CDN URLs turned on for TinyMCE, image HTML carries a width query; the width comes
        // from the property's attribute, else the request's imageWidth, else
        // DefaultTinyMceImageWidth, else 1000.
        using (var hosts = new Hosts(("UseImageCdnUrlInTinyMce", "true")))
        {
            Assert.EndsWith("harbour.png?width=1000\" />", (await TinyMceImport(hosts, "harbour", new { isTinyMce = true })).Html);
            Assert.EndsWith("harbour.png?width=300\" />", (await TinyMceImport(hosts, "harbour", new { isTinyMce = true, imageWidth = 300 })).Html);

            var pageId = hosts.SavePage().ID.ToString();
            // propertyName and contentReferenceId point at the page property so its attribute can
            // be read; MainBody's 500 overrides the request's 300.
            Assert.EndsWith("harbour.png?width=500\" />", (await TinyMceImport(hosts, "harbour", new { isTinyMce = true, imageWidth = 300, propertyName = "MainBody", contentReferenceId = pageId })).Html);
            Assert.EndsWith("harbour.png?width=300&amp;format=webp\" />", (await TinyMceImport(hosts, "harbour", new { isTinyMce = true, imageWidth = 300, propertyName = "Teaser", contentReferenceId = pageId })).Html);
        }

        using var configured = new Hosts(("UseImageCdnUrlInTinyMce", "true"), ("DefaultTinyMceImageWidth", "640"));
        Assert.EndsWith("harbour.png?width=640\" />", (await TinyMceImport(configured, "harbour", new { isTinyMce = true })).Html);
        // The setting also reaches the default TinyMCE profile, as the string 640.
        Assert.Equal("640", configured.Get<TinyMceConfiguration>().Default().Settings["imageWidth"]);
    }

    [Fact]
    public void TinyMceProfile_GetsThePluginAndItsSettings_AndTheModuleIsProtected()
    {
        using var hosts = new Hosts();
        var settings = hosts.Get<TinyMceConfiguration>().Default();

        Assert.Equal("http://localhost:5080", settings.Settings["BaseCdnUrl"]);
        Assert.Equal("/EPiServer/Cymevex.ContentPlatform.Plugins.Optimizely/", settings.Settings["pluginPath"]);
        // Without a configured width, the profile holds the number 1000, not a string.
        Assert.Equal(1000, settings.Settings["imageWidth"]);
        // The external plugin is registered under cymevexContentPlatform, with a versioned path
        // below the module root and an init callback.
        var (path, init) = settings.ExternalPlugins["cymevexContentPlatform"];
        Assert.StartsWith("/EPiServer/Cymevex.ContentPlatform.Plugins.Optimizely/", path);
        Assert.EndsWith("/ClientResources/plugin/plugin-tinymce.js", path);

        var editor = new Dictionary<string, object>();
        // init writes the property name and the owning content's id, as a string, into the editor
        // settings.
        init(editor, new ArticlePage { ContentLink = new ContentReference(42) }, "MainBody");
        Assert.Equal("MainBody", editor["PropertyName"]);
        Assert.Equal("42", editor["ContentReferenceId"]);
        // The module is registered as protected exactly once.
        Assert.Single(hosts.Get<ProtectedModuleOptions>().Items, m => m.Name == "Cymevex.ContentPlatform.Plugins.Optimizely");
    }

    [Fact]
    public void EditorDescriptors_AreRegisteredForAllMedia_UnlessSwitchedOff()
    {
        using (var hosts = new Hosts())
        {
            var registry = hosts.Get<MetadataHandlerRegistry>();
            // By default, descriptors cover the CMS's own ui hints for images, videos and commerce
            // media, as well as the add-on's pdf hint.
            Assert.IsType<CymevexImageReferenceEditorDescriptor>(Assert.Single(registry.GetMetadataHandlers(typeof(ContentReference), "image")));
            Assert.IsType<CymevexVideoUrlEditorDescriptor>(Assert.Single(registry.GetMetadataHandlers(typeof(Url), "video")));
            Assert.IsType<CymevexImageUrlEditorDescriptor>(Assert.Single(registry.GetMetadataHandlers(typeof(string), "commercemedia")));
            Assert.IsType<CymevexPdfReferenceEditorDescriptor>(Assert.Single(registry.GetMetadataHandlers(typeof(ContentReference), ContentPlatformUiHint.Pdf)));

            var metadata = new ExtendedMetadata();
            registry.GetMetadataHandlers(typeof(ContentReference), "image").Single().ModifyMetadata(metadata, Array.Empty<Attribute>());
            // The image descriptor swaps in the add-on's thumbnail selector and passes the base
            // CDN URL.
            Assert.Equal("cymevexintegration/editors/CymevexThumbnailSelector", metadata.ClientEditingClass);
            Assert.Equal("http://localhost:5080", metadata.EditorConfiguration["BaseCdnUrl"]);

            var richText = new ExtendedMetadata();
            // For rich text, the attribute's ImageWidth reaches the TinyMCE settings as the string
            // 500.
            Assert.Single(registry.GetMetadataHandlers(typeof(XhtmlString), null)).ModifyMetadata(richText, new Attribute[] { new CymevexConfigurationAttribute { ImageWidth = 500 } });
            var settings = (Dictionary<string, object>)richText.EditorConfiguration["settings"];
            Assert.Equal(("http://localhost:5080", "500"), (settings["BaseCdnUrl"], settings["imageWidth"]));
        }

        // With EnableOnAllMedia off, the built-in hints get no descriptor, and of the add-on's own
        // hints the image URL and image ones keep theirs while video has none.
        using var off = new Hosts(("EnableOnAllMedia", "false"), ("DefaultTinyMceImageWidth", "640"));
        var offRegistry = off.Get<MetadataHandlerRegistry>();
        Assert.Empty(offRegistry.GetMetadataHandlers(typeof(ContentReference), "image"));
        Assert.IsType<CymevexImageUrlEditorDescriptor>(Assert.Single(offRegistry.GetMetadataHandlers(typeof(Url), ContentPlatformUiHint.ImageUrl)));
        Assert.Empty(offRegistry.GetMetadataHandlers(typeof(Url), ContentPlatformUiHint.Video));
        // The Image hint descriptor keeps the stock editor unless the property carries
        // CymevexConfiguration, which switches to the thumbnail selector with its width.
        var descriptor = Assert.Single(offRegistry.GetMetadataHandlers(typeof(ContentReference), ContentPlatformUiHint.Image));

        var plain = new ExtendedMetadata();
        descriptor.ModifyMetadata(plain, Array.Empty<Attribute>());
        Assert.Equal("epi-cms/contentediting/editors/ContentReferenceEditor", plain.ClientEditingClass);
        var configured = new ExtendedMetadata();
        descriptor.ModifyMetadata(configured, new Attribute[] { new CymevexConfigurationAttribute { ImageWidth = 500 } });
        Assert.Equal("cymevexintegration/editors/CymevexThumbnailSelector", configured.ClientEditingClass);
        Assert.Equal("500", configured.EditorConfiguration["imageWidth"]);

        var unconfigured = new ExtendedMetadata();
        // Without the attribute, rich text falls back to DefaultTinyMceImageWidth.
        offRegistry.GetMetadataHandlers(typeof(XhtmlString), null).Single().ModifyMetadata(unconfigured, Array.Empty<Attribute>());
        Assert.Equal("640", ((Dictionary<string, object>)unconfigured.EditorConfiguration["settings"])["imageWidth"]);
    }

    [Fact]
    public async Task AssetPane_GetsItsViewModelFromTheModuleConfigsShellModule()
    {
        using var hosts = new Hosts(("DisableAssetPane", "true"));
        // The shell module's route returns the asset pane's view model with the CDN base, the
        // DisableAssetPane setting and a module path holding the full four-part assembly version.
        var model = await hosts.Client.GetFromJsonAsync<JsonObject>("/EPiServer/Shell/modules/Cymevex.ContentPlatform.Plugins.Optimizely");

        Assert.Equal("http://localhost:5080", (string)model!["baseCdnUrl"]);
        Assert.True(model["plugindisableassetpane"]!.GetValue<bool>());
        Assert.Equal($"/EPiServer/Cymevex.ContentPlatform.Plugins.Optimizely/{typeof(AssetPaneShellModule).Assembly.GetName().Version!.ToString(4)}/", (string)model["pluginmodulepath"]);
    }

    [Fact]
    public async Task ForThisPageFolderResolver_PutsMediaInThePagesAssetFolder_OrTheChosenFolder_OrTheRoot()
    {
        // The services callback swaps in a different folder resolver for this host only.
        using var hosts = new Hosts(s => s.AddScoped<IFolderResolver, ForThisPageFolderResolver>());
        var pageLink = hosts.SavePage();

        // A page id sends the media into that page's asset folder, which then serves as a chosen
        // folder for the clip; with no id, the brochure lands directly under content 3.
        var onPage = hosts.Content<ImageFile>(await hosts.ImportId("harbour", new { contentReferenceId = pageLink.ID.ToString() }));
        var inFolder = hosts.Content<VideoFile>(await hosts.ImportId("clip", new { contentReferenceId = onPage.ParentLink.ID.ToString() }));
        var atRoot = hosts.Content<DocumentFile>(await hosts.ImportId("brochure"));

        Assert.Equal(hosts.Get<ContentAssetHelper>().GetAssetFolder(pageLink).ContentLink, onPage.ParentLink);
        Assert.Equal(onPage.ParentLink, inFolder.ParentLink);
        Assert.Equal(3, atRoot.ParentLink.ID);
    }

    [Fact]
    public async Task EditTree_GivesOtherMediaAThumbnailUrl_AndThumbnailGenerationIsOfferedBut_ForSvg()
    {
        using var hosts = new Hosts();
        var video = hosts.Content<VideoFile>(await hosts.ImportId("clip"));
        var image = hosts.Content<ImageFile>(await hosts.ImportId("harbour"));

        var model = new StructureStoreContentDataModel();
        // TransformInstance needs only the URL resolver here, so every other dependency is null
        // and no children evaluator is given.
        new ThumbnailStructureStoreModelTransform(null, null, null, null, Array.Empty<IHasChildrenEvaluator>(), null, hosts.Get<IUrlResolver>(), null)
            .TransformInstance(video, model, null);
        // The preview segment sits between the content id and the file name, and the Thumbnail
        // property name follows.
        Assert.Equal($"/content/{video.ContentLink.ID}/preview/clip.mp4/Thumbnail", model.ThumbnailUrl);

        var capability = hosts.Get<IEnumerable<IContentCapability>>().OfType<GenerateThumbnailCapability>().Single();
        Assert.True(capability.IsCapable(video));
        Assert.True(capability.IsCapable(image));
        // Thumbnail generation is refused for SVG by the name alone, in any case; the item reuses
        // harbour's binary, so only the name differs.
        Assert.False(capability.IsCapable(new ImageFile { Name = "logo.SVG", BinaryData = image.BinaryData }));
    }

    private static async Task<(int Id, string Html)> TinyMceImport(Hosts hosts, string id, object frontEndProperties)
    {
        // Shared by the TinyMCE tests: returns the new content id and the reply's html, which is
        // null when the reply has none.
        var reply = await (await hosts.Import(id, frontEndProperties)).Content.ReadFromJsonAsync<JsonObject>();
        return (reply!["contentId"]!.GetValue<int>(), (string)reply["html"]);
    }
}
