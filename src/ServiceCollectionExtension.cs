/*
 * Wires the plugin into the host. Options are bound from the "ContentPlatform" configuration
 * section and then from an optional delegate. Scoped services are registered for media handling,
 * asset lookup, TinyMCE templates, folder resolution and the PicturePark content client, and the
 * plugin is listed as a protected module. When requested, the default TinyMCE profile also gets an
 * external plugin script and settings such as the CDN base URL and a default image width, built
 * from the module root path, the assembly name and version, and the bound options.
 */
using Cymevex.ContentPlatform.Plugins.Optimizely.Configuration;
using Cymevex.ContentPlatform.Plugins.Optimizely.Interfaces;
using Cymevex.ContentPlatform.Plugins.Optimizely.Media;
using Cymevex.ContentPlatform.Plugins.Optimizely.Metadata;
using Cymevex.ContentPlatform.Plugins.Optimizely.PicturePark;
using Cymevex.ContentPlatform.Plugins.Optimizely.PicturePark.Metadata;
using Cymevex.ContentPlatform.Plugins.Optimizely.Assets;
using Cymevex.ContentPlatform.Plugins.Optimizely.PicturePark.Apis.Contents;
using Cymevex.ContentPlatform.Plugins.Optimizely.Services;
using Cymevex.ContentPlatform.Plugins.Optimizely.TinyMce;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using EPiServer.Cms.Shell.UI.Rest.Capabilities;
using EPiServer.Cms.Shell.UI.Rest.Models.Transforms;
using Microsoft.Extensions.Options;
using EPiServer.Cms.TinyMce.Core;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Modules;
namespace Cymevex.ContentPlatform.Plugins.Optimizely;

public static class ServiceCollectionExtension
{
    /// <summary>
    /// configureAction is registered after the configuration binding, so values it sets override
    /// those from the "ContentPlatform" section. Pass addToDefaultTinyMCE as false to leave the
    /// default editor profile untouched and call AddCymevexContentPlatformToTinyMCE on a chosen
    /// profile instead.
    /// </summary>
    public static void AddCymevexContentPlatformPlugin(this IServiceCollection services, Action<CymevexOptions> configureAction = null, bool addToDefaultTinyMCE = true)
    {
        var logger = EPiServer.Logging.LogManager.GetLogger();

        services.AddOptions<CymevexOptions>().BindConfiguration(CymevexOptions.ConfigurationSectionName);

        if (configureAction is not null)
        {
            services.Configure(configureAction);
        }

        services.AddCymevexServices();
        services.AddPictureParkServices();
        services.Configure<ProtectedModuleOptions>(pm =>
        {
            // The name check keeps the module list free of duplicates if this method is called
            // more than once, since each call adds another delegate.
            if (!pm.Items.Any(i => i.Name.Equals("Cymevex.ContentPlatform.Plugins.Optimizely", StringComparison.OrdinalIgnoreCase)))
            {
                pm.Items.Add(
                    new ModuleDetails
                    {
                        Name = "Cymevex.ContentPlatform.Plugins.Optimizely",
                        ResourcePath = "{rootpath}{modulename}"
                    }
                );
            }
        });

        logger.Log(EPiServer.Logging.Level.Information,
            "Cymevex.ContentPlatform.Plugins.Optimizely was configured with ProtectedModuleOptions");

        if (addToDefaultTinyMCE)
        {
            // The delegate runs when TinyMceConfiguration is configured, not during this call, so
            // the options are read at that later point.
            services.Configure<TinyMceConfiguration>(config =>
            {
                config.Default().AddCymevexContentPlatformToTinyMCE(services);
            });

            logger.Log(EPiServer.Logging.Level.Information, "Added Cymevex to TinyMceConfiguration");
        }
    }

    private static void AddCymevexServices(this IServiceCollection services)
    {
        services.AddScoped<ICymevexMediaHandler, ImageMediaHandler>();
        services.AddScoped<ICymevexMediaHandler, VideoMediaHandler>();
        services.AddScoped<ICymevexMediaHandler, PdfMediaHandler>();
        services.AddScoped<ICymevexMediaHandlerResolver, CymevexMediaHandlerResolver>();

        services.AddScoped<ICymevexOptionsManager, CymevexOptionsManager>();
        services.AddScoped<ICymevexOptionsValidator, CymevexOptionsValidator>();

        services.AddScoped<ICymevexAssetService, CymevexAssetService>();

        // CymevexTinyMceTemplateResolver receives these three templates in this order and picks
        // one by its MediaType string.
        services.AddScoped<ICymevexTinyMceTemplate, CymevexImageTinyMceTemplate>();
        services.AddScoped<ICymevexTinyMceTemplate, CymevexVideoTinyMceTemplate>();
        services.AddScoped<ICymevexTinyMceTemplate, CymevexPdfTinyMceTemplate>();
        services.AddScoped<ICymevexTinyMceTemplateResolver, CymevexTinyMceTemplateResolver>();

        services.AddScoped<IFolderResolver, DateTimeFolderResolver>();

        services.AddScoped<IModelTransform, ThumbnailStructureStoreModelTransform>();
        services.AddScoped<IContentCapability, GenerateThumbnailCapability>();
    }

    private static void AddPictureParkServices(this IServiceCollection services)
    {
        services.AddScoped<IPictureParkContentResolver, PictureParkContentResolver>();
        services.AddScoped<IImageUrlResolver, PictureParkImageUrlResolver>();
        services.AddScoped<IMetadataSynchronizer, PictureParkMetadataSynchronizer>();
        services.AddScoped<IPictureParkContentClient, PictureParkContentClient>();
    }

    /// <summary>
    /// A provider is built from services, and disposed on return, to read
    /// ProtectedModuleOptions.RootPath and the bound CymevexOptions, which supply the script URL
    /// and the editor settings.
    /// </summary>
    public static void AddCymevexContentPlatformToTinyMCE(this TinyMceSettings tinySettings, IServiceCollection services)
    {
        using var provider = services.BuildServiceProvider();
        var rootPath = provider.GetInstance<ProtectedModuleOptions>().RootPath;
        var cymevexOptions = provider.GetInstance<IOptions<CymevexOptions>>().Value;
        var pluginName = typeof(CymevexOptions).Assembly.GetName().Name;
        var normalizedRootPath = NormalizeModulePath(rootPath);
        var pluginPath = normalizedRootPath + pluginName + "/";
        // With a root path of "/modules/", the result is "/modules/{assembly name}/{four-part
        // version}/ClientResources/plugin/plugin-tinymce.js", so the path changes with each
        // assembly version.
        var pluginFilePath = pluginPath + VersionResolver.Resolve(realVersion: false) + "/ClientResources/plugin/plugin-tinymce.js";
        // imageWidth is sent as a string when DefaultTinyMceImageWidth is positive and as the
        // number 1000 otherwise, the same fallback the image template uses.
        tinySettings
            .AddExternalPlugin("cymevexContentPlatform", pluginFilePath, (settings, content, propertyName) =>
            {
                // Runs for each editor instance. The property name and content link, with an empty
                // string when the content or its link is null, use the same names as the
                // FrontEndProperties members the templates read.
                settings["PropertyName"] = propertyName;
                settings["ContentReferenceId"] = content?.ContentLink?.ToString() ?? string.Empty;
            })
            .AddSetting("BaseCdnUrl", cymevexOptions.BaseCdnUrl)
            .AddSetting("pluginPath", pluginPath)
            .AddSetting("pluginVersion", VersionResolver.Resolve(realVersion: true))
            .AddSetting("imageWidth", cymevexOptions.DefaultTinyMceImageWidth > 0 ? cymevexOptions.DefaultTinyMceImageWidth.ToString() : (object)1000);
    }

    /// <summary>
    /// Makes the root path absolute with one trailing slash: null or blank gives "/", "~/modules"
    /// gives "/modules/", and "modules" gives "/modules/".
    /// </summary>
    private static string NormalizeModulePath(string rootPath)
    {
        if (string.IsNullOrWhiteSpace(rootPath))
        {
            return "/";
        }

        var normalized = rootPath.Trim().Replace("~/", "/");
        if (!normalized.StartsWith('/'))
        {
            normalized = "/" + normalized;
        }

        if (!normalized.EndsWith('/'))
        {
            normalized += "/";
        }

        return normalized;
    }
}
