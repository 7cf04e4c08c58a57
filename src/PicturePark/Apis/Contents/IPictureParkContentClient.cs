/*
 * Defines the content lookup that PictureParkMetadataSynchronizer receives through its
 * constructor, which PictureParkContentClient implements over HTTP.
 */
using System.Threading;
using System.Threading.Tasks;
using PicturePark.Common.Serializers.SourceGenerators.Metadata;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.PicturePark.Apis.Contents;

/// <summary>
/// The result is nullable, and the synchronizer treats null, or a result without metadata, as
/// nothing to sync.
/// </summary>
public interface IPictureParkContentClient
{
    /// <summary>
    /// Returns the information of a given content of the authenticated customer.
    /// The information includes metadata of the related asset and all information of the output for the given content.
    /// The content must be within a context that the current user is authenticated with.
    /// </summary>
    /// <param name="id">The id of the content</param>
    /// <param name="cancellationToken">Cancellation token</param>
    Task<PictureParkContentSelection?> GetContentAsync(string id, CancellationToken cancellationToken = default);
}
