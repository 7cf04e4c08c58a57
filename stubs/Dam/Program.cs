// Stand-in for the DAM's HTTP API, not the real DAM: serves on localhost the content JSON by id
// (GET /v1/Contents/{id}, behind the X-Api-Key header) and the files the add-on downloads
// (GET /files/{name}). Contents come from data/contents.json; each output names a file in
// data/files, and its view URL, size and SHA-1 hash are taken from that file when it is asked for.
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.StaticFiles;

namespace Dam;

public class DamServer
{
    public static void Main(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var dataPath = Path.Combine(AppContext.BaseDirectory, "data");

        app.MapGet("/v1/Contents/{id}", (string id, HttpRequest request) =>
        {
            if (request.Headers["X-Api-Key"] != app.Configuration["ApiKey"])
            {
                return Results.Unauthorized();
            }

            var content = JsonNode.Parse(File.ReadAllText(Path.Combine(dataPath, "contents.json")))!.AsArray()
                .FirstOrDefault(c => (string)c!["id"] == id);
            if (content is null)
            {
                return Results.NotFound();
            }

            foreach (var output in content["outputs"]!.AsArray())
            {
                var bytes = File.ReadAllBytes(Path.Combine(dataPath, "files", (string)output!["file"]!));
                output["viewUrl"] = $"{request.Scheme}://{request.Host}/files/{output["file"]}";
                output["detail"]!["fileSizeInBytes"] = bytes.Length;
                output["detail"]!["sha1Hash"] = Convert.ToHexStringLower(SHA1.HashData(bytes));
            }

            return Results.Json(content);
        });

        app.MapGet("/files/{name}", (string name) =>
        {
            var path = Path.Combine(dataPath, "files", Path.GetFileName(name));
            if (!File.Exists(path))
            {
                return Results.NotFound();
            }

            new FileExtensionContentTypeProvider().TryGetContentType(path, out var contentType);
            return Results.File(path, contentType ?? "application/octet-stream");
        });

        app.Run();
    }
}
