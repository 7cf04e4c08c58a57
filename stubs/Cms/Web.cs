// Stand-in for the CMS host: sites, URLs, blobs, images and MIME types. Not the real CMS.
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Web;
using EPiServer.Core;
using EPiServer.Framework.Blobs;
using EPiServer.Web.Routing;
using Microsoft.AspNetCore.StaticFiles;

namespace EPiServer.Web
{
    public class SiteDefinition
    {
        /// <summary>
        /// One fixed definition in this stub. In the CMS, Current is the site definition that
        /// matches the current request.
        /// </summary>
        public static SiteDefinition Current { get; set; } = new SiteDefinition();
        public Guid Id { get; set; } = Guid.Empty;
        public ContentReference GlobalAssetsRoot { get; set; } = new ContentReference(3);
        public ContentReference SiteAssetsRoot { get; set; } = new ContentReference(3);
        public ContentReference ContentAssetsRoot { get; set; } = new ContentReference(4);
    }

    public enum ContextMode { Undefined, Default, Preview, Edit }

    public interface ISiteDefinitionRepository { }
    public interface ITemplateResolver { }

    public interface IMimeTypeResolver
    {
        string GetMimeMapping(string fileName);
    }

    public class UrlSegmentOptions { }

    public interface IUrlSegmentCreator
    {
        string Create(IContent content, UrlSegmentOptions options = null);
    }

    /// <summary>Lower-cases the name and joins its words with dashes, for example "My Photo.JPG" gives "my-photo.jpg".</summary>
    public class UrlSegmentCreator : IUrlSegmentCreator
    {
        public string Create(IContent content, UrlSegmentOptions options = null) =>
            Regex.Replace((content.Name ?? string.Empty).Trim().ToLowerInvariant(), @"[^a-z0-9._~]+", "-").Trim('-');
    }

    public class UrlBuilder
    {
        public UrlBuilder(string url)
        {
            var uri = new Uri(new Uri("http://relative.invalid"), url ?? string.Empty);
            IsRelative = !Uri.IsWellFormedUriString(url ?? string.Empty, UriKind.Absolute);
            Authority = uri.GetLeftPart(UriPartial.Authority);
            Path = uri.AbsolutePath;
            QueryCollection = HttpUtility.ParseQueryString(uri.Query);
        }

        public UrlBuilder(Url url) : this(url?.OriginalString) { }

        private bool IsRelative { get; }
        private string Authority { get; }
        public string Path { get; set; }
        public NameValueCollection QueryCollection { get; }

        public override string ToString()
        {
            var query = QueryCollection.Count == 0 ? string.Empty : "?" + QueryCollection;
            return (IsRelative ? string.Empty : Authority) + Path + query;
        }
    }
}

namespace EPiServer.Web.Routing
{
    public class UrlResolverArguments
    {
        public ContextMode ContextMode { get; set; }
    }

    public class VirtualPathArguments : UrlResolverArguments { }

    public interface IUrlResolver
    {
        string GetUrl(ContentReference contentLink, string language, UrlResolverArguments arguments);
    }

    /// <summary>
    /// Gives content the address /content/{id}/{segment}; edit mode gives /episerver/cms/edit/{id}
    /// and preview mode /content/{id}/preview/{segment}. Route reads the ID back from such an address.
    /// </summary>
    public class UrlResolver : IUrlResolver
    {
        private readonly IContentLoader _contentLoader;
        public UrlResolver(IContentLoader contentLoader) { _contentLoader = contentLoader; }

        public static UrlResolver Current => EPiServer.ServiceLocation.ServiceLocator.Current.GetInstance<UrlResolver>();

        public virtual string GetUrl(ContentReference contentLink, string language, VirtualPathArguments arguments) =>
            GetUrl(contentLink, language, (UrlResolverArguments)arguments);

        /// <summary>
        /// The language argument is ignored in this stub, and the address is built from the content
        /// ID. The CMS builds it from the URL segments of the content and its ancestors.
        /// </summary>
        public virtual string GetUrl(ContentReference contentLink, string language, UrlResolverArguments arguments)
        {
            if (!_contentLoader.TryGet<IContent>(contentLink, out var content)) return null;
            var segment = content is MediaData media && !string.IsNullOrEmpty(media.RouteSegment) ? media.RouteSegment : Uri.EscapeDataString(content.Name ?? string.Empty);
            return arguments?.ContextMode switch
            {
                ContextMode.Edit => $"/episerver/cms/edit/{content.ContentLink.ID}",
                ContextMode.Preview => $"/content/{content.ContentLink.ID}/preview/{segment}",
                _ => $"/content/{content.ContentLink.ID}/{segment}"
            };
        }

        public virtual IContent Route(UrlBuilder url)
        {
            var match = Regex.Match(url.Path ?? string.Empty, @"^/content/(\d+)(/|$)");
            return match.Success && _contentLoader.TryGet<IContent>(new ContentReference(int.Parse(match.Groups[1].Value)), out var content) ? content : null;
        }
    }
}

namespace EPiServer.Framework.Web
{
    public class MimeTypeResolver : EPiServer.Web.IMimeTypeResolver
    {
        private readonly FileExtensionContentTypeProvider _provider = new();
        public string GetMimeMapping(string fileName)
        {
            var name = fileName?.StartsWith('.') == true ? "file" + fileName : "file." + fileName;
            return _provider.TryGetContentType(name, out var type) ? type : "application/octet-stream";
        }
    }
}

namespace EPiServer.Framework.Web.Resources
{
    public interface IClientResourceService { }
}

namespace EPiServer.Framework.Blobs
{
    public abstract class Blob
    {
        protected Blob(Uri id) { ID = id; }
        public Uri ID { get; }
        public abstract Stream OpenRead();
        public abstract Stream OpenWrite();
        public virtual void Write(Stream data)
        {
            using var output = OpenWrite();
            data.CopyTo(output);
        }
    }

    public interface IBlobFactory
    {
        Blob CreateBlob(Uri container, string extension);
        Blob GetBlob(Uri id);
        void Delete(Uri id);
    }

    /// <summary>Keeps blob bytes in memory; a blob's bytes are replaced when its write stream closes.</summary>
    public class MemoryBlobFactory : IBlobFactory
    {
        private readonly ConcurrentDictionary<Uri, byte[]> _data = new();

        public Blob CreateBlob(Uri container, string extension) =>
            GetBlob(new Uri($"{container.ToString().TrimEnd('/')}/{Guid.NewGuid():N}{extension}"));

        public Blob GetBlob(Uri id) => new MemoryBlob(id, _data);

        public void Delete(Uri id) => _data.TryRemove(id, out _);

        private class MemoryBlob : Blob
        {
            private readonly ConcurrentDictionary<Uri, byte[]> _data;
            public MemoryBlob(Uri id, ConcurrentDictionary<Uri, byte[]> data) : base(id) { _data = data; }

            public override Stream OpenRead() =>
                _data.TryGetValue(ID, out var bytes) ? new MemoryStream(bytes, false) : throw new FileNotFoundException(ID.ToString());

            public override Stream OpenWrite() => new CommitStream(bytes => _data[ID] = bytes);
        }

        private class CommitStream : MemoryStream
        {
            private readonly Action<byte[]> _commit;
            public CommitStream(Action<byte[]> commit) { _commit = commit; }
            protected override void Dispose(bool disposing)
            {
                if (disposing && _commit != null) _commit(ToArray());
                base.Dispose(disposing);
            }
            public override ValueTask DisposeAsync()
            {
                Dispose(true);
                return ValueTask.CompletedTask;
            }
        }
    }
}

namespace EPiServer.ImageLibrary
{
    public enum ImageEditorCommand { Resize, ResizeKeepScale, Crop }

    public class ImageOperation
    {
        public ImageOperation(ImageEditorCommand command, int width, int height)
        {
            Command = command;
            Width = width;
            Height = height;
        }
        public ImageEditorCommand Command { get; }
        public int Width { get; }
        public int Height { get; }
    }

    public class RenderRequest
    {
        public IEnumerable<ImageOperation> Operations { get; set; }
        public string MimeType { get; set; }
        public float ZoomFactor { get; set; }
        public int Quality { get; set; }
    }

    public interface IImageService
    {
        void RenderImage(Stream input, Stream output, RenderRequest request);
    }

    /// <summary>Plain stand-in for the image renderer: it copies the picture unchanged.</summary>
    public class CopyImageService : IImageService
    {
        public void RenderImage(Stream input, Stream output, RenderRequest request) => input.CopyTo(output);
    }
}
