/*
 * Sends GET requests to the DAM API for derived clients and turns each reply into a typed result
 * or an error. Each call takes the API settings from the options manager, joins the base URL and
 * the path, and adds the key header. It then either deserializes the JSON body or throws
 * ApiException carrying the status code and the response text.
 */
using System.Net;
using System.Net.Http.Json;
using Cymevex.ContentPlatform.Plugins.Optimizely.Configuration;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Apis;

public class ApiException : Exception
{
    public ApiException(HttpStatusCode statusCode, string message) : base(message)
    {
        StatusCode = statusCode;
    }

    public HttpStatusCode StatusCode { get; }
}

/// <summary>
/// Calls the DAM API under Api.BaseUrl, sending Api.ApiKey in the X-Api-Key header.
/// </summary>
public abstract class ApiClientBase
{
    private readonly ICymevexOptionsManager _cymevexOptionsManager;
    private readonly IHttpClientFactory _httpClientFactory;

    protected ApiClientBase(ICymevexOptionsManager cymevexOptionsManager, IHttpClientFactory httpClientFactory)
    {
        _cymevexOptionsManager = cymevexOptionsManager;
        _httpClientFactory = httpClientFactory;
    }

    protected async Task<T?> GetAsync<T>(string path, CancellationToken cancellationToken)
    {
        var api = _cymevexOptionsManager.GetRequiredOptions().Api;
        // Trailing slashes of BaseUrl are dropped, so the path should start with '/'; for example,
        // a base ending in "api/" plus "/contents" gives "api/contents".
        using var request = new HttpRequestMessage(HttpMethod.Get, api.BaseUrl.TrimEnd('/') + path);
        request.Headers.Add("X-Api-Key", api.ApiKey);
        using var response = await _httpClientFactory.CreateClient().SendAsync(request, cancellationToken);
        if (!response.IsSuccessStatusCode)
        {
            throw new ApiException(response.StatusCode, $"GET {path} answered {(int)response.StatusCode}: {await response.Content.ReadAsStringAsync(cancellationToken)}");
        }

        return await response.Content.ReadFromJsonAsync<T>(cancellationToken);
    }
}
