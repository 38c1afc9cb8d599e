/*
 * Fills a TblVideos record from a YouTube watch page. It downloads the HTML, decodes its entities
 * and uses regular expressions to pull out the description, publish date, title and thumbnail
 * link, then turns the description into plain text with HtmlToText. If the record already holds a
 * custom title that differs from the page's title, a dialog on the main page asks the user before
 * replacing it. Static and instance helpers download thumbnail bytes and read text from the
 * platform clipboard service.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using System.Net.Http;
using PCLWebUtility;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace MelroLix
{
    public class InternetVideo
    {
        public InternetVideo()
        {
        }


        /// <summary>
        /// The method returns true or throws; it never returns false. A non-YouTube URL throws at
        /// the end, and any failure inside the try is wrapped in an outer exception. Such failures
        /// include a timeout, an error status, an unparsable date, or an error from the dialog.
        /// </summary>
        public async Task<bool> RetrieveDataFromYoutubeLink(string youtubeUrl,TblVideos currentVideo, bool includingImage = true)
        {
            if(VideoPath.IsYouTubeSource(youtubeUrl))
            {
                try
                {
                    // fetch data from the web.
                    using var httpClient = new HttpClient();
                    httpClient.Timeout = TimeSpan.FromMilliseconds(10000);
                    HttpResponseMessage response = await httpClient.GetAsync(new Uri(youtubeUrl));
                    response.EnsureSuccessStatusCode();
                    var decodedString = PCLWebUtility.WebUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);

                    // Without Singleline, the dot stops at a newline, so the greedy capture runs
                    // to the last closing p tag on that same line. When nothing matches, the group
                    // is empty and Comments is cleared.
                    currentVideo.Comments = Regex.Match(decodedString, "\"eow-description\".*?>(?<MatchedString>.*)<\\/p>", RegexOptions.IgnoreCase).Groups["MatchedString"].Value;
                    currentVideo.Comments = new HtmlToText().ConvertHtml(currentVideo.Comments);
                    currentVideo.YoutubeVideoKey = youtubeUrl;
                    var createdOn = Regex.Match(decodedString, "<meta itemprop=\"datePublished\".*?content=\"(?<MatchedString>.*)\"", RegexOptions.IgnoreCase).Groups["MatchedString"].Value;
                    // When no publish date is found, a fixed fallback date is stored. A date
                    // string that is present but malformed makes DateTime.Parse throw.
                    if(createdOn!= string.Empty)
                    {
                        currentVideo.DateCreated = DateTime.Parse(createdOn);
                    }
                    else
                    {
                        currentVideo.DateCreated = DateTime.Parse("1980-01-01");
                    }

                    // special treatment for the video title, only overwrite
                    // it if we think it makes sense, because it might have been
                    // given by the user intentionally.
                    var title = Regex.Match(decodedString, "<meta itemprop=\"name\".*?content=\"(?<MatchedString>.*)\"", RegexOptions.IgnoreCase).Groups["MatchedString"].Value;
                    // A default title is replaced silently, and a matching title needs no action.
                    // Only a custom title that differs triggers the prompt.
                    if (currentVideo.Title == TblVideos.DefaultVideoTitle)
                    {
                        currentVideo.Title = title;
                    }
                    else
                    {
                        if (currentVideo.Title != title)
                        {
                            var replaceTitle = await Application.Current.MainPage.DisplayAlert("Overwriting Existing Title", $"The new title\n\n{title}\n\nis different than your old one\n\n{currentVideo.Title}\n\nDo you want to replace it?", "YES", "NO");
                            if (replaceTitle)
                            {
                                currentVideo.Title = title;
                            }
                        }
                    }

                    // Passing false leaves ThumbNailVideo unchanged.
                    if (includingImage)
                    {
                        currentVideo.ThumbNailVideo = Regex.Match(decodedString, "itemprop=\"thumbnailUrl\".*?href=\"(?<MatchedString>.*)\"", RegexOptions.IgnoreCase).Groups["MatchedString"].Value;
                    }

                    currentVideo.DateAdded = DateTime.Now;
                    currentVideo.LastViewed = DateTime.Now;
                    return true;
                }
                catch (Exception ex)
                {
                    throw new Exception("extracting youtube tags failed", ex);
                }

            }
            throw new Exception("not a valid youtube string");
        }

    
        /// <summary>
        /// Any failure, including the 30-second timeout, returns null instead of throwing, so
        /// callers must check the result.
        /// </summary>
        static public async Task<byte[]> GetVideoThumbNail(string thumbNailLink)
        {
            using HttpClient client = new HttpClient();
            client.Timeout = TimeSpan.FromMilliseconds(30000);
            try
            {
                return await client.GetByteArrayAsync(thumbNailLink);
              
            }
            catch(Exception)
            {
                return(null);
            }
        }
       
        public string FetchVideoKeyFromClipBoard()
        {
            // The IClipBoard implementation is resolved through DependencyService on every call.
            return DependencyService.Get<IClipBoard>().GetTextFromClipBoard();
        }

    }    
}
