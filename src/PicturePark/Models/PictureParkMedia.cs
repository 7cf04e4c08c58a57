/*
 * Plain property classes that mirror nested JSON shapes for media data. They cover classification
 * entries, Einwilligung records with people and relation links, image analytics focal points with
 * positions, XMP and TIFF details, audit and user records, and rendered outputs with their file
 * details. None carries behaviour or serializer attributes. If they are bound with
 * System.Text.Json defaults, which match names case-sensitively, each lowercase member such as
 * _refId, _schemaId or xdefault must equal its JSON key exactly. Nested objects link through typed
 * properties and arrays. A missing object stays null and a missing number stays zero.
 */
using EPiServer.Core;
using EPiServer.DataAnnotations;
using Cymevex.ContentPlatform.Plugins.Optimizely.Media;
using Cymevex.ContentPlatform.Plugins.Optimizely.Models;
using PicturePark.Common.Serializers.SourceGenerators.Metadata;
using System;
using System.Text.Json;
namespace Cymevex.ContentPlatform.Plugins.Optimizely.PicturePark.Models;

/// <summary>
/// Classification entry made of a reference id and a schema id, a Name11 holding de and xdefault
/// text, and display strings.
/// </summary>
public class Classificationclassificationsbroader5
{
    public string _refId { get; set; }
    public Name11 name { get; set; }
    public string _schemaId { get; set; }
    public _Displayvalues13 _displayValues { get; set; }
}

public class Name11
{
    public string de { get; set; }
    public string xdefault { get; set; }
}

/// <summary>
/// _Displayvalues13 has the same four string members as the other numbered _Displayvalues classes
/// and Displayvalues; because they are separate types, changing one leaves the rest unaffected.
/// </summary>
public class _Displayvalues13
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

/// <summary>
/// Einwilligung ties Person entries and Einwilligung1 relation entries to one reference id and
/// schema id, with a Description5 text and display strings.
/// </summary>
public class Einwilligung
{
    public string _refId { get; set; }
    public Person[] person { get; set; }
    public Description5 description { get; set; }
    public Einwilligung1[] einwilligung { get; set; }
    public string _schemaId { get; set; }
    public _Displayvalues14 _displayValues { get; set; }
}

public class Description5
{
    public string de { get; set; }
    public string xdefault { get; set; }
}

public class _Displayvalues14
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

public class Person
{
    public string _refId { get; set; }
    public string givenName { get; set; }
    public string familyName { get; set; }
    public string fullName { get; set; }
    public string _schemaId { get; set; }
    public _Displayvalues15 _displayValues { get; set; }
}

public class _Displayvalues15
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

/// <summary>
/// Relation entry that names its target document by _targetId and records the relation type and the
/// document type on each side.
/// </summary>
public class Einwilligung1
{
    public string _relationType { get; set; }
    public string _sourceDocType { get; set; }
    public string _targetDocType { get; set; }
    public string _targetId { get; set; }
}

public class Detailinformationen
{
    public _Displayvalues16 _displayValues { get; set; }
}

public class _Displayvalues16
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

public class Imageanalytics
{
    public Focalpoint[] focalPoints { get; set; }
    public _Displayvalues17 _displayValues { get; set; }
}

public class _Displayvalues17
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

/// <summary>
/// Focal point with an identifier, a confidence level, a Source1 reference and an array of Position
/// coordinates.
/// </summary>
public class Focalpoint
{
    public string identifier { get; set; }
    public Source1 source { get; set; }
    /// <summary>
    /// Typed as float, so a JSON number with more precision than float holds is rounded when bound.
    /// </summary>
    public float confidenceLevel { get; set; }
    public Position[] position { get; set; }
    public _Displayvalues19 _displayValues { get; set; }
}

public class Source1
{
    public string _refId { get; set; }
    public Source2 source { get; set; }
    public string _schemaId { get; set; }
    public _Displayvalues18 _displayValues { get; set; }
}

public class Source2
{
    public string en { get; set; }
    public string de { get; set; }
    public string xdefault { get; set; }
}

public class _Displayvalues18
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

public class _Displayvalues19
{
    public string thumbnail { get; set; }
    public string list { get; set; }
    public string detail { get; set; }
    public string name { get; set; }
}

public class Position
{
    public float x { get; set; }
    public float y { get; set; }
    public _Displayvalues20 _displayValues { get; set; }
}

public class _Displayvalues20
{
    public string thumbnail { get; set; }
    public string list { get; set; }
    public string detail { get; set; }
    public string name { get; set; }
}

public class Xmpmetadata
{
    public Tiff tiff { get; set; }
    public _Displayvalues22 _displayValues { get; set; }
}

/// <summary>
/// TIFF fields: bitsPerSample is an int array and the dimensions are ints that stay 0 when absent,
/// while resolution and subsampling values are kept as strings, so no numeric parsing happens here.
/// </summary>
public class Tiff
{
    public int[] bitsPerSample { get; set; }
    public int imageLength { get; set; }
    public int imageWidth { get; set; }
    public string resolutionUnit { get; set; }
    public string xResolution { get; set; }
    public string yResolution { get; set; }
    public string yCbCrSubSampling { get; set; }
    public _Displayvalues21 _displayValues { get; set; }
}

public class _Displayvalues21
{
    public string thumbnail { get; set; }
    public string list { get; set; }
    public string detail { get; set; }
    public string name { get; set; }
}

public class _Displayvalues22
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}


/// <summary>
/// Creation and modification times plus the users behind them; a DateTime member the JSON omits
/// keeps DateTime.MinValue.
/// </summary>
public class Audit
{
    public DateTime creationDate { get; set; }
    public DateTime modificationDate { get; set; }
    public Createdbyuser createdByUser { get; set; }
    public Modifiedbyuser modifiedByUser { get; set; }
}

/// <summary>
/// Createdbyuser, Modifiedbyuser and Owner share one shape of id, names, email and a deleted flag,
/// declared as separate types.
/// </summary>
public class Createdbyuser
{
    public string id { get; set; }
    public string firstName { get; set; }
    public string lastName { get; set; }
    public string emailAddress { get; set; }
    public bool isDeleted { get; set; }
}

public class Modifiedbyuser
{
    public string id { get; set; }
    public string firstName { get; set; }
    public string lastName { get; set; }
    public string emailAddress { get; set; }
    public bool isDeleted { get; set; }
}

public class Owner
{
    public string id { get; set; }
    public string firstName { get; set; }
    public string lastName { get; set; }
    public string emailAddress { get; set; }
    public bool isDeleted { get; set; }
}

public class Displayvalues
{
    public string detail { get; set; }
    public string list { get; set; }
    public string name { get; set; }
    public string thumbnail { get; set; }
}

public class Activity
{
    public DateTime creationDate { get; set; }
    public DateTime modificationDate { get; set; }
}

/// <summary>
/// One output of a content item, tied to the item by contentId and to a format by outputFormatId,
/// with rendering and availability states as strings and a Detail for the file.
/// </summary>
public class Output
{
    public string kind { get; set; }
    public string id { get; set; }
    public string outputFormatId { get; set; }
    public string outputFormatCategory { get; set; }
    public string contentId { get; set; }
    public string renderingState { get; set; }
    public string renderingStateV2 { get; set; }
    public string availabilityState { get; set; }
    public Detail detail { get; set; }
    /// <summary>
    /// Typed as object, so the runtime type of the bound value depends on the serializer;
    /// System.Text.Json puts a JsonElement here.
    /// </summary>
    public object backupTimestamp { get; set; }
    public int attemptsLeft { get; set; }
    public int fileVersion { get; set; }
    public bool dynamicRendering { get; set; }
}

public class Detail
{
    public string kind { get; set; }
    public int width { get; set; }
    public int height { get; set; }
    public string fileExtension { get; set; }
    public object filePath { get; set; }
    /// <summary>
    /// Nullable, so a missing or null size stays null instead of becoming 0; filePath above is
    /// object, like backupTimestamp.
    /// </summary>
    public int? fileSizeInBytes { get; set; }
    public string sha1Hash { get; set; }
    public string originalFileName { get; set; }
}
