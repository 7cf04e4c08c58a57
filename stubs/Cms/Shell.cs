// Stand-in for the CMS host: logging, plug-ins, scheduled jobs, initialization, the editing shell and TinyMCE settings. Not the real CMS.
using System.Reflection;
using EPiServer.Cms.Shell.UI.ObjectEditing.Internal;
using EPiServer.Cms.Shell.UI.Rest.Models;
using EPiServer.Cms.Shell.UI.Rest.Models.Transforms.Internal;
using EPiServer.Cms.TinyMce.Core;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Web.Resources;
using EPiServer.ServiceLocation;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using EPiServer.Web;
using EPiServer.Web.Routing;

namespace EPiServer.Logging
{
    public enum Level { Trace, Debug, Information, Warning, Error, Critical }

    public interface ILogger
    {
        void Log(Level level, string message, Exception exception = null);
        void Information(string message) => Log(Level.Information, message);
        void Error(string message, Exception exception = null) => Log(Level.Error, message, exception);
    }

    /// <summary>Writes log lines to the console.</summary>
    public static class LogManager
    {
        public static ILogger GetLogger(Type type = null) => new ConsoleLogger(type?.FullName ?? "Cms");

        private class ConsoleLogger : ILogger
        {
            private readonly string _name;
            public ConsoleLogger(string name) { _name = name; }
            public void Log(Level level, string message, Exception exception = null) =>
                Console.WriteLine($"{level}: {_name}: {message}{(exception is null ? string.Empty : " " + exception.Message)}");
        }
    }
}

namespace EPiServer.PlugIn
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ScheduledPlugInAttribute : Attribute
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
    }
}

namespace EPiServer.Scheduler
{
    /// <summary>A job the scheduler runs by calling Execute; status messages go to StatusChanged.</summary>
    public abstract class ScheduledJobBase
    {
        public bool IsStoppable { get; set; }
        public event Action<string> StatusChanged;
        public abstract string Execute();
        public virtual void Stop() { }
        protected void OnStatusChanged(string message) => StatusChanged?.Invoke(message);
    }
}

namespace EPiServer.Framework
{
    [AttributeUsage(AttributeTargets.Class)]
    public class InitializableModuleAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ModuleDependencyAttribute : Attribute
    {
        /// <summary>
        /// The dependency types are discarded in this stub, so Initialize starts modules in the
        /// order GetTypes returns them, while the CMS initializes a module only after the modules
        /// it depends on.
        /// </summary>
        public ModuleDependencyAttribute(params Type[] dependencies) { }
    }

    public interface IInitializableModule
    {
        void Initialize(EPiServer.Framework.Initialization.InitializationEngine context);
        void Uninitialize(EPiServer.Framework.Initialization.InitializationEngine context);
    }
}

namespace EPiServer.Framework.Initialization
{
    /// <summary>The framework's own module, which the others depend on.</summary>
    public class InitializationModule : IInitializableModule
    {
        /// <summary>
        /// Does nothing in this stub, unlike the CMS's own framework module, which sets up the
        /// runtime that the modules depending on it use.
        /// </summary>
        public void Initialize(InitializationEngine context) { }
        public void Uninitialize(InitializationEngine context) { }
    }

    /// <summary>
    /// Sets the service locator, registers each [EditorDescriptorRegistration] class of the given
    /// assemblies, and runs Initialize on each [InitializableModule] class of them.
    /// </summary>
    public class InitializationEngine
    {
        public InitializationEngine(IServiceProvider services) { Services = services; }
        public IServiceProvider Services { get; }

        public void Initialize(params Assembly[] assemblies)
        {
            ServiceLocator.SetServiceProvider(Services);
            var types = assemblies.SelectMany(a => a.GetTypes()).ToList();
            var registry = Services.GetService(typeof(MetadataHandlerRegistry)) as MetadataHandlerRegistry;
            foreach (var type in types)
                foreach (var registration in type.GetCustomAttributes<EditorDescriptorRegistrationAttribute>())
                    registry?.RegisterMetadataHandler(registration.TargetType,
                        (EditorDescriptor)Microsoft.Extensions.DependencyInjection.ActivatorUtilities.CreateInstance(Services, type),
                        registration.UIHint, registration.EditorDescriptorBehavior);
            // Modules are only initialized here. This engine never calls Uninitialize, whereas the
            // CMS uninitializes its modules again on shutdown.
            foreach (var type in types.Where(t => typeof(IInitializableModule).IsAssignableFrom(t) && t.GetCustomAttribute<InitializableModuleAttribute>() != null))
                ((IInitializableModule)Activator.CreateInstance(type)).Initialize(this);
        }
    }
}

namespace EPiServer.Shell
{
    public static class Paths
    {
        /// <summary>The address of a module's resources: the protected modules root, then the assembly's name.</summary>
        public static string ToResource(Type moduleType, string relativePath) =>
            $"/EPiServer/{moduleType.Assembly.GetName().Name}/{relativePath}";
    }
}

namespace EPiServer.Shell.Configuration
{
    public class UIOptions
    {
        public bool AutoPublishMediaOnUpload { get; set; }
    }
}

namespace EPiServer.Shell.Modules
{
    public class ModuleDetails
    {
        public string Name { get; set; }
        public string ResourcePath { get; set; }
    }

    public class ProtectedModuleOptions
    {
        public string RootPath { get; set; } = "~/EPiServer/";
        public List<ModuleDetails> Items { get; } = new();
    }

    /// <summary>
    /// The shell's modules: for each protected module, the module.config in
    /// modules/_protected/{name}/ under the application's folder names the ShellModule type to
    /// create, a plain ShellModule when it names none.
    /// </summary>
    public class ModuleTable
    {
        private readonly Dictionary<string, ShellModule> _modules = new(StringComparer.OrdinalIgnoreCase);

        public ModuleTable(ProtectedModuleOptions options)
        {
            var root = options.RootPath.Replace("~/", "/");
            foreach (var item in options.Items)
            {
                var config = Path.Combine(AppContext.BaseDirectory, "modules", "_protected", item.Name, "module.config");
                var typeName = File.Exists(config) ? System.Xml.Linq.XDocument.Load(config).Root?.Attribute("type")?.Value : null;
                var type = string.IsNullOrEmpty(typeName) ? typeof(ShellModule) : Type.GetType(typeName, throwOnError: true);
                var resourcePath = item.ResourcePath?.Replace("{rootpath}", root).Replace("{modulename}", item.Name);
                _modules[item.Name] = (ShellModule)Activator.CreateInstance(type, item.Name, root + item.Name + "/", resourcePath);
            }
        }

        public bool TryGetModule(string name, out ShellModule module) => _modules.TryGetValue(name, out module);
    }

    public class ShellModule
    {
        public ShellModule(string name, string routeBasePath, string resourceBasePath)
        {
            Name = name;
            RouteBasePath = routeBasePath;
            ResourceBasePath = resourceBasePath;
        }
        public string Name { get; }
        public string RouteBasePath { get; }
        public string ResourceBasePath { get; }
        public virtual ModuleViewModel CreateViewModel(ModuleTable moduleTable, IClientResourceService clientResourceService) => new(this, clientResourceService);
    }

    public class ModuleViewModel
    {
        public ModuleViewModel(ShellModule shellModule, IClientResourceService clientResourceService) { ModuleName = shellModule.Name; }
        public string ModuleName { get; }
    }
}

namespace EPiServer.Shell.ObjectEditing
{
    public class ExtendedMetadata
    {
        public string DisplayName { get; set; }
        public string ClientEditingClass { get; set; }
        public IDictionary<string, object> EditorConfiguration { get; } = new Dictionary<string, object>();
    }

    /// <summary>Keeps the editor descriptors registered for a property type and UI hint, in the order they apply.</summary>
    public class MetadataHandlerRegistry
    {
        private readonly List<(Type Type, string UiHint, EditorDescriptor Handler, EditorDescriptorBehavior Behavior)> _handlers = new();

        public void RegisterMetadataHandler(Type type, EditorDescriptor handler, string uiHint, EditorDescriptorBehavior behavior)
        {
            lock (_handlers) _handlers.Add((type, uiHint, handler, behavior));
        }

        public IEnumerable<EditorDescriptor> GetMetadataHandlers(Type type, string uiHint)
        {
            lock (_handlers)
                return _handlers.Where(h => h.Type == type && string.Equals(h.UiHint, uiHint, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(h => h.Behavior == EditorDescriptorBehavior.PlaceLast).Select(h => h.Handler).ToList();
        }
    }
}

namespace EPiServer.Shell.ObjectEditing.EditorDescriptors
{
    public enum EditorDescriptorBehavior { Default, OverrideDefault, PlaceLast }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class EditorDescriptorRegistrationAttribute : Attribute
    {
        public Type TargetType { get; set; }
        public string UIHint { get; set; }
        public EditorDescriptorBehavior EditorDescriptorBehavior { get; set; }
    }

    public class EditorDescriptor
    {
        public string ClientEditingClass { get; set; }

        public virtual void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            if (ClientEditingClass != null) metadata.ClientEditingClass = ClientEditingClass;
        }
    }
}

namespace EPiServer.Cms.Shell.UI.ObjectEditing.Internal
{
    /// <summary>The CMS's resolver of the file extensions that the pickers take; the add-on hands it to the image descriptors.</summary>
    public class FileExtensionsResolver { }
}

namespace EPiServer.Cms.Shell.UI.ObjectEditing.EditorDescriptors
{
    public class ImageReferenceEditorDescriptor : EditorDescriptor
    {
        public ImageReferenceEditorDescriptor(FileExtensionsResolver resolver) { }
    }

    public class ImageUrlEditorDescriptor : ImageReferenceEditorDescriptor
    {
        public ImageUrlEditorDescriptor(FileExtensionsResolver resolver) : base(resolver) { }
    }

    public class MediaReferenceEditorDescriptor : EditorDescriptor { }
    public class MediaUrlEditorDescriptor : EditorDescriptor { }
    public class VideoReferenceEditorDescriptor : EditorDescriptor { }
    public class VideoUrlEditorDescriptor : EditorDescriptor { }
}

namespace EPiServer.Cms.TinyMce.Core
{
    /// <summary>Gives rich-text properties the default TinyMCE profile's settings.</summary>
    public class XhtmlStringEditorDescriptor : EditorDescriptor
    {
        private readonly ServiceAccessor<TinyMceConfiguration> _configuration;
        public XhtmlStringEditorDescriptor(ServiceAccessor<TinyMceConfiguration> configuration) { _configuration = configuration; }
        public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            base.ModifyMetadata(metadata, attributes);
            // Only the default profile's settings are copied in this stub. The CMS also applies
            // the TinyMCE settings configured for particular content types and properties.
            metadata.EditorConfiguration["settings"] = new Dictionary<string, object>(_configuration().Default().Settings);
        }
    }

    public class TinyMceSettings
    {
        public Dictionary<string, object> Settings { get; } = new();
        public Dictionary<string, (string Path, Action<IDictionary<string, object>, IContent, string> Init)> ExternalPlugins { get; } = new();

        public TinyMceSettings AddExternalPlugin(string name, string path, Action<IDictionary<string, object>, IContent, string> init)
        {
            ExternalPlugins[name] = (path, init);
            return this;
        }

        public TinyMceSettings AddSetting(string key, object value)
        {
            Settings[key] = value;
            return this;
        }
    }

    public class TinyMceConfiguration
    {
        private readonly TinyMceSettings _default = new();
        public TinyMceSettings Default() => _default;
    }
}

namespace EPiServer.Cms.Shell
{
    public static class ContentPreviewExtensions
    {
        public static string PreviewUrl(this IContent content, IUrlResolver urlResolver, ITemplateResolver templateResolver) =>
            urlResolver.GetUrl(content.ContentLink, null, new UrlResolverArguments { ContextMode = ContextMode.Preview });

        public static string PreviewUrl(this IContent content) =>
            ServiceLocator.Current.GetInstance<IUrlResolver>().GetUrl(content.ContentLink, null, new UrlResolverArguments { ContextMode = ContextMode.Preview });
    }
}

namespace EPiServer.Cms.Shell.UI.Rest.Capabilities
{
    public interface IContentCapability
    {
        string Key { get; }
        int SortOrder { get; }
        bool IsCapable(IContent content);
    }
}

namespace EPiServer.Cms.Shell.UI.Rest.Models
{
    public class StructureStoreContentDataModel
    {
        public string ThumbnailUrl { get; set; }
    }
}

namespace EPiServer.Cms.Shell.UI.Rest.Models.Transforms.Internal
{
    public interface IHasChildrenEvaluator { }
}

namespace EPiServer.Cms.Shell.UI.Rest.Models.Transforms
{
    public interface IModelTransformContext { }
    public interface IModelTransform { }

    /// <summary>Fills the edit tree's model for content; images get their thumbnail address.</summary>
    public class StructureStoreModelTransform : IModelTransform
    {
        private readonly IUrlResolver _urlResolver;

        /// <summary>
        /// Every argument but urlResolver is ignored in this stub, and TransformInstance sets only
        /// the thumbnail address, while the CMS transform fills the whole tree model.
        /// </summary>
        public StructureStoreModelTransform(IContentProviderManager contentProviderManager, ILanguageBranchRepository languageBranchRepository, IContentLanguageSettingsHandler contentLanguageSettingsHandler, ISiteDefinitionRepository siteDefinitionRepository, IEnumerable<IHasChildrenEvaluator> hasChildrenEvaluators, IContentLanguageAccessor languageResolver, IUrlResolver urlResolver, ITemplateResolver templateResolver)
        {
            _urlResolver = urlResolver;
        }

        public virtual void TransformInstance(IContent source, StructureStoreContentDataModel target, IModelTransformContext context)
        {
            if (source is ImageData image && image.Thumbnail != null)
                target.ThumbnailUrl = _urlResolver.GetUrl(image.ContentLink, null, new UrlResolverArguments()) + "/Thumbnail";
        }
    }
}
