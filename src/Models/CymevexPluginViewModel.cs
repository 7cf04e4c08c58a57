/*
 * View model that carries the script URL handed to the plugin's view.
 */
namespace Cymevex.ContentPlatform.Plugins.Optimizely.Models
{
    public class CymevexPluginViewModel
    {
        public string CymevexScriptUrl { get; set; } = "";
    }
}
