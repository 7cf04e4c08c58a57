/*
 * Registers the asset pane as a shell module whose client view model is an
 * ImageDownloadModuleViewModel, so the pane gets the plugin's options and resource paths instead
 * of the default module model.
 */
using EPiServer.Framework.Web.Resources;
using EPiServer.Shell.Modules;

namespace Cymevex.ContentPlatform.Plugins.Optimizely
{
    public class AssetPaneShellModule : ShellModule
    {
        public AssetPaneShellModule(string name, string routeBasePath, string resourceBasePath) : base(name, routeBasePath, resourceBasePath)
        {
        }

        public override ModuleViewModel CreateViewModel(ModuleTable moduleTable, IClientResourceService clientResourceService)
        {
            return new ImageDownloadModuleViewModel(this, clientResourceService);
        }
    }
}
