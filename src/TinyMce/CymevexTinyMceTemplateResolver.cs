/*
 * Picks the TinyMCE template whose MediaType equals the given string exactly, case included.
 * Returns null when none matches and the first registered one when several do.
 */
namespace Cymevex.ContentPlatform.Plugins.Optimizely.TinyMce;

public class CymevexTinyMceTemplateResolver: ICymevexTinyMceTemplateResolver
{
    private readonly IEnumerable<ICymevexTinyMceTemplate> _cymevexTinyMceTemplates;

    public CymevexTinyMceTemplateResolver(IEnumerable<ICymevexTinyMceTemplate> cymevexTinyMceTemplates)
    {
        _cymevexTinyMceTemplates = cymevexTinyMceTemplates;
    }
    public ICymevexTinyMceTemplate? Resolve(string mediaType)
    {
        return _cymevexTinyMceTemplates.FirstOrDefault(x => x.MediaType == mediaType);
    }
}
