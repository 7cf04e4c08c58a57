/*
 * Exposes two HTTP endpoints that bring asset data from the external platform into Optimizely
 * media. The anonymous webhook takes an asset id from the query, finds the media item already
 * mapped to it, rebuilds a PicturePark asset from the stored media and passes it to the asset
 * service's CheckAndUpdate. The role-restricted PicturePark action first checks the configuration,
 * then resolves a content variant from the posted asset and output and saves it through
 * AddOrUpdateAssetAsync. Both actions turn any exception into a 500 response instead of letting it
 * propagate.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using Cymevex.ContentPlatform.Plugins.Optimizely.Configuration;
using Cymevex.ContentPlatform.Plugins.Optimizely.Extensions;
using Cymevex.ContentPlatform.Plugins.Optimizely.Media;
using Cymevex.ContentPlatform.Plugins.Optimizely.Models;
using Cymevex.ContentPlatform.Plugins.Optimizely.Models.Responses;
using Cymevex.ContentPlatform.Plugins.Optimizely.PicturePark;
using Cymevex.ContentPlatform.Plugins.Optimizely.PicturePark.Extensions;
using Cymevex.ContentPlatform.Plugins.Optimizely.PicturePark.Models;
using Cymevex.ContentPlatform.Plugins.Optimizely.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using EPiServer.Shell.Configuration;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Controllers
{
    /// <summary>
    /// API controller
    /// </summary>
    public class ApiController : Controller
    {
        private readonly ILogger _logger;
        private readonly IdentityMappingService _identityMappingService;
        private readonly IContentLoader _contentLoader;
        private readonly JsonSerializerOptions _jsonSerializerOptions;
        private readonly IPictureParkContentResolver _pictureParkContentResolver;
        private readonly ICymevexAssetService _cymevexAssetService;
        private readonly ICymevexOptionsManager _cymevexOptionsManager;
        private readonly ICymevexOptionsValidator _cymevexOptionsValidator;

        public ApiController(ILogger<ApiController> logger, IdentityMappingService identityMappingService, IContentLoader contentLoader, IOptions<JsonSerializerOptions> jsonSerializerOptions, IPictureParkContentResolver pictureParkContentResolver, ICymevexAssetService cymevexAssetService, ICymevexOptionsManager cymevexOptionsManager, ICymevexOptionsValidator cymevexOptionsValidator)
        {
            _logger = logger;
            _identityMappingService = identityMappingService;
            _contentLoader = contentLoader;
            // The options are unwrapped once here, so the same serializer settings are reused for
            // every asset conversion in both actions.
            _jsonSerializerOptions = jsonSerializerOptions.Value;
            _pictureParkContentResolver = pictureParkContentResolver;
            _cymevexAssetService = cymevexAssetService;
            _cymevexOptionsManager = cymevexOptionsManager;
            _cymevexOptionsValidator = cymevexOptionsValidator;
        }

        /// <summary>
        /// Returns a greeting string.
        /// </summary>
        /// <returns>Greeting</returns>
        [AllowAnonymous]
        public ActionResult Index()
        {
            return Content("Hello PicturePark");
        }

        /// <summary>
        /// Handles webhooks from Cymevex
        /// </summary>
        /// <remarks>
        /// POST request to <code>http://localhost:8000/api/cymevex-alto/webhooks</code>
        /// </remarks>
        [AllowAnonymous]
        [HttpPost("api/cymevex-alto/webhooks")]
        public async Task<ContentResult> Webhooks(string contentid)
        {
            _logger.LogInformation("Webhooks: init");

            try
            {
                // The body is read to the end only so its length can be logged; the asset id comes
                // from the contentid query value, not from the payload.
                using var reader = new StreamReader(Request.Body);
                var body = await reader.ReadToEndAsync();
                
                _logger.LogInformation($"Webhook received, body length: {body.Length}");

                var eventType = "asset.updated"; //Cymevex send only Asset changed

                var counter = 0;

                if (string.Equals(eventType, "asset.updated", StringComparison.OrdinalIgnoreCase))
                {
                    var propertyId = "Cymevex.ContentPlatform";
                    var encodedAssetId = contentid;

                    // The lookup key joins the fixed property id with the raw contentid, so it
                    // only matches mappings created under that same property id; a null or unknown
                    // contentid leads to the 404 branch below.
                    var mappedId = MappedIdentity.ConstructExternalIdentifier(propertyId, encodedAssetId);
                    var foundId = _identityMappingService.Get(mappedId);

                    // Any one of three failures sends the request to the 404 branch: no mapping
                    // exists, the content cannot be loaded as MediaData, or the loaded media does
                    // not implement ICymevexMedia.
                    if (foundId != null && _contentLoader.TryGet<MediaData>(foundId.ContentLink, out var foundMedia) && foundMedia is ICymevexMedia cymevexMedia)
                    {
                        // The asset is rebuilt from data already stored on the Optimizely media
                        // item and is then resolved and converted the same way as in the
                        // PicturePark action.
                        var pictureParkAsset = cymevexMedia.ToAsset<PictureParkAsset>();

                        var pictureParkOutputContent = _pictureParkContentResolver.Resolve(pictureParkAsset);
                        var asset = pictureParkAsset.ToCymevexAsset(pictureParkOutputContent, _jsonSerializerOptions);

                        await _cymevexAssetService.CheckAndUpdate(asset, cymevexMedia, null, true);

                        // The counter can only reach one, because a missing asset returns early,
                        // so a successful call answers with "Updated 1 assets".
                        counter++;

                        _logger.LogInformation($"Successfully updated {encodedAssetId} from Cymevex to content reference {foundMedia.ContentLink?.ID}");
                    }
                    else
                    {
                        _logger.LogInformation("Cymevex Asset " + encodedAssetId + " not found in Optimizely, skipping update");

                        // Setting the status on Response before returning Content makes the 404
                        // status and the message body go out together.
                        Response.StatusCode = 404;

                        return Content("Cymevex Asset " + encodedAssetId + " not found in Optimizely, skipping update");
                    }
                }

                return Content($"Updated {counter} assets", "text/plain");
            }
            catch (Exception e)
            {
                // The client gets only a generic message; the exception details are written to the
                // log alone.
                Response.StatusCode = 500;
                _logger.LogError(e, "Webhook processing failed");

                return Content("Webhook processing failed", "text/plain");
            }
        }

        /// <summary>
        /// Picturepark Saves asset
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "CymevexUsers,WebEditors,WebAdmins,CmsAdmins,CmsEditors")]
        public async Task<ActionResult<CymevexAssetResponse>> PicturePark([FromBody] SavePictureParkAssetRequest savePictureParkAssetRequest)
        {
            try
            {
                _logger.LogInformation("SaveAssetAsync: init");

                // A failed check throws, and the catch block below turns it into a 500 response
                // carrying the exception message.
                CheckConfiguration();

                var pictureParkAsset = savePictureParkAssetRequest.Asset;
                var pictureParkOutput = savePictureParkAssetRequest.Output;

                var pictureParkOutputContent = _pictureParkContentResolver.Resolve(pictureParkAsset, pictureParkOutput);
                // A null result means no content variant matched, which the request cannot fix on
                // its own, so the client gets a 400 with hints about the file extension and
                // DownloadContentSelectionName settings.
                if (pictureParkOutputContent == null)
                {
                    return BadRequest("No suitable content variant has been found. Please check if file extension exists in Optimizely and check the DownloadContentSelectionName in appsettings.");
                }

                var asset = pictureParkAsset.ToCymevexAsset(pictureParkOutputContent, _jsonSerializerOptions);

                // The front-end properties from the request are passed along with the converted
                // asset, and the service decides whether to add new media or update existing
                // media.
                var saveResult = await _cymevexAssetService.AddOrUpdateAssetAsync(asset, savePictureParkAssetRequest.FrontEndProperties);

                // The whole save result is serialized into the log on every successful save.
                _logger.LogInformation("SaveAssetAsync: return: " + JsonSerializer.Serialize(saveResult));

                return Ok(saveResult);
            }
            catch (Exception e)
            {
                _logger.LogError(e, e.Message);
                // Unlike the webhook, this action returns the raw exception message to the caller.
                return StatusCode(500, e.Message);
            }
        }

        private void CheckConfiguration()
        {
            // The validator alone decides whether the configuration counts as complete; this
            // method only turns a false result into an exception.
            if (!_cymevexOptionsValidator.IsValid())
            {
                throw new MissingConfigurationException("Seems like you didn't complete the Cymevex configuration. Please check ICymevexSettings implementation or Appsettings.");
            }
        }
    }
}
