/*
 * Declares the "Cymevex" editing tab group that content properties can be placed under.
 */
using EPiServer.DataAnnotations;
using System.ComponentModel.DataAnnotations;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Models
{
    [GroupDefinitions]
    public class CymevexGroupNames
    {
        [Display(GroupName = Cymevex)]
        public const string Cymevex = "Cymevex";
    }
}
