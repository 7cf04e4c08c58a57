// Stand-in for the CMS host: content model types, kept in memory. Not the real CMS.
using System.Reflection;
using EPiServer.Framework.Blobs;
using EPiServer.Web;

namespace EPiServer.Core
{
    public enum PropertyDataType { LongString, Category }

    /// <summary>A model property of a content item, read and written through the item's own CLR property.</summary>
    public class PropertyData
    {
        private object _owner;
        private PropertyInfo _info;

        internal PropertyData(object owner, PropertyInfo info)
        {
            _owner = owner;
            _info = info;
            Name = info.Name;
            // Only two property types are told apart here: string arrays count as Category and
            // everything else as LongString, unlike the CMS with its many property types.
            Type = info.PropertyType == typeof(string[]) ? PropertyDataType.Category : PropertyDataType.LongString;
            IsReadOnly = !info.CanWrite;
        }

        public string Name { get; }
        public object Value { get => _info.GetValue(_owner); set => _info.SetValue(_owner, value); }
        public PropertyDataType Type { get; }
        public bool IsReadOnly { get; }
        public bool IsMetaData => false;
        public bool IsDynamicProperty => false;
        public bool IsPropertyData => true;

        internal PropertyData For(object owner) => new(owner, _info);
    }

    public class PropertyDataCollection : IEnumerable<PropertyData>
    {
        private readonly Dictionary<string, PropertyData> _items = new(StringComparer.OrdinalIgnoreCase);
        public PropertyData this[string name] => name != null && _items.TryGetValue(name, out var p) ? p : null;
        internal void Add(PropertyData data) => _items[data.Name] = data;
        public IEnumerator<PropertyData> GetEnumerator() => _items.Values.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IContentData
    {
        PropertyDataCollection Property { get; }
    }

    public interface IContent : IContentData
    {
        string Name { get; set; }
        ContentReference ContentLink { get; set; }
        ContentReference ParentLink { get; set; }
        Guid ContentGuid { get; set; }
        int ContentTypeID { get; set; }
    }

    /// <summary>Content whose model properties (declared outside this assembly) are listed in <see cref="Property"/>.</summary>
    public abstract class ContentData : IContentData
    {
        protected ContentData()
        {
            Property = new PropertyDataCollection();
            foreach (var info in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Properties declared in this assembly, such as Name and ContentLink, are left out
                // of Property here. The CMS Property collection also holds such built-in values as
                // metadata properties.
                if (info.DeclaringType.Assembly == typeof(ContentData).Assembly || info.GetIndexParameters().Length > 0) continue;
                Property.Add(new PropertyData(this, info));
            }
        }

        public PropertyDataCollection Property { get; private set; }

        public virtual ContentData CreateWritableClone()
        {
            var clone = (ContentData)MemberwiseClone();
            clone.Property = new PropertyDataCollection();
            foreach (var property in Property) clone.Property.Add(property.For(clone));
            return clone;
        }
    }

    public abstract class BasicContent : ContentData, IContent
    {
        public string Name { get; set; }
        public ContentReference ContentLink { get; set; } = ContentReference.EmptyReference;
        public ContentReference ParentLink { get; set; }
        public Guid ContentGuid { get; set; } = Guid.NewGuid();
        public int ContentTypeID { get; set; }
    }

    public class PageData : BasicContent { }

    public class ContentFolder : BasicContent { }

    public class ContentAssetFolder : ContentFolder
    {
        public Guid ContentOwnerID { get; set; }
    }

    public class MediaData : BasicContent
    {
        public Blob BinaryData { get; set; }
        public Blob Thumbnail { get; set; }
        public string RouteSegment { get; set; }
        public Uri BinaryDataContainer => new Uri($"epi.fx.blob://default/{ContentGuid:N}");
    }

    public class ImageData : MediaData { }

    public class VideoData : MediaData { }

    public class XhtmlString
    {
        public XhtmlString(string html) { Html = html; }
        public string Html { get; }
        public override string ToString() => Html;
    }

    public class ContentReference : IEquatable<ContentReference>
    {
        public static readonly ContentReference EmptyReference = new ContentReference(0);
        public static readonly ContentReference RootPage = new ContentReference(1);
        public static readonly ContentReference WasteBasket = new ContentReference(2);
        public static ContentReference GlobalBlockFolder => SiteDefinition.Current.GlobalAssetsRoot;
        public static ContentReference SiteBlockFolder => SiteDefinition.Current.SiteAssetsRoot;

        public ContentReference(int id, int workId = 0, string providerName = null)
        {
            ID = id;
            WorkID = workId;
            ProviderName = providerName;
        }

        /// <summary>Parses "12" or "12_3"; other text throws <see cref="FormatException"/>.</summary>
        public ContentReference(string complexReference)
        {
            if (!TryParse(complexReference, out var parsed))
                throw new FormatException($"'{complexReference}' is not a content reference.");
            ID = parsed.ID;
            WorkID = parsed.WorkID;
        }

        public int ID { get; }
        public int WorkID { get; }
        public string ProviderName { get; }
        public bool IsExternalProvider => !string.IsNullOrEmpty(ProviderName);

        public static bool TryParse(string text, out ContentReference reference)
        {
            reference = null;
            if (string.IsNullOrWhiteSpace(text)) return false;
            var parts = text.Split('_');
            if (!int.TryParse(parts[0], out var id) || id < 0) return false;
            var workId = 0;
            // Only the "12" and "12_3" forms parse in this stub; a reference with a provider name,
            // as the CMS writes "12__Provider", is rejected, and the string constructor never sets
            // ProviderName.
            if (parts.Length > 2 || (parts.Length == 2 && !int.TryParse(parts[1], out workId))) return false;
            reference = new ContentReference(id, workId);
            return true;
        }

        public static bool IsNullOrEmpty(ContentReference reference) => reference is null || reference.ID == 0;

        public bool CompareToIgnoreWorkID(ContentReference other) => other is not null && other.ID == ID && other.ProviderName == ProviderName;

        public bool Equals(ContentReference other) => CompareToIgnoreWorkID(other) && other.WorkID == WorkID;
        public override bool Equals(object obj) => Equals(obj as ContentReference);
        public override int GetHashCode() => HashCode.Combine(ID, WorkID, ProviderName);
        /// <summary>
        /// ProviderName is left out of the text here, unlike the CMS, which appends it after the
        /// work ID.
        /// </summary>
        public override string ToString() => WorkID == 0 ? ID.ToString() : $"{ID}_{WorkID}";
    }

    public class LanguageSelector
    {
        public static LanguageSelector AutoDetect() => new LanguageSelector();
    }

    public interface IContentProviderManager { }
    public interface IContentLanguageAccessor { }

    /// <summary>Finds and creates the folder that holds a content item's own assets.</summary>
    public class ContentAssetHelper
    {
        private readonly IContentRepository _repository;
        public ContentAssetHelper(IContentRepository repository) { _repository = repository; }

        public ContentAssetFolder GetAssetFolder(ContentReference contentLink)
        {
            if (!_repository.TryGet<IContent>(contentLink, out var owner)) return null;
            return _repository.GetChildren<ContentAssetFolder>(SiteDefinition.Current.ContentAssetsRoot)
                .FirstOrDefault(f => f.ContentOwnerID == owner.ContentGuid);
        }

        public ContentAssetFolder GetOrCreateAssetFolder(ContentReference contentLink)
        {
            if (!_repository.TryGet<IContent>(contentLink, out var owner)) return null;
            var folder = GetAssetFolder(contentLink);
            if (folder != null) return folder;
            folder = _repository.GetDefault<ContentAssetFolder>(SiteDefinition.Current.ContentAssetsRoot);
            folder.Name = owner.ContentGuid.ToString();
            folder.ContentOwnerID = owner.ContentGuid;
            return _repository.Get<ContentAssetFolder>(_repository.Save(folder));
        }
    }
}

namespace EPiServer.Core.Internal
{
    /// <summary>Lists the media content types whose [MediaDescriptor] names a file extension.</summary>
    public class ContentMediaResolver
    {
        /// <summary>
        /// Every call scans all loaded assemblies for concrete MediaData classes with a matching
        /// descriptor, needing no content type registration, unlike the CMS, which matches only
        /// registered media types.
        /// </summary>
        public virtual IEnumerable<Type> ListAllMatching(string extension)
        {
            var wanted = extension?.TrimStart('.') ?? string.Empty;
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .Where(t => typeof(MediaData).IsAssignableFrom(t) && !t.IsAbstract)
                .Where(t => t.GetCustomAttribute<EPiServer.Framework.DataAnnotations.MediaDescriptorAttribute>()?.Extensions
                    .Contains(wanted, StringComparer.OrdinalIgnoreCase) == true);
        }
    }
}

namespace EPiServer.Framework.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MediaDescriptorAttribute : Attribute
    {
        public string ExtensionString { get; set; } = string.Empty;
        public IEnumerable<string> Extensions => ExtensionString.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }
}

namespace EPiServer.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class GroupDefinitionsAttribute : Attribute { }
}

namespace EPiServer.Core.Internal
{
    using EPiServer.Framework.Blobs;

    /// <summary>Makes the blob location for a generated thumbnail next to the media blob.</summary>
    public static class ThumbnailManager
    {
        public static Uri CreateThumbnailUri(Blob blob, string propertyName)
        {
            var id = blob.ID.ToString();
            var extension = Path.GetExtension(blob.ID.AbsolutePath);
            return new Uri($"{id[..^extension.Length]}_{propertyName}.png");
        }
    }
}
