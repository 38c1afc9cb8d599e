using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using PCLStorage;

namespace MelroLix
{
    /// <summary>
    /// Writes clips as a playlist file that DanceMovesRepository.FillDBContent reads back: a
    /// MetaData element for the reader, then one Video element per clip, its values as
    /// attributes and its tags as Tags/Name elements.
    /// </summary>
    public class ImportExportList
    {
        private const string PLAYLIST_FOLDER = "videoplaylists";

        /// <summary>
        /// Saves the clips with the given ids to fileName in the playlist folder of the local
        /// storage and returns the file's path, or "" when the file could not be written.
        /// </summary>
        public async Task<string> SavePlayList(string fileName, List<int> ids)
        {
            try
            {
                StringBuilder content = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n");
                XmlWriterSettings settings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true };

                using (XmlWriter writer = XmlWriter.Create(content, settings))
                {
                    writer.WriteStartElement("PlayList");

                    writer.WriteStartElement("MetaData");
                    writer.WriteAttributeString("Product", App.ProductBaseContexInstance.GetProductName());
                    writer.WriteAttributeString("Created", DateTime.Now.ToString("dd MMM yyyy", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("Videos", ids.Count.ToString());
                    writer.WriteEndElement();

                    foreach (int id in ids)
                    {
                        TblVideos video = await App.DanceMovesRepo.GetMoveAsync(id);
                        if (video == null)
                        {
                            continue;
                        }
                        List<TblTags> tags = await App.DanceMovesRepo.GetTagsAsync(id);

                        writer.WriteStartElement("Video");
                        writer.WriteAttributeString("Title", video.Title ?? string.Empty);
                        writer.WriteAttributeString("DateC", video.DateCreated.ToString("dd MMM yyyy", CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("Level", video.Level.ToString());
                        writer.WriteAttributeString("Rating", video.Rating.ToString());
                        writer.WriteAttributeString("YoutubeKey", video.YoutubeVideoKey ?? string.Empty);
                        writer.WriteAttributeString("VidDuration", video.Duration.ToString());
                        writer.WriteAttributeString("VidOffset", video.VideoStart.ToString());
                        writer.WriteAttributeString("VidEnd", video.VideoEnd.ToString());
                        writer.WriteAttributeString("Key", video.Key.ToString());
                        writer.WriteAttributeString("Mode", video.Mode.ToString());
                        writer.WriteAttributeString("VidPic", video.ThumbNailVideo ?? string.Empty);
                        writer.WriteAttributeString("VidPicOffset", video.ThumbNailOffset.ToString());
                        writer.WriteAttributeString("Com", video.Comments ?? string.Empty);

                        writer.WriteStartElement("Tags");
                        foreach (TblTags tag in tags)
                        {
                            writer.WriteElementString("Name", tag.Name);
                        }
                        // Full end tags: the reader adds a clip at the end tag of its Video element.
                        writer.WriteFullEndElement();
                        writer.WriteFullEndElement();
                    }

                    writer.WriteEndElement();
                }

                string listFolder = Path.Combine(FileSystem.Current.LocalStorage.Path, PLAYLIST_FOLDER);
                Directory.CreateDirectory(listFolder);
                string filePath = Path.Combine(listFolder, fileName);
                File.WriteAllText(filePath, content.ToString());
                return filePath;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
