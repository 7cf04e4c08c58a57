/*
 * Fetches one PicturePark content item by id over HTTP, using the options manager and HTTP client
 * factory handed to ApiClientBase.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Cymevex.ContentPlatform.Plugins.Optimizely.Apis;
using Cymevex.ContentPlatform.Plugins.Optimizely.Configuration;
using PicturePark.Common.Serializers.SourceGenerators.Metadata;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.PicturePark.Apis.Contents;

/// <summary>
/// Picture Park contents client
/// </summary>
public class PictureParkContentClient : ApiClientBase, IPictureParkContentClient
{
    /// <summary>
    /// Holds no state of its own; both dependencies go straight to the base class.
    /// </summary>
    public PictureParkContentClient(ICymevexOptionsManager cymevexOptionsManager, IHttpClientFactory httpClientFactory) :
        base(cymevexOptionsManager, httpClientFactory)
    {
    }

    /// <summary>
    /// Returns the information of a given content of the authenticated customer.
    /// The information includes metadata of the related asset and all information of the output for the given content.
    /// The content must be within a context that the current user is authenticated with.
    /// </summary>
    /// <param name="id">The id of the content</param>
    /// <param name="cancellationToken">Cancellation token</param>
    public Task<PictureParkContentSelection?> GetContentAsync(string id, CancellationToken cancellationToken = default)
    {
        // Issues a GET to the relative path /v1/Contents/{id}. Sending the request and
        // deserializing the reply into PictureParkContentSelection are left to the base GetAsync.
        return GetAsync<PictureParkContentSelection>($"/v1/Contents/{id}", cancellationToken);
    }
}
