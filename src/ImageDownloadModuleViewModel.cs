/*
 * Builds the view model for the asset pane module. At construction it reads the current plugin
 * options through the service locator. It then copies the CDN base address, the asset-pane disable
 * flag and the version-based resource paths into public properties.
 */
using EPiServer.Framework.Web.Resources;
using EPiServer.ServiceLocation;
using EPiServer.Shell;
using EPiServer.Shell.Modules;
using Cymevex.ContentPlatform.Plugins.Optimizely.Configuration;

namespace Cymevex.ContentPlatform.Plugins.Optimizely
{
    public class ImageDownloadModuleViewModel : ModuleViewModel
    {
        public ImageDownloadModuleViewModel(ShellModule shellModule, IClientResourceService clientResourceService) : base(shellModule, clientResourceService)
        {
            var options = ServiceLocator.Current.GetInstance<ICymevexOptionsManager>().GetCurrentOptions();

            pluginversion = VersionResolver.Resolve(true);
            plugindisableassetpane = options.DisableAssetPane;
            baseCdnUrl = options.BaseCdnUrl;
            pluginpath = Paths.ToResource(typeof(ImageDownloadModuleViewModel), string.Empty);
            // Joins the resource root, the resolved version string and a trailing slash, so module
            // resources resolve under a folder named after the version. An empty version leaves
            // the root followed by a single slash.
            pluginmodulepath = pluginpath + pluginversion + "/";
        }

        public string baseCdnUrl { get; set; }


        public string pluginversion { get; set; }

        public bool plugindisableassetpane { get; set; }

        public string pluginpath { get; set; }

        public string pluginmodulepath { get; set; }
    }
}
