// The example host and the DAM stand-in, joined as they are when both run: the host's HTTP calls
// go to the DAM stand-in.
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Dam;
using EPiServer;
using EPiServer.Core;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

// The CMS's service locator is one per process, as the CMS is, so the hosts run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

public sealed class Hosts : IDisposable
{
    private static readonly WebApplicationFactory<DamServer> Dam = new();
    private readonly WebApplicationFactory<Example.ImageFile> _site;

    public Hosts(params (string Key, string Value)[] settings) : this(null, settings) { }

    public Hosts(Action<IServiceCollection> services, params (string Key, string Value)[] settings)
    {
        _site = new WebApplicationFactory<Example.ImageFile>().WithWebHostBuilder(builder =>
        {
            builder.ConfigureAppConfiguration(c => c.AddInMemoryCollection(settings.ToDictionary(s => "ContentPlatform:" + s.Key, s => (string)s.Value)));
            builder.ConfigureTestServices(s =>
            {
                s.ConfigureHttpClientDefaults(h => h.ConfigurePrimaryHttpMessageHandler(() => Dam.Server.CreateHandler()));
                services?.Invoke(s);
            });
        });
        Client = _site.CreateClient();
    }

    public HttpClient Client { get; }

    public T Get<T>() => _site.Services.GetRequiredService<T>();

    public T Content<T>(int id) where T : IContentData => Get<IContentLoader>().Get<T>(new ContentReference(id));

    /// <summary>Saves a new article page under the start page, as an editor creates one.</summary>
    public ContentReference SavePage()
    {
        var repository = Get<IContentRepository>();
        var page = repository.GetDefault<ArticlePage>(ContentReference.RootPage);
        page.Name = "Article";
        return repository.Save(page);
    }

    /// <summary>The DAM's content as the DAM API gives it.</summary>
    public static async Task<JsonObject> DamContent(string id)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, $"/v1/Contents/{id}");
        request.Headers.Add("X-Api-Key", "local-dam-key");
        using var response = await Dam.CreateClient().SendAsync(request);
        return JsonNode.Parse(await response.Content.ReadAsStringAsync())!.AsObject();
    }

    public static byte[] DamFile(string name) => File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "files", name));

    /// <summary>Posts the import request the editor's picker sends for a DAM content and its first output.</summary>
    public async Task<HttpResponseMessage> Import(string id, object frontEndProperties = null, Action<JsonObject> change = null, int output = 0)
    {
        var selection = await DamContent(id);
        change?.Invoke(selection);
        var request = new JsonObject
        {
            ["asset"] = new JsonObject { ["id"] = (string)selection["id"], ["audit"] = selection["audit"]!.DeepClone(), ["contentSelections"] = new JsonArray(selection.DeepClone()) },
            ["output"] = selection["outputs"]![output]!.DeepClone(),
            ["frontEndProperties"] = frontEndProperties is null ? null : JsonSerializerNode(frontEndProperties)
        };
        return await Client.PostAsJsonAsync("/Api/PicturePark", request);
    }

    /// <summary>Imports and gives the reply's content ID.</summary>
    public async Task<int> ImportId(string id, object frontEndProperties = null, Action<JsonObject> change = null)
    {
        var response = await Import(id, frontEndProperties, change);
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<JsonObject>())!["contentId"]!.GetValue<int>();
    }

    public async Task<string> RunJob(string route)
    {
        var response = await Client.PostAsync(route, null);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsStringAsync();
    }

    private static JsonNode JsonSerializerNode(object value) => System.Text.Json.JsonSerializer.SerializeToNode(value, new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web));

    public void Dispose() => _site.Dispose();
}
