/*
 * Keeps a local SQLite store of video clips, tags, the links between them and cloud playlist
 * paths, and fills it from bundled CSV playlists or from XML. The constructor builds the database
 * path and starts initDB, which opens the async connection, creates the four tables, then preloads
 * a bundled playlist and refreshes the list and filter pages when they exist. Almost every public
 * method waits on the shared static Locker before it touches dbConn, so only one such block runs
 * at a time. The tag-aware add, update and import methods take no lock themselves but call helpers
 * that each take it. The link table TblVideos_Tags joins videos to tags by FKVideo and FKTag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Collections;
using SQLite.Net;
using System.Globalization;

using System.Xml;
using Xamarin.Forms;
using SqliteAsync.Helpers;

namespace MelroLix
{
    /// <summary>
    /// All methods go through one dbConn field, which stays null until initDB has run. FactoryReset
    /// sets it back to null so that initDB builds it again.
    /// </summary>
    public class DanceMovesRepository
    {
        public String StatusMessage { get; set; }
        /// <summary>
        /// Static, so every repository instance shares one lock. Methods that take it must not call
        /// another locking method of this class from inside their using block.
        /// </summary>
        private static readonly AsyncLock Locker = new AsyncLock();

        /// <summary>
        /// Built by initDB from the createConnection factory; methods that use it before initDB has
        /// assigned it will fail.
        /// </summary>
        private SQLite.Net.Async.SQLiteAsyncConnection dbConn;
        private SQLite.Net.Interop.ISQLitePlatform _sqlitePlatform;

        /// <summary>
        /// Static and starts true; initDB sets it to false once table creation has been tried,
        /// whether or not it succeeded.
        /// </summary>
        public static bool DbIsInitializing = true;

        /// <summary>
        /// Factory handed to SQLiteAsyncConnection; storeDateTimeAsTicks false makes DateTime
        /// columns store text rather than tick counts.
        /// </summary>
        private SQLiteConnectionWithLock createConnection()
        {
            return new SQLiteConnectionWithLock
                (
                    _sqlitePlatform,
                    new SQLiteConnectionString(_dbPathAndName, storeDateTimeAsTicks: false)
                );
        }


        private string _dbPathAndName;
        /// <summary>
        /// File name of the database in local storage; FactoryReset deletes the file by this same
        /// name.
        /// </summary>
        private const string VIDEO_DB = "video.db";

        private ThumbNails thumbnails;

        /// <summary>
        /// initDB is started without being awaited, so the constructor returns before the tables
        /// exist.
        /// </summary>
        public DanceMovesRepository (SQLite.Net.Interop.ISQLitePlatform sqlitePlatform)
        {
            _sqlitePlatform = sqlitePlatform;
            thumbnails = new ThumbNails();

            PCLStorage.IFolder rootFolder = PCLStorage.FileSystem.Current.LocalStorage;
            // The database path joins the platform's local storage folder and VIDEO_DB with a
            // forward slash.
            _dbPathAndName = rootFolder.Path + "/" + VIDEO_DB;
            initDB();
        }
        /// <summary>
        /// Does nothing while dbConn is already set, so a second call is harmless; after
        /// FactoryReset nulls dbConn it rebuilds everything, preload included.
        /// </summary>
        private async Task initDB()
        {
            if (dbConn == null)
            {
                try  // added May2017
                {
                    // Any exception here is swallowed, which leaves dbConn null and makes the
                    // table creation below throw and be swallowed as well.
                    dbConn = new SQLite.Net.Async.SQLiteAsyncConnection(createConnection);
                }
                catch (Exception exc)
                {
                    // does nothing but prevents app crashing
                    // from Xamarin.Insights import: "System.AppDomainUnloadedException: Exception of type 'System.AppDomainUnloadedException' was thrown.
                }
                try  // added May2017 just to get rid of database busy
                {
                    // Creates each of the four tables if it is not there yet; existing tables and
                    // rows are kept.
                    await dbConn.CreateTablesAsync<TblVideos, TblTags, TblVideos_Tags, TblCloudPlaylists>();
                }
                catch (Exception exc)
                {
                    // does nothing but prevents app crashing
                    // from Xamarin.Insights import: "System.AppDomainUnloadedException: Exception of type 'System.AppDomainUnloadedException' was thrown.
                }
                DanceMovesRepository.DbIsInitializing = false;

                // The preload and list refresh run only when Pages.List has been set by the time
                // table creation finishes.
                if (Pages.List != null)  // just a test in the case there is a first run attack
                {
                    List<string> tempPlaylists = new List<string>();
                    // The bundled file Videoplaylists/Givens.wst is read by PreloadDB through the
                    // IPreload service.
                    tempPlaylists.Add("Givens.wst");
    
                    // PreloadDB adds every line again on each run, and it does not check for an
                    // existing match the way FillDBContent does.
                    await PreloadDB(tempPlaylists);
                    await Pages.List.UpdateFilteredMovesList();
                }

                if (Pages.Filter != null)  // just a test in the case there is a first run attack
                {
                    await Pages.Filter.InitializeTagList();
                }
            }
        }

        /// <summary>
        /// An existing row with the same CloudPath is written back as it is; otherwise a new row
        /// holding only that path is inserted. A path therefore gets one row from this method.
        /// </summary>
        public async Task UpdatePlaylist(string listPath)
        {
            using (var releaser = await Locker.LockAsync())
            {
                List<TblCloudPlaylists> playList = await dbConn.Table<TblCloudPlaylists>().Where(i => i.CloudPath == listPath).ToListAsync();
                if (playList.Count > 0)
                {
                   TblCloudPlaylists toBeChanged = playList.First();
                   await dbConn.UpdateAsync(toBeChanged);
                }
                else
                {   
                   TblCloudPlaylists newList = new TblCloudPlaylists();
                   newList.CloudPath = listPath;
                   await dbConn.InsertAsync(newList);
               }
            }
        }

        /// <summary>
        /// Returns every playlist row; serverList stays null only if the query throws.
        /// </summary>
        public async Task<List<TblCloudPlaylists>> GetAllPlaylists()
        {
            List<TblCloudPlaylists> serverList = null;
            using (var releaser = await Locker.LockAsync())
            {
                serverList = await dbConn.QueryAsync<TblCloudPlaylists>("SELECT * FROM TblCloudPlaylists");
            }
            return serverList;
        }

        /// <summary>
        /// Each playlist line is one video with at least sixteen comma-separated fields. Titles and
        /// notes therefore cannot contain commas, because they would shift every later field.
        /// </summary>
        public async Task PreloadDB(IList<string> playlists)
        {
            foreach (string playlist in playlists)
            {
                // The stream comes from the platform's IPreload implementation, resolved through
                // DependencyService for each playlist.
                System.IO.Stream fileStream = DependencyService.Get<IPreload>().GetFile("Videoplaylists/" + playlist);

                using (System.IO.StreamReader textReader = new System.IO.StreamReader(fileStream))
                {
                    string line;
                    string[] words;
                    while ((line = textReader.ReadLine()) != null)
                    {
                        // Field order is title, YouTube key, key, mode, level, rating, start, end,
                        // thumbnail video, thumbnail offset, creation date, duration, notes, and
                        // then three tag names. A line with fewer than sixteen fields, or a number
                        // that fails to parse, throws and ends the whole preload.
                        words = line.Split(',');

                        // Uses the overload that takes tag names, so each of the three names is
                        // looked up or created before it is linked. Field 12 replaces the default
                        // notes only when it is not empty.
                        await AddNewMoveAsync(new TblVideos
                        {
                            Title = words[0],
                            YoutubeVideoKey = words[1],
                            Key = UInt32.Parse(words[2]),
                            Mode = UInt32.Parse(words[3]),
                            Level = UInt16.Parse(words[4]),
                            Rating = UInt16.Parse(words[5]),
                            VideoStart = UInt32.Parse(words[6]),
                            VideoEnd = UInt32.Parse(words[7]),
                            ThumbNailVideo = words[8],
                            ThumbNailOffset = UInt32.Parse(words[9]),
                            DateCreated = DateTime.Parse(words[10]),
                            Duration = UInt32.Parse(words[11]),
                            LastViewed = DateTime.Parse("1980-01-01"),
                            DateAdded = DateTime.Now,
                            Comments = (words.Length > 12 && words[12].Length > 0) ? words[12] : TblVideos.DefaultVideoNotes
                        }, new List<string> { words[13], words[14], words[15] });
                    }
                }
            }
        }


        /// <summary>
        /// Counts every video row under the lock.
        /// </summary>
        public async Task<int> GetUsedVideoCountAsync()
        {
            using (var releaser = await Locker.LockAsync())
            {
                return await dbConn.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM TblVideos");
            }
        }

        /// <summary>
        /// Returns null when no row has that Id. The id is passed as a string parameter and
        /// compared by SQLite against the integer column.
        /// </summary>
        public async Task<TblVideos> GetMoveAsync(int moveId)
        {
            TblVideos videoResult;
            List<TblVideos> results;

            using (var releaser = await Locker.LockAsync())
            {
                // Bound with ? rather than concatenated, and at most the first row is kept.
                results = await dbConn.QueryAsync<TblVideos>("SELECT T.* FROM TblVideos T WHERE T.Id = ?", moveId.ToString());
                if (results.Count < 1)  // video not existent in table
                {
                    videoResult = null;
                }
                else
                {
                    videoResult = results.First();
                }
            }
            return videoResult;
        } 

        /// <summary>
        /// This overload applies no filter and returns every video.
        /// </summary>
        public async Task<List<TblVideos>> GetFilteredMovesAsync()
        {
            using (var releaser = await Locker.LockAsync())
            {
                return await dbConn.QueryAsync<TblVideos>("SELECT T.* FROM TblVideos T");
            }
        }

        /// <summary>
        /// A tag list empty of ids together with -1 for both key and mode means no filter on those
        /// fields. A null searchString means no title filter. Selected tags match videos that carry
        /// any one of them.
        /// </summary>
        public async Task<List<TblVideos>> GetFilteredMovesAsync(IList<int> selectedTags, string searchString, int selectedKeyOfVideo, int selectedModeOfVideo)
        {
            string theTags = String.Empty;
            foreach (int tagId in selectedTags)
            {
                // Builds a comma list, so for tags 3 and 7 theTags becomes "3,7," and the trim
                // below turns it into "3,7".
                theTags = theTags + tagId.ToString() + ',';
            }
            if (theTags.Length > 0)
            {
                theTags = theTags.Substring(0, theTags.Length - 1);
            }

            string stringQuery;
            // The search text is bound as one parameter, wrapped in % so LIKE matches it anywhere
            // in the title. For "turn" the argument is "%turn%", and with no search there are no
            // arguments.
            object[] queryArgs = searchString == null ? new object[0] : new object[] { "%" + searchString + "%" };
            // Only the search text, or nothing at all, is filtering here, so the key and mode
            // clauses are never appended.
            if (selectedTags.Count == 0 && selectedKeyOfVideo == -1 && selectedModeOfVideo == -1)
            {
                if (searchString == null)
                {
                    stringQuery = "SELECT T.* FROM TblVideos T";
                }
                else
                {
                    stringQuery = "SELECT T.* FROM TblVideos T WHERE Title LIKE ?";
                }
            }
            else
            {
                // WHERE 1 = 1 gives the key and mode clauses below a WHERE to follow with AND.
                if (selectedTags.Count == 0)
                {
                    // Key or mode alone filters every video; the tag join below needs a tag.
                    stringQuery = searchString == null ? "SELECT T1.* FROM TblVideos T1 WHERE 1 = 1" : "SELECT T1.* FROM TblVideos T1 WHERE Title LIKE ?";
                }
                else if (searchString == null)
                {
                    // DISTINCT keeps a video that carries several selected tags from coming back
                    // once per matching link row.
                    stringQuery = "SELECT DISTINCT T1.* FROM TblVideos T1 INNER JOIN TblVideos_Tags T2 ON T1.Id = T2.FKVideo WHERE (T2.FKTag IN (" + theTags + "))";
                }
                else
                {
                    stringQuery = "SELECT DISTINCT T1.* FROM TblVideos T1 INNER JOIN TblVideos_Tags T2 ON T1.Id = T2.FKVideo WHERE (T2.FKTag IN (" + theTags + ")) AND Title LIKE ?";
                }

                // Trace with tags 3 and 7, search "turn", key 2 and mode -1: the join query with
                // IN (3,7) and Title LIKE ? gets " AND "Key" = 2" added, with "%turn%" as its one
                // argument.
                if (selectedKeyOfVideo != -1)
                {
                    // Key is quoted because it is an SQL keyword. Key and mode are appended as
                    // integers.
                    stringQuery += " AND \"Key\" = " + selectedKeyOfVideo.ToString();
                }

                if (selectedModeOfVideo != -1)
                {
                    stringQuery += " AND Mode = " + selectedModeOfVideo.ToString();
                }
            }

            List<TblVideos> results;

            // Only the query itself runs under the lock; the string building above needs no
            // database access.
            using (var releaser = await Locker.LockAsync())
            {
                results = await dbConn.QueryAsync<TblVideos>(stringQuery, queryArgs);
            }
            return results;
        }

        /// <summary>
        /// Returns every tag row, including tags that no video links to.
        /// </summary>
        public async Task<List<TblTags>> GetAllTagsAsync()
        {
            List<TblTags> tags;
            using (var releaser = await Locker.LockAsync())
            {
                tags = await dbConn.QueryAsync<TblTags>("SELECT T.* FROM TblTags T");
            }
            return tags;
        }

        /// <summary>
        /// Follows the link rows for videoId to their tag rows; a video without links yields an
        /// empty list.
        /// </summary>
        public async Task<List<TblTags>> GetTagsAsync(int videoId)
        {
            List<TblTags> tags;
            using (var releaser = await Locker.LockAsync())
            {
                tags = await dbConn.QueryAsync<TblTags>("SELECT T2.* FROM TblVideos_Tags AS T1 INNER JOIN TblTags AS T2 ON T2.TblTagsId = T1.FKTag WHERE T1.FKVideo = ?", videoId);
            }
            return tags;
        }

        /// <summary>
        /// Counts link rows for the tag. UpdateTagsAsync uses a count of zero to delete the tag.
        /// </summary>
        public async Task<int> GetUsedTagsCountAsync(int tagId)
        {
            int rows;
            using (var releaser = await Locker.LockAsync())
            {
                rows = await dbConn.ExecuteScalarAsync<int>("SELECT Count(*) FROM TblVideos_Tags WHERE FKTag = ?", tagId.ToString());
            }
            return rows;
        }

        /// <summary>
        /// InsertAsync answers the number of rows added; the new video's id is the key it sets.
        /// </summary>
        public async Task<int> AddNewMoveAsync(TblVideos newVideo, List<int> videoTagIds)
        {
            // Holds Locker across the video insert and all of its link inserts, so no other
            // locking call can run between them. The tag ids are not checked against TblTags.
            int result;

            using (var releaser = await Locker.LockAsync())
            {
                TblVideos_Tags videoTag;
                await dbConn.InsertAsync(newVideo);
                // The insert has just filled newVideo.Id, and each link row below uses that id. An
                // empty videoTagIds list adds only the video.
                result = newVideo.Id;
                foreach (int tagId in videoTagIds)
                {
                    videoTag = new TblVideos_Tags();
                    videoTag.FKVideo = result;
                    videoTag.FKTag = tagId;
                    await dbConn.InsertAsync(videoTag);
                }
            }
            return result;
        }

        /// <summary>
        /// Each tag name is looked up, and created when missing, before it is linked. No link rows
        /// are written unless the inserted video got an id above zero.
        /// </summary>
        public async Task<int> AddNewMoveAsync(TblVideos newVideo, List<string> tagNames, bool overwrite = false)
        {
            // Takes no lock of its own, because CheckIfTagExists and AddNewTagAsync take and
            // release Locker for each call. The video insert and link inserts here run outside the
            // lock.
            TblVideos_Tags videoTag;
            await dbConn.InsertAsync(newVideo);
            int videoId = newVideo.Id;
            if (videoId > 0)
            {
                foreach (string tagName in tagNames)
                {
                    // -1 means no tag has this name; the branch then creates it and links the new
                    // id.
                    int tagId = await CheckIfTagExists(tagName);
                    if (tagId == -1)
                    {
                        videoTag = new TblVideos_Tags();
                        videoTag.FKVideo = videoId;
                        videoTag.FKTag = await AddNewTagAsync(tagName);
                        await dbConn.InsertAsync(videoTag);
                    }
                    else
                    {
                        videoTag = new TblVideos_Tags();
                        videoTag.FKVideo = videoId;
                        videoTag.FKTag = tagId;
                        await dbConn.InsertAsync(videoTag);
                    }
                }
            }
            return videoId;
        }

        /// <summary>
        /// Does not check for an existing name, so callers look the name up first with
        /// CheckIfTagExists to avoid duplicate tags. Returns the id the insert set.
        /// </summary>
        public async Task<int> AddNewTagAsync(string name)
        {
            int result;

            using (var releaser = await Locker.LockAsync())
            {
                TblTags newTag = new TblTags { Name = name };
                await dbConn.InsertAsync(newTag);
                result = newTag.Id;
            }
            return result;
        }

        public async Task DeleteMoveAsync( int moveId)
        {
            using (var releaser = await Locker.LockAsync())
            {
                // first check if there are existing relationships with the videos that are to be deleted
                List<TblVideos_Tags> relationShips = await dbConn.Table<TblVideos_Tags>().Where(i => i.FKVideo == moveId).ToListAsync();
                // Link rows are removed before the video row. If no video has moveId, FirstAsync
                // throws after the links are already gone.
                foreach (TblVideos_Tags relation in relationShips)
                {
                    // delete any existing relationship with this video
                    await dbConn.DeleteAsync(relation);
                }
                await dbConn.DeleteAsync(await dbConn.Table<TblVideos>().Where(i => i.Id == moveId).FirstAsync());
            }
        }

        /// <summary>
        /// Removes only the tag's link rows, and the tag row itself stays. UpdateTagsAsync deletes
        /// it later because its use count is then zero.
        /// </summary>
        public async Task DeleteTagAsync( int tagId)
        {
            using (var releaser = await Locker.LockAsync())
            {
                await dbConn.ExecuteAsync("DELETE FROM TblVideos_Tags WHERE FKTag = ?", tagId);
            }
        }

        /// <summary>
        /// Copies the editable fields onto the stored row. LastViewed, DateAdded and the tag links
        /// are left untouched, unlike in UpdateMoveAndTagsAsync.
        /// </summary>
        public async Task UpdateMoveAsync(TblVideos video)
        {
            using (var releaser = await Locker.LockAsync())
            {
                // FirstAsync throws when no stored row has video.Id.
                TblVideos newVideo = await dbConn.Table<TblVideos>().Where(i => i.Id == video.Id).FirstAsync();
                newVideo.Title = video.Title;
                newVideo.DateCreated = video.DateCreated;
                newVideo.YoutubeVideoKey = video.YoutubeVideoKey;
                newVideo.Key = video.Key;
                newVideo.Mode = video.Mode;
                newVideo.Level = video.Level;
                newVideo.VideoStart = video.VideoStart;
                newVideo.VideoEnd = video.VideoEnd;
                newVideo.Rating = video.Rating;
                newVideo.ThumbNailVideo = video.ThumbNailVideo;
                newVideo.ThumbNailOffset = video.ThumbNailOffset;
                newVideo.Comments = video.Comments;
                newVideo.Duration = video.Duration;
                await dbConn.UpdateAsync(newVideo);
            }
        }

        public async Task UpdateMoveAndTagsAsync(TblVideos video)
        {
            // Runs without Locker; the tag helpers it calls take the lock one call at a time. All
            // of the video's links are dropped and rebuilt from video.Tags by name, so tag ids
            // held by the caller do not matter.
            int videoId = video.Id;
            // first delete all relationships     
            List<TblVideos_Tags> results = await dbConn.Table<TblVideos_Tags>().Where(i => i.FKVideo == videoId).ToListAsync();

            foreach (TblVideos_Tags result in results)
            {
                await dbConn.DeleteAsync(result);
            }

            // set back to basics

            int tagId;
            // Unknown names become new tags. A list holding the same name twice gives two
            // identical link rows.
            foreach (TblTags tag in video.Tags)
            {
                tagId = await CheckIfTagExists(tag.Name);
                if (tagId == -1)      // new tag try to add
                {
                    tagId = await AddNewTagAsync(tag.Name);
                }
                if (tagId >= 0)       // then add it to the Videos_Tags with the necessary videoId
                {
                    await dbConn.InsertAsync(new TblVideos_Tags { FKVideo = videoId, FKTag = tagId });
                }
            }

            // Unlike UpdateMoveAsync, this also copies LastViewed and DateAdded.
            TblVideos oldVideo = await dbConn.Table<TblVideos>().Where(i => i.Id == video.Id).FirstAsync();

            // also  update the row
            oldVideo.Title = video.Title;
            oldVideo.DateCreated = video.DateCreated;
            oldVideo.LastViewed = video.LastViewed;
            oldVideo.DateAdded = video.DateAdded;
            oldVideo.YoutubeVideoKey = video.YoutubeVideoKey;
            oldVideo.Key = video.Key;
            oldVideo.Mode = video.Mode;
            oldVideo.Level = video.Level;
            oldVideo.VideoStart = video.VideoStart;
            oldVideo.VideoEnd = video.VideoEnd;
            oldVideo.Rating = video.Rating;
            oldVideo.ThumbNailVideo = video.ThumbNailVideo;
            oldVideo.ThumbNailOffset = video.ThumbNailOffset;
            oldVideo.Comments = video.Comments;
            oldVideo.Duration = video.Duration;
            await dbConn.UpdateAsync(oldVideo);
        }

        /// <summary>
        /// First deletes every tag with no link rows, then adds any name from allTags that is still
        /// missing. A tag removed in the first pass and listed in allTags comes back with a new id.
        /// </summary>
        public async Task UpdateTagsAsync(List<TblTags> allTags)
        {
            // look for Empty Tags
            List<TblTags> Results = await dbConn.Table<TblTags>().ToListAsync();
            // this is to delete the empty tags
            foreach (TblTags Result in Results)
            {
                // GetUsedTagsCountAsync takes Locker, which is why this loop holds no lock itself.
                int usedCount = await GetUsedTagsCountAsync(Result.Id);
                if (usedCount == 0)
                {
                    await dbConn.DeleteAsync(Result);
                }
            }

            // this is to add or update a tag from the xml file
            foreach (TblTags tag in allTags)
            {
                int TagId = await CheckIfTagExists(tag.Name);
                if (TagId == -1)     // new tag
                {
                    await AddNewTagAsync(tag.Name);
                }
            }
        }

        /// <summary>
        /// Writes the whole tag row, matched by its primary key.
        /// </summary>
        public async Task UpdateTagAsync(TblTags newTag)
        {
            using (var releaser = await Locker.LockAsync())
            {
                                        await dbConn.UpdateAsync(newTag);
            }
        }

        /// <summary>
        /// Also replaces ThumbNailVideo with whatever CreateThumbNailAsync returns for the stored
        /// value and the given offset. This runs inside the lock, so the thumbnail work holds other
        /// repository calls back.
        /// </summary>
        public async Task UpdateLastViewedAsync(int videoId, DateTime lastViewed, UInt32 duration, UInt32 thumbnailOffset)
        {
            using (var releaser = await Locker.LockAsync())
            {
                // FirstAsync throws when no row has videoId.
                TblVideos newVideo = await dbConn.Table<TblVideos>().Where(i => i.Id == videoId).FirstAsync();
                newVideo.LastViewed = lastViewed;
                newVideo.ThumbNailVideo = await thumbnails.CreateThumbNailAsync(newVideo.ThumbNailVideo, thumbnailOffset);
                newVideo.Duration = duration;
                await dbConn.UpdateAsync(newVideo);
            }
        }

        /// <summary>
        /// A video counts as present when YouTube key, key and mode all match. Returns -1 when
        /// nothing matches.
        /// </summary>
        public async Task<int> CheckIfVideoExists(TblVideos video)
        {
            int existingId = -1;
            using (var releaser = await Locker.LockAsync())
            {
                List<TblVideos> videos = await dbConn.Table<TblVideos>()
                    .Where(i => (i.YoutubeVideoKey == video.YoutubeVideoKey && i.Key == video.Key && i.Mode == video.Mode))
                    .ToListAsync();
                if (videos.Count > 0)  // the video is there already
                {
                    // A clip saved as a new copy matches its original too; its own Id comes first.
                    existingId = videos.Exists(i => i.Id == video.Id) ? video.Id : videos.First<TblVideos>().Id;
                }
            }
            return existingId;
        }

        /// <summary>
        /// Names are compared exactly, and the first match's id is returned. -1 means the name is
        /// not there.
        /// </summary>
        public async Task<int> CheckIfTagExists(string tagName)
        {
            int existingId = -1;
            using (var releaser = await Locker.LockAsync())
            {
                List<TblTags> tags = await dbConn.Table<TblTags>().Where(i => i.Name == tagName).ToListAsync();
                if (tags.Count > 0)  // the tag is there already
                {
                    existingId = tags.First<TblTags>().Id;
                }
            }
            return existingId;
        }

        /// <summary>
        /// Setting dbConn to null makes the initDB call in finally rebuild the connection, the
        /// tables and the preload.
        /// </summary>
        public async Task FactoryReset()
        {

            dbConn = null;


            // The deletions run in order: database file, thumbnail folder, then the videoplaylists
            // folder. The first exception skips the rest and is swallowed.
            try
            {
                PCLStorage.IFolder rootFolder = PCLStorage.FileSystem.Current.LocalStorage;
                PCLStorage.IFile Datafile = await rootFolder.GetFileAsync(VIDEO_DB);
                await Datafile.DeleteAsync();

                thumbnails.DeleteThumbNailFolder();

                PCLStorage.IFolder listFiles = await rootFolder.GetFolderAsync("videoplaylists");
                await listFiles.DeleteAsync();

            }
            catch (Exception)
            {
            }
            finally
            {
                // out of reinitializing the data
                await initDB();
            }
        }

        /// <summary>
        /// Reads the XML as a stream and returns how many videos it inserted. Video and Tags start
        /// tags set state, Name inside Tags collects tag names, and the Video end tag writes the
        /// video unless a match exists.
        /// </summary>
        public async Task<int> FillDBContent(string xmlString)
        {
            // True between the Tags start and end tags, so Name elements elsewhere are ignored.
            bool tagBlock = false;
            int addedVideoCount = 0;
            TblVideos newVideo = new TblVideos();
            // Created at each Video start tag, so tag names must follow a Video start tag.
            List<string> xmlTags = null;

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;

            // Whitespace and comment nodes are skipped, so the text node of a Name comes straight
            // after its start tag.
            XmlReader reader = XmlReader.Create(new global::System.IO.StringReader(xmlString), settings);

            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case "MetaData":
                            // we don't process this. Just an info for user in xml file
                            break;
                        case "Video":
                            // Missing attributes fall back to defaults. A present value that does
                            // not convert throws, and the method then returns 0, although videos
                            // inserted before that point stay in the database.
                            try
                            {

                                string itemValue = reader.GetAttribute("Title");
                                newVideo.Title = itemValue ?? "No Title";
                                itemValue = reader.GetAttribute("DateC");


                                DateTime date;

                                // DateC must look like "05 Mar 2016" with English month
                                // abbreviations; any other form, or a missing attribute, gives the
                                // current time.
                                if (DateTime.TryParseExact(itemValue, "dd MMM yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                                {
                                    newVideo.DateCreated = date;
                                }
                                else
                                {

                                    newVideo.DateCreated = DateTime.Now;
                                }

                                itemValue = reader.GetAttribute("Level");
                                newVideo.Level = itemValue != null ? Convert.ToUInt16(itemValue) : (UInt16)0;

                                itemValue = reader.GetAttribute("Rating");
                                newVideo.Rating = itemValue != null ? Convert.ToUInt16(itemValue) : (UInt16)0;

                                itemValue = reader.GetAttribute("YoutubeKey");
                                newVideo.YoutubeVideoKey = itemValue ?? string.Empty;

                                itemValue = reader.GetAttribute("VidDuration");
                                newVideo.Duration = itemValue != null ? Convert.ToUInt32(itemValue) : 0;

                                itemValue = reader.GetAttribute("VidOffset");
                                newVideo.VideoStart = itemValue != null ? Convert.ToUInt32(itemValue) : 0;

                                itemValue = reader.GetAttribute("VidEnd");
                                newVideo.VideoEnd = itemValue != null ? Convert.ToUInt32(itemValue) : 0;

                                itemValue = reader.GetAttribute("Key"); // keyOfVideo Focus v. legacy here
                                // Key and Mode are parsed as UInt16 and then widened, so a value
                                // above 65535 throws and ends the import with 0.
                                newVideo.Key = (uint)(itemValue != null ? Convert.ToUInt16(itemValue) : 0);

                                itemValue = reader.GetAttribute("Mode");
                                newVideo.Mode = (uint)(itemValue != null ? Convert.ToUInt16(itemValue) : 0);

                                itemValue = reader.GetAttribute("VidPic");
                                newVideo.ThumbNailVideo = itemValue ?? string.Empty;

                                itemValue = reader.GetAttribute("VidPicOffset");
                                newVideo.ThumbNailOffset = itemValue != null ? Convert.ToUInt32(itemValue) : 0;

                                itemValue = reader.GetAttribute("Com");
                                newVideo.Comments = itemValue ?? TblVideos.DefaultVideoNotes;

                                newVideo.DateAdded = DateTime.Now;
                                // Same fixed date that PreloadDB gives to videos that were never
                                // viewed.
                                newVideo.LastViewed = DateTime.Parse("1980-01-01");

                                xmlTags = new List<string>();
                            }
                            catch (Exception exc)
                            {
                                Debug.WriteLine(exc.Message);
                                return 0;
                            }
                            break;
                        case "Tags":
                            tagBlock = true;
                            break;
                        case "Name":
                            if (tagBlock)
                            {
                                // Moves onto the child node, and only a text child is taken as the
                                // tag name.
                                reader.Read();
                                if (reader.NodeType == XmlNodeType.Text)
                                {
                                    // ReadContentAsString also moves the reader past the text.
                                    xmlTags.Add(reader.ReadContentAsString());
                                }
                            }
                            break;
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement)
                {
                    switch (reader.Name)
                    {
                        case "Tags":
                            tagBlock = false;
                            break;

                        case "Video":

                            // if existing -1 else tblVideoId
                            newVideo.YoutubeVideoKey = YouTube.ConvertLegacyYouTubeLink(newVideo.YoutubeVideoKey);

                            int existingId = await CheckIfVideoExists(newVideo);
                            // Only videos with no match on YouTube key, key and mode are inserted
                            // and counted. A matching video is skipped without any update to its
                            // tags.
                            if (existingId < 0)       // new Video
                            {
                                await AddNewMoveAsync(newVideo, xmlTags);
                                addedVideoCount++;
                            }
                            break;
                    }
                }
            }
            // Counts only the videos inserted by this call, and it is 0 when the input holds none.
            return addedVideoCount;
        }
    }
}
