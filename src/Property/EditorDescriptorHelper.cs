/*
 * Passes asset-picker settings to the editing interface by filling an editor's configuration
 * dictionary. Values from a CymevexConfigurationAttribute on the property take precedence, and
 * the plugin options supply the fallbacks. Its true or false result tells the caller whether the
 * editor was configured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Logging;

using EPiServer.Shell;
using EPiServer.Shell.ObjectEditing;
using Cymevex.ContentPlatform.Plugins.Optimizely.Configuration;
using VersionResolver = Cymevex.ContentPlatform.Plugins.Optimizely.VersionResolver;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Property
{
    public static class EditorDescriptorHelper
    {
        /// <summary>
        /// Returns false without changes unless the plugin is enabled for all media or the property
        /// carries a CymevexConfigurationAttribute.
        /// </summary>
        public static bool ModifyMetadata(CymevexOptions cymevexOptions, ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            var attributesList = attributes.ToList();
            if (!cymevexOptions.EnableOnAllMedia && !attributesList.OfType<CymevexConfigurationAttribute>().Any())
                return false;

            try
            {
                var pluginPath = Paths.ToResource(typeof(EditorDescriptorHelper), string.Empty);
                // The icon path joins the plugin resource path with the version from
                // VersionResolver called with false, while the reported pluginVersion uses true;
                // the two calls can differ.
                var cdnPluginPath = pluginPath + VersionResolver.Resolve(false) + "/";

                // TryAdd leaves keys that already exist unchanged, so earlier settings on the same
                // metadata are not overwritten.
                metadata.EditorConfiguration.TryAdd("BaseCdnUrl", cymevexOptions.BaseCdnUrl);
                metadata.EditorConfiguration.TryAdd("pluginVersion", VersionResolver.Resolve(true));
                metadata.EditorConfiguration.TryAdd("pluginPath", pluginPath);
                metadata.EditorConfiguration.TryAdd("pluginIconPath", cdnPluginPath + "ClientResources/plugin/favicon.ico");
                // Each value is a string: the attribute's value when the attribute is present,
                // otherwise the option's default.
                metadata.EditorConfiguration.TryAdd("DisableDefaultMediaSelector", GetConfiguration(attributesList, p => p.DisableDefaultMediaSelector.ToString(), cymevexOptions.DisableDefaultMediaSelector.ToString()));
                metadata.EditorConfiguration.TryAdd("imageWidth", GetConfiguration(attributesList, p => p.ImageWidth.ToString(), cymevexOptions.DefaultTinyMceImageWidth.ToString()));
            }
            catch (ArgumentException ex)
            {
                LogManager.GetLogger().Error("Is Cymevex really configured? " + ex.Message, ex);
                return false;
            }

            return true;
        }

        private static string GetConfiguration(IEnumerable<Attribute> att, Func<CymevexConfigurationAttribute, string> selector, string defaultValue)
        {
            return ConfigurationRetrieve(att, selector) ?? defaultValue;
        }

        /// <summary>
        /// Reads the value from the first CymevexConfigurationAttribute in the list, or returns
        /// null when there is none, which lets GetConfiguration fall back to the default.
        /// </summary>
        public static string ConfigurationRetrieve(IEnumerable<Attribute> att, Func<CymevexConfigurationAttribute, string> selector)
        {
            return att.OfType<CymevexConfigurationAttribute>().Select(selector).FirstOrDefault();
        }
    }
}
