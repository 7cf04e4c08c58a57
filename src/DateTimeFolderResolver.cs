/*
 * Chooses the content folder that imported assets go into. An explicitly passed folder id wins
 * when it loads as an existing content folder. Otherwise assets go into a year folder and then a
 * month folder under the configured root folder. Each of these is looked up by name among the
 * parent's children and is created and saved the first time it is needed.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using Cymevex.ContentPlatform.Plugins.Optimizely.Interfaces;
using Cymevex.ContentPlatform.Plugins.Optimizely.Models;
using Cymevex.ContentPlatform.Plugins.Optimizely.Configuration;

using System;
using System.Linq;
namespace Cymevex.ContentPlatform.Plugins.Optimizely
{
    public class DateTimeFolderResolver : IFolderResolver
    {
        private readonly CymevexOptions _cymevexOptions;
        private readonly IContentRepository _contentRepository;

        public DateTimeFolderResolver(ICymevexOptionsManager cymevexOptionsManager, IContentRepository contentRepository)
        {
            _cymevexOptions = cymevexOptionsManager.GetRequiredOptions();
            _contentRepository = contentRepository;
        }

        /// <summary>
        /// The optional id lets the asset pane choose a folder. An id that does not load as a
        /// ContentFolder falls through to the dated layout below.
        /// </summary>
        public ContentReference GetAssetFolder(ICymevexAsset asset, string contentid = null)
        {
            // If someone is getting the searchimages from the AssetsPan, we need to update the asset folder, but keep within the cymevex folders.
            if (!string.IsNullOrEmpty(contentid))
            {
                ContentReference contentFolder = new ContentReference(contentid);
                if (_contentRepository.TryGet<ContentFolder>(contentFolder, out var result))
                {
                    return result.ContentLink;
                }
            }

            var rootReference = _cymevexOptions.GetRootFolderContentReference(); // Get the custom folder added.
            var rootChildFolders = _contentRepository.GetChildren<ContentFolder>(rootReference);

            // Both names come from local server time and are not zero-padded, so the third month
            // of a year gets a child folder named 3 under the folder named by the four-digit year.
            var year = DateTime.Now.Year.ToString();
            var month = DateTime.Now.Month.ToString();

            var yearFolder =
                rootChildFolders.FirstOrDefault(f => string.Equals(f.Name, year, StringComparison.OrdinalIgnoreCase)) ?? CreateFolder(year, rootReference);

            return (_contentRepository.GetChildren<ContentFolder>(yearFolder.ContentLink)
                        .FirstOrDefault(f => string.Equals(f.Name, month, StringComparison.OrdinalIgnoreCase)) ?? CreateFolder(month, yearFolder.ContentLink)).ContentLink;
        }

        /// <summary>
        /// Saves the new folder under the parent and reloads it, so the caller gets the stored
        /// instance with its assigned ContentLink.
        /// </summary>
        private ContentFolder CreateFolder(string folderName, ContentReference parentFolder)
        {
            var folder = _contentRepository.GetDefault<ContentFolder>(parentFolder);
            folder.Name = folderName;

            var reference = _contentRepository.Save(folder);
            return _contentRepository.Get<ContentFolder>(reference);
        }
    }
}
