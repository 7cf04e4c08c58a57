/*
 * Runs at CMS start-up after the framework's initialization module and attaches the plugin's asset
 * pickers to the editing UI by registering editor descriptors for property types and UI hints. The
 * string picker for the commercemedia hint is registered unless commerce options exist and ask to
 * prevent it. The image, video and mediafile pickers for ContentReference and Url properties are
 * registered only when EnableOnAllMedia is on. Each registration uses PlaceLast, so the plugin's
 * descriptor is applied after any others for the same type and hint.
 */
using EPiServer;
using EPiServer.Cms.Shell.UI.ObjectEditing.EditorDescriptors;
using EPiServer.Cms.Shell.UI.ObjectEditing.Internal;
using EPiServer.Core;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using EPiServer.Web;
using Cymevex.ContentPlatform.Plugins.Optimizely.Configuration;
using Cymevex.ContentPlatform.Plugins.Optimizely.Property;
using Microsoft.Extensions.DependencyInjection;

namespace Cymevex.ContentPlatform.Plugins.Optimizely
{
    [InitializableModule]
    [ModuleDependency(typeof(InitializationModule))]
    public class CymevexInitializableModule : IInitializableModule
    {
        public void Initialize(InitializationEngine context)
        {
            // TryGetExistingInstance leaves commerceOptions null when no commerce options are
            // registered, and the check below treats that as permission to register the commerce
            // picker.
            ServiceLocator.Current.TryGetExistingInstance<CymevexCommerceOptions>(out var commerceOptions);
            ServiceLocator.Current.TryGetExistingInstance<ICymevexOptionsManager>(out var cymevexOptionsManager);

            var extensionsResolver = ServiceLocator.Current.GetInstance<FileExtensionsResolver>();

            var metadataHandlerRegistry = ServiceLocator.Current.GetInstance<MetadataHandlerRegistry>();

            if (commerceOptions is null || !commerceOptions.PreventCommerceEditorIntegration)
                metadataHandlerRegistry.RegisterMetadataHandler(typeof(string), new CymevexImageUrlEditorDescriptor(cymevexOptionsManager, extensionsResolver), "commercemedia", EditorDescriptorBehavior.PlaceLast);

            if (cymevexOptionsManager.GetRequiredOptions().EnableOnAllMedia)
            {
                metadataHandlerRegistry.RegisterMetadataHandler(typeof(ContentReference), new CymevexImageReferenceEditorDescriptor(cymevexOptionsManager, extensionsResolver), "image", EditorDescriptorBehavior.PlaceLast);
                metadataHandlerRegistry.RegisterMetadataHandler(typeof(Url), new CymevexImageUrlEditorDescriptor(cymevexOptionsManager, extensionsResolver), "image", EditorDescriptorBehavior.PlaceLast);

                metadataHandlerRegistry.RegisterMetadataHandler(typeof(ContentReference), new CymevexVideoReferenceEditorDescriptor(cymevexOptionsManager), "video", EditorDescriptorBehavior.PlaceLast);
                metadataHandlerRegistry.RegisterMetadataHandler(typeof(Url), new CymevexVideoUrlEditorDescriptor(cymevexOptionsManager), "video", EditorDescriptorBehavior.PlaceLast);

                // Media-file content references reuse the image reference descriptor, while
                // media-file URLs get the separate media URL descriptor.
                metadataHandlerRegistry.RegisterMetadataHandler(typeof(ContentReference), new CymevexImageReferenceEditorDescriptor(cymevexOptionsManager, extensionsResolver), "mediafile", EditorDescriptorBehavior.PlaceLast);
                metadataHandlerRegistry.RegisterMetadataHandler(typeof(Url), new CymevexMediaUrlEditorDescriptor(cymevexOptionsManager), "mediafile", EditorDescriptorBehavior.PlaceLast);
            }
        }

        public void Uninitialize(InitializationEngine context)
        {

        }
    }
}
