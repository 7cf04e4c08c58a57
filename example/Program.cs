// Example host: a small site that loads the add-on into the CMS stand-in (stubs/Cms), the way the
// CMS loads it: its services, the add-on's registration, its initialization module and its
// controllers. Requests are signed in as an editor, and the two scheduled jobs run on request.
using System.Security.Claims;
using Cymevex.ContentPlatform.Plugins.Optimizely;
using Cymevex.ContentPlatform.Plugins.Optimizely.Events;
using Cymevex.ContentPlatform.Plugins.Optimizely.Jobs;
using EPiServer;
using EPiServer.Cms.Shell.UI.ObjectEditing.Internal;
using EPiServer.Cms.TinyMce.Core;
using EPiServer.Core;
using EPiServer.Core.Internal;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Blobs;
using EPiServer.Framework.Initialization;
using EPiServer.Framework.Web;
using EPiServer.ImageLibrary;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Configuration;
using EPiServer.Shell.Modules;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Web;
using EPiServer.Web.Routing;
using Microsoft.Extensions.Options;

var builder = WebApplication.CreateBuilder(args);
// As in the CMS, the jobs and the HTML helpers take the add-on's scoped services from the service locator.
builder.Host.UseDefaultServiceProvider(options => options.ValidateScopes = false);
var services = builder.Services;

services.AddHttpClient();
services.AddSingleton<IContentTypeRepository, ContentTypeRepository>();
services.AddSingleton<InMemoryContentRepository>();
services.AddSingleton<IContentRepository>(s => s.GetRequiredService<InMemoryContentRepository>());
services.AddSingleton<IContentLoader>(s => s.GetRequiredService<InMemoryContentRepository>());
services.AddSingleton<IdentityMappingService>();
services.AddSingleton<UrlResolver>();
services.AddSingleton<IUrlResolver>(s => s.GetRequiredService<UrlResolver>());
services.AddSingleton<IBlobFactory, MemoryBlobFactory>();
services.AddSingleton<IImageService, CopyImageService>();
services.AddSingleton<IMimeTypeResolver, MimeTypeResolver>();
services.AddSingleton<IUrlSegmentCreator, UrlSegmentCreator>();
services.AddSingleton<ContentMediaResolver>();
services.AddSingleton<ContentAssetHelper>();
services.AddSingleton<UIOptions>();
services.AddSingleton<MetadataHandlerRegistry>();
services.AddSingleton<FileExtensionsResolver>();
services.AddSingleton(s => s.GetRequiredService<IOptions<ProtectedModuleOptions>>().Value);
services.AddSingleton<ModuleTable>();
services.AddSingleton(s => s.GetRequiredService<IOptions<TinyMceConfiguration>>().Value);
services.AddSingleton<ServiceAccessor<TinyMceConfiguration>>(s => s.GetRequiredService<TinyMceConfiguration>);
services.AddServiceConfigurations(typeof(CymevexEvents).Assembly);
services.AddControllersWithViews().AddApplicationPart(typeof(ServiceCollectionExtension).Assembly);

services.AddCymevexContentPlatformPlugin();

var app = builder.Build();
new InitializationEngine(app.Services).Initialize(typeof(CymevexInitializableModule).Assembly);

// Stand-in for the CMS sign-in: every request is an editor's.
app.Use((context, next) =>
{
    context.User = new ClaimsPrincipal(new ClaimsIdentity(
        new[] { new Claim(ClaimTypes.Name, "editor"), new Claim(ClaimTypes.Role, "WebEditors") }, "CmsStandIn"));
    return next(context);
});
app.UseAuthorization();

app.MapControllerRoute("default", "{controller}/{action}");
// The view model the editor UI asks of a shell module, such as the add-on's asset pane.
app.MapGet("/EPiServer/Shell/modules/{name}", (string name, ModuleTable modules) =>
    modules.TryGetModule(name, out var module) ? Results.Json((object)module.CreateViewModel(modules, null)) : Results.NotFound());
app.MapPost("/jobs/synchronize", () => new CymevexUpdateScheduledJob().Execute());
app.MapPost("/jobs/synchronize-force", () => new CymevexUpdateScheduledJobForce().Execute());
// The file of a media item, at the address the URL resolver gives it.
app.MapGet("/content/{id:int}/{**segment}", (int id, IContentLoader contentLoader, IMimeTypeResolver mimeTypes) =>
    contentLoader.TryGet<MediaData>(new ContentReference(id), out var media) && media.BinaryData != null
        ? Results.Stream(media.BinaryData.OpenRead(), mimeTypes.GetMimeMapping(Path.GetExtension(media.BinaryData.ID.AbsolutePath)))
        : Results.NotFound());

app.Run();
