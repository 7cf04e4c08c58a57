/*
 * Copies metadata from a PicturePark content item into an Optimizely media item. SyncMetadataAsync
 * fetches the content through IPictureParkContentClient. When the media implements ICymevexMedia,
 * it writes the fresh metadata and modification date into the media's stored asset JSON. It then
 * fills each mapped media property, where every mapping pairs a property name with a path into the
 * metadata. GetPropertyValue walks that path over JsonElement values and lists, ConvertToClrValue
 * turns the result into CLR values and typed arrays, and ConvertToCsvValue joins arrays for
 * category properties; a failure on one property is logged and the others still run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using EPiServer.Core;
using Cymevex.ContentPlatform.Plugins.Optimizely.Apis;
using Cymevex.ContentPlatform.Plugins.Optimizely.Extensions;
using Cymevex.ContentPlatform.Plugins.Optimizely.Media;
using Cymevex.ContentPlatform.Plugins.Optimizely.Metadata;
using Cymevex.ContentPlatform.Plugins.Optimizely.Models;
using PicturePark.Common.Serializers.SourceGenerators.Metadata;
using Cymevex.ContentPlatform.Plugins.Optimizely.PicturePark.Apis.Contents;
using Microsoft.Extensions.Logging;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.PicturePark.Metadata;

/// <summary>
/// Keeps no state beyond its logger and content client, so separate calls share nothing.
/// </summary>
public class PictureParkMetadataSynchronizer : IMetadataSynchronizer
{
    private readonly ILogger<PictureParkMetadataSynchronizer> _logger;
    private readonly IPictureParkContentClient _contentClient;

    public PictureParkMetadataSynchronizer(ILogger<PictureParkMetadataSynchronizer> logger, IPictureParkContentClient contentClient)
    {
        _logger = logger;
        _contentClient = contentClient;
    }

   
    /// <summary>
    /// Returns without changes when the asset has no content id, the mappings are null, the fetch
    /// throws ApiException, or the content has no metadata. An empty mapping dictionary still
    /// refreshes the stored JSON but sets no property.
    /// </summary>
    public async Task SyncMetadataAsync(MediaData mediaData, ICymevexAsset asset, Dictionary<string, string> metadataPropertyMappings)
    {
        if (string.IsNullOrEmpty(asset.ContentId) || metadataPropertyMappings == null)
        {
            _logger.LogInformation("No property mappings found for metadata synchronization.");
            return;
        }

        PictureParkContentSelection? pictureParkContent;

        try
        {
            // Only ApiException is caught here; any other exception from the client propagates to
            // the caller.
            pictureParkContent = await _contentClient.GetContentAsync(asset.ContentId);
        }
        catch (ApiException ex)
        {
            _logger.LogError(ex, ex.Message);
            return;
        }

        // Also covers a null result from the client.
        if (pictureParkContent?.Metadata == null)
        {
            _logger.LogInformation("No metadata found in the Picture Park content {0} for metadata synchronization.",
                asset.ContentId);
            return;
        }

        // update picture park asset metadata
        if (mediaData is ICymevexMedia cymevexMedia)
        {
            // Rebuilds the stored asset from the media and replaces the first content selection's
            // metadata with the fetched metadata. With no content selection, the stored JSON is
            // left as it was.
            var pictureParkAsset = cymevexMedia.ToAsset<PictureParkAsset>();
            var contentSelection = pictureParkAsset.ContentSelections.FirstOrDefault();
            if (contentSelection != null)
            {
                contentSelection.Metadata = pictureParkContent.Metadata;
                pictureParkAsset.Audit.ModificationDate = pictureParkContent.Audit.ModificationDate;
                // Serialized with default JsonSerializer options, unlike the extension methods,
                // which take options from their caller.
                cymevexMedia.CymevexJson = JsonSerializer.Serialize(pictureParkAsset);
            }
        }

        // update the media data property value with picture park metadata value
        foreach (var keyValuePair in metadataPropertyMappings)
        {
            // Null here means the media type has no property by this name.
            var propertyData = mediaData.Property[keyValuePair.Key];
            if (propertyData == null)
            {
                _logger.LogInformation(
                    "The media data property {0} was not found for metadata synchronization.", keyValuePair.Key);
                continue;
            }

            // Only writable, ordinary content properties are set; read-only, metadata and dynamic
            // properties are skipped and logged.
            if (propertyData.IsReadOnly || propertyData.IsMetaData || propertyData.IsDynamicProperty ||
                !propertyData.IsPropertyData)
            {
                _logger.LogInformation(
                    "The media data property {0} was not valid for metadata synchronization.", keyValuePair.Key);
                continue;
            }

            // The try covers one mapping at a time, so a value that fails to convert logs and
            // moves on to the next property. For example, mixed array items that make Cast throw
            // InvalidCastException are handled this way.
            try
            {
                var value = GetPropertyValue(pictureParkContent.Metadata, keyValuePair.Value, propertyData);
                // A path that resolves to nothing yields null, which is assigned as it is.
                propertyData.Value = value;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Cannot synchronize metadata for the media data property {0}.",
                    keyValuePair.Key);
            }
        }
    }

    /// <summary>
    /// Resolves a dotted path with optional bracket indexes against JSON metadata. Brackets become
    /// dots, so "metadata.imageanalytics.focalPoints[0].confidenceLevel" yields imageanalytics,
    /// focalPoints, 0 and confidenceLevel once the metadata segment is skipped. A numeric segment
    /// indexes an array or list. A name reads an object property or, on an array or list, collects
    /// that property from every element. A missing property, an out-of-range index or an
    /// unsupported value returns null.
    /// </summary>
    internal static object? GetPropertyValue(object obj, string propertyPath,
        PropertyData? propertyData = null)
    {
        if (obj is null)
        {
            return null;
        }

        // Split the property path into multiple segments
        var segments = propertyPath.Replace("[", ".").Replace("]", "")
            .Split('.', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        // Split trims each segment and drops empty ones, so "a..b", "a[ 0 ]" and a trailing dot
        // resolve the same as their tidy forms.
        foreach (var segment in segments)
        {
            // skip metadata
            if (segment == "metadata")
            {
                // Any segment equal to "metadata" is skipped wherever it appears in the path, and
                // the match is case-sensitive.
                continue;
            }

            if (obj is null)
            {
                return null;
            }

            // Check if the current object is a JsonElement
            if (obj is JsonElement jsonElement)
            {
                // A numeric segment on an array steps into one element; any other segment collects
                // a property across the elements.
                if (jsonElement.ValueKind == JsonValueKind.Array)
                {
                    // Handle the current object as an array
                    if (int.TryParse(segment, out var arrayIndex))
                    {
                        // Get the element at the specified index
                        if (arrayIndex >= 0 && arrayIndex < jsonElement.GetArrayLength())
                        {
                            // Indexes 0 to length minus 1 are accepted; a negative index returns
                            // null, and so does 2 on a two-element array.
                            obj = jsonElement[arrayIndex];
                        }
                        else
                        {
                            // Index out of range
                            return null;
                        }
                    }
                    else
                    {
                        // Handle the array of objects (all have same properties)
                        var results = new List<object>();
                        // Takes the named property from each object element and from objects one
                        // array level deeper. Elements without the property are dropped, so the
                        // result can be shorter than the array or empty. For example,
                        // [{"x":1},{"y":2},[{"x":3}]] with segment x gives [1, 3] as JsonElements.
                        foreach (var item in jsonElement.EnumerateArray())
                        {
                            if (item.ValueKind == JsonValueKind.Object && item.TryGetProperty(segment, out var resultElement))
                            {
                                results.Add(resultElement);
                            }
                            else if (item.ValueKind == JsonValueKind.Array)
                            {
                                foreach (var arrayItem in item.EnumerateArray())
                                {
                                    if (arrayItem.ValueKind == JsonValueKind.Object && arrayItem.TryGetProperty(segment, out resultElement))
                                    {
                                        results.Add(resultElement);
                                    }
                                }
                            }
                        }
                        // The result is a List<object>, so the next segment goes to the list
                        // branch below.
                        obj = results;
                    }
                }
                else if (jsonElement.ValueKind == JsonValueKind.Object)
                {
                    // Handle the current object as an object
                    if (jsonElement.TryGetProperty(segment, out var property))
                    {
                        // JsonElement.TryGetProperty matches the name case-sensitively.
                        obj = property;
                    }
                    else
                    {
                        // Property not found
                        return null;
                    }
                }
                else
                {
                    // Unsupported JSON type
                    return null;
                }
            }
            else
            {
                // Handle the current object as a list of objects
                if (obj is IList<object> list)
                {
                    // A list only comes from an earlier name applied to an array, so an index here
                    // picks from the collected values; "focalPoints.confidenceLevel[0]" gives the
                    // first collected confidence level.
                    if (int.TryParse(segment, out var listIndex))
                    {
                        // Get the element at the specified index
                        if (listIndex >= 0 && listIndex < list.Count)
                        {
                            obj = list[listIndex];
                        }
                        else
                        {
                            // Index out of range
                            return null;
                        }
                    }
                    else
                    {
                        // Handle the array of objects (all have same properties)
                        var results = new List<object>();
                        // Collects again over the gathered values. Items that are not JsonElements
                        // are ignored, and array items are searched one level deep, as in the JSON
                        // branch.
                        foreach (var item in list)
                        {
                            if (item is JsonElement element)
                            {
                                if (element.ValueKind == JsonValueKind.Object && element.TryGetProperty(segment, out var resultElement))
                                {
                                    results.Add(resultElement);
                                }
                                else if (element.ValueKind == JsonValueKind.Array)
                                {
                                    foreach (var arrayItem in element.EnumerateArray())
                                    {
                                        if (arrayItem.ValueKind == JsonValueKind.Object && arrayItem.TryGetProperty(segment, out resultElement))
                                        {
                                            results.Add(resultElement);
                                        }
                                    }
                                }
                            }
                        }
                        obj = results;
                    }
                }
                else
                {
                    // Any other object type ends the walk with null, including a metadata object
                    // that is neither a JsonElement nor an IList<object>.
                    return null;
                }
            }
        }

        // The final value, whether a single JsonElement or a collected list, is turned into CLR
        // values and then joined when the target is a category property.
        var value = ConvertToClrValue(obj);
        value = ConvertToCsvValue(value, propertyData);

        return value;
    }

    private static object? ConvertToClrValue(object? obj)
    {
        if (obj is JsonElement jsonElement)
        {
            // A JSON object is returned as the JsonElement itself. A string may become a DateTime,
            // and a number becomes int when it fits and double otherwise. The default arm covers
            // Undefined by returning the raw text.
            return jsonElement.ValueKind switch
            {
                JsonValueKind.Object => jsonElement,
                JsonValueKind.Array => ParseArray(jsonElement),
                JsonValueKind.String => ParseString(jsonElement),
                JsonValueKind.Number => ParseNumber(jsonElement),
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.Null => null,
                _ => jsonElement.GetRawText()
            };
        }

        // A collected list is converted item by item and then typed by its first item: [1, 2]
        // becomes int[] and ["a","b"] becomes string[]. Numbers that mix int and double, as in
        // [1, 2.5], become double[], and numbers mixed with other kinds give object[]. A first
        // item of another kind, such as DateTime or bool, gives object[]. A first string followed
        // by another kind, as in ["a", 1], makes Cast throw InvalidCastException.
        if (obj is IList<object> list)
        {
            var newList = new List<object>();
            foreach (var item in list)
            {
                newList.Add(ConvertToClrValue(item));
            }
            return ToTypedArray(newList);
        }

        return obj;
    }

    /// <summary>
    /// Applies the same first-item typing to a JSON array. Items that are neither strings nor
    /// numbers, such as booleans, objects, nulls or nested arrays, stay JsonElements, so [true,
    /// false] becomes an object[] of JsonElements rather than bool values.
    /// </summary>
    private static object ParseArray(JsonElement jsonElement)
    {
        var list = new List<object>();
        foreach (var element in jsonElement.EnumerateArray())
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.String:
                    list.Add(ParseString(element));
                    break;
                case JsonValueKind.Number:
                    list.Add(ParseNumber(element));
                    break;
                default:
                    list.Add(element);
                    break;
            }
        }

        return ToTypedArray(list);
    }

    /// <summary>
    /// Types a list of converted items by its first item, as ConvertToClrValue describes; an empty
    /// list becomes an empty object[].
    /// </summary>
    private static object ToTypedArray(List<object> list)
    {
        if (list.Count > 0)
        {
            return list[0] switch
            {
                int when list.All(item => item is int) => list.Cast<int>().ToArray(),
                int or double when list.All(item => item is int or double) => list.Select(item => Convert.ToDouble(item)).ToArray(),
                string => list.Cast<string>().ToArray(),
                _ => list.ToArray()
            };
        }

        return list.ToArray();
    }

    /// <summary>
    /// Text that DateTime.TryParse accepts under the current culture becomes a DateTime, so the
    /// same text can come back as a date on one server culture and as a string on another.
    /// </summary>
    private static object ParseString(JsonElement jsonElement)
    {
        var text = jsonElement.GetString();

        // Check if the string is a valid DateTime
        if (DateTime.TryParse(text, out var date))
        {
            return date;
        }

        return text!;
    }

    /// <summary>
    /// 42 gives int 42, while 42.5 and 3000000000, which is beyond the int range, give double.
    /// </summary>
    private static object ParseNumber(JsonElement jsonElement)
    {
        if (jsonElement.TryGetInt32(out var number))
        {
            return number;
        }

        return jsonElement.GetDouble();
    }

    /// <summary>
    /// Acts only on Category properties: an array becomes one comma-joined string of its elements'
    /// text, so string[] {"a","b"} gives "a,b" and int[] {1,2} gives "1,2". Single values and all
    /// other property types pass through unchanged.
    /// </summary>
    private static object? ConvertToCsvValue(object? value, PropertyData? propertyData)
    {
        if (propertyData != null &&
            propertyData.Type == PropertyDataType.Category &&
            value != null)
        {
            // convert to comma delimited string as Optimizely Category only supports this
            if (value is Array values)
            {
                return string.Join(",", values.Cast<object>());
            }
        }

        return value;
    }
}
