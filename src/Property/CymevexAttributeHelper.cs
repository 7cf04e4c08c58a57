/*
 * Finds the CymevexConfigurationAttribute on a public instance member of the content's runtime
 * type with the given name. Only the first matching member is inspected, and null is returned if
 * there is no such member or attribute.
 */
using System.Linq;
using System.Reflection;
using EPiServer.Core;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Property
{
    public class CymevexAttributeHelper
    {
        public static CymevexConfigurationAttribute GetPropertyAttributes(IContent media, string propertyName)
        {
            var members = media.GetType().GetMembers(BindingFlags.Instance | BindingFlags.Public).Where(x => x.Name == propertyName).ToList();
            for (var i = 0; i < members.Count; i++)
            {
                return members[i].GetCustomAttributes<CymevexConfigurationAttribute>().FirstOrDefault();
            }
            return null;
        }
    }
}
