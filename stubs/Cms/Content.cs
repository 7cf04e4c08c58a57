// Stand-in for the CMS host: a content repository that keeps content in memory. Not the real CMS.
using System.Collections.Concurrent;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Security;
using EPiServer.Web;

namespace EPiServer
{
    public interface IContentLoader
    {
        T Get<T>(ContentReference contentLink) where T : IContentData;
        bool TryGet<T>(ContentReference contentLink, out T content) where T : IContentData;
        IEnumerable<T> GetChildren<T>(ContentReference contentLink) where T : IContentData;
        IEnumerable<ContentReference> GetDescendents(ContentReference contentLink);
        IEnumerable<IContent> GetItems(IEnumerable<ContentReference> contentLinks, LanguageSelector selector);
    }

    public interface IContentRepository : IContentLoader
    {
        T GetDefault<T>(ContentReference parentLink) where T : IContentData;
        T GetDefault<T>(ContentReference parentLink, int contentTypeID) where T : IContentData;
        ContentReference Save(IContent content, SaveAction action = SaveAction.Publish, AccessLevel access = AccessLevel.NoAccess);
        ContentReference Move(ContentReference contentLink, ContentReference destination, AccessLevel requiredSourceAccess, AccessLevel requiredDestinationAccess);
    }

    /// <summary>
    /// Keeps content in a dictionary. Saving stores a writable copy and gives new content the next
    /// ID; loading returns the stored item. IDs 1 to 4 are the root page, waste basket, global
    /// assets folder and the folder of per-content asset folders.
    /// </summary>
    public class InMemoryContentRepository : IContentRepository
    {
        private readonly ConcurrentDictionary<int, IContent> _items = new();
        private readonly IContentTypeRepository _contentTypes;
        private int _lastId;

        public InMemoryContentRepository(IContentTypeRepository contentTypes)
        {
            _contentTypes = contentTypes;
            Store(new PageData { Name = "Root" }, null);
            Store(new ContentFolder { Name = "Recycle Bin" }, ContentReference.RootPage);
            Store(new ContentFolder { Name = "For All Sites" }, ContentReference.RootPage);
            Store(new ContentFolder { Name = "Content Assets" }, ContentReference.RootPage);
        }

        private void Store(IContent content, ContentReference parent)
        {
            content.ParentLink = parent;
            Save(content);
        }

        /// <summary>
        /// A missing item throws KeyNotFoundException in this stub, unlike the CMS, whose loader
        /// throws ContentNotFoundException.
        /// </summary>
        public T Get<T>(ContentReference contentLink) where T : IContentData =>
            TryGet<T>(contentLink, out var content) ? content : throw new KeyNotFoundException($"Content {contentLink} not found.");

        public bool TryGet<T>(ContentReference contentLink, out T content) where T : IContentData
        {
            content = default;
            if (ContentReference.IsNullOrEmpty(contentLink) || !_items.TryGetValue(contentLink.ID, out var found) || found is not T typed)
                return false;
            // This returns the stored instance itself, so changes to it alter the store without a
            // Save. The CMS hands out read-only instances that throw when changed until
            // CreateWritableClone is called.
            content = typed;
            return true;
        }

        public IEnumerable<T> GetChildren<T>(ContentReference contentLink) where T : IContentData =>
            _items.Values.Where(c => c.ParentLink is not null && c.ParentLink.CompareToIgnoreWorkID(contentLink))
                .OrderBy(c => c.ContentLink.ID).OfType<T>().ToList();

        public IEnumerable<ContentReference> GetDescendents(ContentReference contentLink)
        {
            var result = new List<ContentReference>();
            foreach (var child in GetChildren<IContent>(contentLink))
            {
                result.Add(child.ContentLink);
                result.AddRange(GetDescendents(child.ContentLink));
            }
            return result;
        }

        public IEnumerable<IContent> GetItems(IEnumerable<ContentReference> contentLinks, LanguageSelector selector) =>
            contentLinks.Select(l => TryGet<IContent>(l, out var c) ? c : null).Where(c => c != null).ToList();

        public T GetDefault<T>(ContentReference parentLink) where T : IContentData =>
            GetDefault<T>(parentLink, _contentTypes.Load(typeof(T)).ID);

        public T GetDefault<T>(ContentReference parentLink, int contentTypeID) where T : IContentData
        {
            var contentType = _contentTypes.Load(contentTypeID) ?? throw new ArgumentException($"Unknown content type {contentTypeID}.");
            var content = (IContent)Activator.CreateInstance(contentType.ModelType);
            content.ParentLink = parentLink;
            content.ContentTypeID = contentTypeID;
            return (T)content;
        }

        /// <summary>
        /// SaveAction and AccessLevel are ignored here and no versions are kept: each save
        /// overwrites the one stored copy. The CMS instead records versions of saved content.
        /// </summary>
        public ContentReference Save(IContent content, SaveAction action = SaveAction.Publish, AccessLevel access = AccessLevel.NoAccess)
        {
            if (ContentReference.IsNullOrEmpty(content.ContentLink))
            {
                if (content.ParentLink is not null && !_items.ContainsKey(content.ParentLink.ID))
                    throw new InvalidOperationException($"Parent {content.ParentLink} does not exist.");
                content.ContentLink = new ContentReference(Interlocked.Increment(ref _lastId));
            }
            _items[content.ContentLink.ID] = (IContent)((ContentData)content).CreateWritableClone();
            return content.ContentLink;
        }

        /// <summary>
        /// Both access levels are ignored in this stub and the stored instance is reparented at
        /// once, while the CMS checks those access rights for the current user.
        /// </summary>
        public ContentReference Move(ContentReference contentLink, ContentReference destination, AccessLevel requiredSourceAccess, AccessLevel requiredDestinationAccess)
        {
            if (!TryGet<IContent>(destination, out _)) throw new KeyNotFoundException($"Content {destination} not found.");
            Get<IContent>(contentLink).ParentLink = destination;
            return contentLink;
        }
    }

    /// <summary>A URL as the CMS stores it on Url properties.</summary>
    public class Url
    {
        public Url(string url) { OriginalString = url; }
        public string OriginalString { get; }
        public override string ToString() => OriginalString;
    }
}

namespace EPiServer.DataAccess
{
    public enum SaveAction { Default, Save, CheckIn, Publish }
}

namespace EPiServer.Security
{
    [Flags]
    public enum AccessLevel { NoAccess = 0, Read = 1, Create = 2, Edit = 4, Delete = 8, Publish = 16, Administer = 32 }
}

namespace EPiServer.DataAbstraction
{
    public class ContentType
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public Type ModelType { get; set; }
    }

    public interface IContentTypeRepository
    {
        ContentType Load(Type modelType);
        ContentType Load(int id);
    }

    /// <summary>Gives every concrete content class a content type, numbered in the order first asked for.</summary>
    public class ContentTypeRepository : IContentTypeRepository
    {
        private readonly List<ContentType> _types = new();

        /// <summary>
        /// Any concrete IContent class gets a content type on first request here, unlike the CMS,
        /// where only content types registered at start-up are found.
        /// </summary>
        public ContentType Load(Type modelType)
        {
            if (modelType.IsAbstract || !typeof(IContent).IsAssignableFrom(modelType)) return null;
            lock (_types)
            {
                var found = _types.FirstOrDefault(t => t.ModelType == modelType);
                if (found != null) return found;
                found = new ContentType { ID = _types.Count + 1, Name = modelType.Name, ModelType = modelType };
                _types.Add(found);
                return found;
            }
        }

        public ContentType Load(int id)
        {
            lock (_types) return _types.FirstOrDefault(t => t.ID == id);
        }
    }

    public class MappedIdentity
    {
        public ContentReference ContentLink { get; init; }

        public static Uri ConstructExternalIdentifier(string providerName, string externalId) =>
            new Uri($"epi.fx.{providerName.ToLowerInvariant()}://mapped/{Uri.EscapeDataString(externalId ?? string.Empty)}");
    }

    /// <summary>Remembers which content an external identifier was imported as.</summary>
    public class IdentityMappingService
    {
        private readonly ConcurrentDictionary<Uri, MappedIdentity> _mappings = new();

        public virtual MappedIdentity Get(Uri externalIdentifier) =>
            _mappings.TryGetValue(externalIdentifier, out var mapped) ? mapped : null;

        public virtual MappedIdentity MapContent(Uri externalIdentifier, IContent content) =>
            _mappings[externalIdentifier] = new MappedIdentity { ContentLink = content.ContentLink };
    }

    public interface ILanguageBranchRepository { }
    public interface IContentLanguageSettingsHandler { }
}
