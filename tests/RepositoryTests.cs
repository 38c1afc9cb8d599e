/*
 * Checks the repository's rules on a real SQLite file: tags created once and linked per clip,
 * combined filters, duplicate detection by link, key and mode, importing a video list, exporting a
 * playlist and reading it back, and updating or deleting tags and clips. Each test gets a new
 * repository through a helper that first resets the device folder, and clips are built with fixed
 * values apart from title, link, key and mode. The assembly turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelroLix;
using SQLite.Net.Platform.XamarinAndroid;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WhatNote.Tests
{
	/// <summary>
	/// The repository's rules (tags, filters, duplicates, list import and export), through
	/// DanceMovesRepository on a real SQLite file in a fresh device folder.
	/// </summary>
	public class RepositoryTests
	{
		/// <summary>
		/// Fresh resets the device folder before the repository opens its database, so each test
		/// starts with an empty store.
		/// </summary>
		static DanceMovesRepository NewRepository()
		{
			TestDevice.Fresh();
			return new DanceMovesRepository(new SQLitePlatformAndroid());
		}

		/// <summary>
		/// The creation date and LastViewed value are fixed so imported and stored dates can be
		/// compared exactly.
		/// </summary>
		static TblVideos Clip(string title, string link, uint key = 1, uint mode = 1)
		{
			return new TblVideos
			{
				Title = title, YoutubeVideoKey = link, Key = key, Mode = mode, Level = 2, Rating = 3,
				Comments = "notes", ThumbNailVideo = string.Empty, DateCreated = new DateTime(2016, 3, 5),
				DateAdded = DateTime.Now, LastViewed = DateTime.Parse("1980-01-01")
			};
		}

		/// <summary>
		/// Sorted names make tag lists comparable whatever order the repository returns.
		/// </summary>
		static async Task<List<string>> TagNames(DanceMovesRepository repo, int videoId)
		{
			return (await repo.GetTagsAsync(videoId)).Select(t => t.Name).OrderBy(n => n).ToList();
		}

		[Fact]
		public async Task AddingClipsWithTagNamesOrIdsCreatesEachTagOnceAndLinksIt()
		{
			var repo = NewRepository();
			int first = await repo.AddNewMoveAsync(Clip("Blues", "https://youtu.be/aaaaaaaaaaa"), new List<string> { "Piano", "Blues" });
			int second = await repo.AddNewMoveAsync(Clip("Jazz", "https://youtu.be/bbbbbbbbbbb"), new List<string> { "Piano", "Jazz" });

			Assert.NotEqual(first, second);
			// "Piano" is used by both clips but exists once, so three tags in all.
			Assert.Equal(new[] { "Blues", "Jazz", "Piano" }, (await repo.GetAllTagsAsync()).Select(t => t.Name).OrderBy(n => n));
			Assert.Equal(new[] { "Blues", "Piano" }, await TagNames(repo, first));
			Assert.Equal(new[] { "Jazz", "Piano" }, await TagNames(repo, second));
			int piano = await repo.CheckIfTagExists("Piano");
			Assert.Equal(2, await repo.GetUsedTagsCountAsync(piano));

			// The overload with tag ids links existing tags; AddNewTagAsync returns the id of the
			// tag it creates.
			int third = await repo.AddNewMoveAsync(Clip("Ballad", "https://youtu.be/ccccccccccc"), new List<int> { piano, await repo.AddNewTagAsync("Ballad") });
			Assert.Equal(new[] { "Ballad", "Piano" }, await TagNames(repo, third));
			Assert.Equal(new[] { "Blues", "Piano" }, await TagNames(repo, first));
		}

		[Fact]
		public async Task FilteringCombinesTagsSearchKeyAndMode()
		{
			var repo = NewRepository();
			await repo.AddNewMoveAsync(Clip("Piano Blues", "https://youtu.be/aaaaaaaaaaa", 1, 1), new List<string> { "Piano", "Blues" });
			await repo.AddNewMoveAsync(Clip("Piano Etude", "https://youtu.be/bbbbbbbbbbb", 3, 2), new List<string> { "Piano" });
			await repo.AddNewMoveAsync(Clip("Sax Solo", "https://youtu.be/ccccccccccc", 1, 2), new List<string> { "Sax" });
			int piano = await repo.CheckIfTagExists("Piano");
			int sax = await repo.CheckIfTagExists("Sax");

			Func<IList<int>, string, int, int, Task<string[]>> titles = async (tags, search, key, mode) =>
				(await repo.GetFilteredMovesAsync(tags, search, key, mode)).Select(v => v.Title).OrderBy(t => t).ToArray();

			// An empty tag list, null search and -1 for key and mode apply no filter, so all three
			// clips come back.
			Assert.Equal(3, (await titles(new List<int>(), null, -1, -1)).Length);
			Assert.Equal(new[] { "Piano Blues", "Piano Etude" }, await titles(new List<int>(), "Piano", -1, -1));
			Assert.Equal(new[] { "Piano Blues", "Piano Etude" }, await titles(new List<int> { piano }, null, -1, -1));
			// Several tags give the clips carrying any of them, not only those carrying all.
			Assert.Equal(new[] { "Piano Blues", "Piano Etude", "Sax Solo" }, await titles(new List<int> { piano, sax }, null, -1, -1));
			Assert.Equal(new[] { "Sax Solo" }, await titles(new List<int> { piano, sax }, "Solo", -1, -1));
			// Key 1 narrows the tag result to the two clips with that key.
			Assert.Equal(new[] { "Piano Blues", "Sax Solo" }, await titles(new List<int> { piano, sax }, null, 1, -1));
			Assert.Equal(new[] { "Piano Etude" }, await titles(new List<int> { piano }, null, -1, 2));
			Assert.Equal(new[] { "Piano Blues", "Sax Solo" }, await titles(new List<int>(), null, 1, -1));
			Assert.Equal(new[] { "Sax Solo" }, await titles(new List<int>(), "Solo", -1, 2));
		}

		[Fact]
		public async Task ADuplicateNeedsTheSameLinkKeyAndMode()
		{
			var repo = NewRepository();
			int id = await repo.AddNewMoveAsync(Clip("Blues", "https://youtu.be/aaaaaaaaaaa", 1, 1), new List<int>());

			// A match on link, key and mode returns the stored id whatever the title; a differing
			// key, mode or link gives -1.
			Assert.Equal(id, await repo.CheckIfVideoExists(Clip("Other title", "https://youtu.be/aaaaaaaaaaa", 1, 1)));
			Assert.Equal(-1, await repo.CheckIfVideoExists(Clip("Blues", "https://youtu.be/aaaaaaaaaaa", 2, 1)));
			Assert.Equal(-1, await repo.CheckIfVideoExists(Clip("Blues", "https://youtu.be/aaaaaaaaaaa", 1, 2)));
			Assert.Equal(-1, await repo.CheckIfVideoExists(Clip("Blues", "https://youtu.be/bbbbbbbbbbb", 1, 1)));
		}

		/// <summary>
		/// The first clip gives only a bare video key plus date, level, rating, key and mode; the
		/// second gives a full link and nothing but its title and tags.
		/// </summary>
		const string TwoClips = "<?xml version=\"1.0\" encoding=\"utf-8\"?><VideoList><MetaData>shared</MetaData>" +
			"<Video Title=\"One\" DateC=\"05 Mar 2016\" Level=\"2\" Rating=\"4\" YoutubeKey=\"aaaaaaaaaaa\" Key=\"3\" Mode=\"1\"><Tags><Name>Piano</Name><Name>Blues</Name></Tags></Video>" +
			"<Video Title=\"Two\" YoutubeKey=\"https://youtu.be/bbbbbbbbbbb\"><Tags><Name>Piano</Name></Tags></Video></VideoList>";

		[Fact]
		public async Task ImportCountsNewClipsSkipsStoredOnesAndStopsAtABadAttribute()
		{
			var repo = NewRepository();
			Assert.Equal(2, await repo.FillDBContent(TwoClips));
			// Importing the same list again adds nothing, as both clips are already stored.
			Assert.Equal(0, await repo.FillDBContent(TwoClips));

			var one = (await repo.GetFilteredMovesAsync()).Single(v => v.Title == "One");
			// The bare key is stored as a full youtu.be link.
			Assert.Equal("https://youtu.be/aaaaaaaaaaa", one.YoutubeVideoKey);
			Assert.Equal(new DateTime(2016, 3, 5), one.DateCreated);
			Assert.Equal((uint)3, one.Key);
			Assert.Equal(new[] { "Blues", "Piano" }, await TagNames(repo, one.Id));

			// The changed list holds one clip that is new and one with a non-numeric level.
			string bad = TwoClips.Replace("Title=\"Two\"", "Title=\"Three\" Level=\"high\"").Replace("Title=\"One\"", "Title=\"New One\"").Replace("aaaaaaaaaaa", "ccccccccccc");
			Assert.Equal(0, await repo.FillDBContent(bad));
			// The import reports 0, yet "New One", listed before the bad clip, is stored, making 3
			// clips.
			Assert.Equal(3, await repo.GetUsedVideoCountAsync());
		}

		[Fact]
		public async Task ASavedPlaylistImportsBackWithItsTags()
		{
			var repo = NewRepository();
			// The exporter is given this repository through App and a product context before it
			// runs.
			MelroLix.App.Initialize(null, null, repo);
			MelroLix.App.ProductBaseContexInstance = new ProductContext();
			int id = await repo.AddNewMoveAsync(Clip("Blues", "https://youtu.be/aaaaaaaaaaa", 5, 2), new List<string> { "Piano", "Blues" });
			await repo.AddNewMoveAsync(Clip("Left out", "https://youtu.be/bbbbbbbbbbb"), new List<string> { "Sax" });

			// Only the listed id is exported, so "Left out" and its Sax tag stay behind.
			string path = await new ImportExportList().SavePlayList("Shared.wst", new List<int> { id });
			Assert.NotEqual(string.Empty, path);

			var other = NewRepository();
			// Another fresh store reads the exported file back as exactly one clip, with link,
			// key, mode and tags as exported.
			Assert.Equal(1, await other.FillDBContent(File.ReadAllText(path)));
			var clip = (await other.GetFilteredMovesAsync()).Single();
			Assert.Equal("Blues", clip.Title);
			Assert.Equal("https://youtu.be/aaaaaaaaaaa", clip.YoutubeVideoKey);
			Assert.Equal((uint)5, clip.Key);
			Assert.Equal((uint)2, clip.Mode);
			Assert.Equal(new[] { "Blues", "Piano" }, await TagNames(other, clip.Id));
		}

		[Fact]
		public async Task SavingTagsReplacesLinksAndDeletingRemovesThem()
		{
			var repo = NewRepository();
			var clip = Clip("Blues", "https://youtu.be/aaaaaaaaaaa");
			clip.Id = await repo.AddNewMoveAsync(clip, new List<string> { "Piano", "Blues" });
			int other = await repo.AddNewMoveAsync(Clip("Jazz", "https://youtu.be/bbbbbbbbbbb"), new List<string> { "Blues" });

			clip.Tags = new List<TblTags> { new TblTags { Name = "Piano" }, new TblTags { Name = "Ballad" } };
			clip.Title = "Blues ballad";
			// Saving the clip replaces its tag links by name: Blues is dropped, Ballad is created
			// and linked, Piano stays.
			await repo.UpdateMoveAndTagsAsync(clip);
			Assert.Equal(new[] { "Ballad", "Piano" }, await TagNames(repo, clip.Id));
			Assert.Equal("Blues ballad", (await repo.GetMoveAsync(clip.Id)).Title);

			await repo.DeleteMoveAsync(clip.Id);
			Assert.Null(await repo.GetMoveAsync(clip.Id));
			// Deleting the clip removes its links, so Piano is used by no clip, while the other
			// clip keeps Blues.
			Assert.Equal(0, await repo.GetUsedTagsCountAsync(await repo.CheckIfTagExists("Piano")));
			Assert.Equal(new[] { "Blues" }, await TagNames(repo, other));
		}

		[Fact]
		public async Task UpdatingTagsDropsTagsNoClipUses()
		{
			var repo = NewRepository();
			await repo.AddNewMoveAsync(Clip("Blues", "https://youtu.be/aaaaaaaaaaa"), new List<string> { "Piano" });
			await repo.AddNewTagAsync("Unused");

			// The given list adds "Listed", and "Unused", linked to no clip, is dropped, while
			// Piano stays because a clip uses it.
			await repo.UpdateTagsAsync(new List<TblTags> { new TblTags { Name = "Listed" } });

			Assert.Equal(new[] { "Listed", "Piano" }, (await repo.GetAllTagsAsync()).Select(t => t.Name).OrderBy(n => n));
		}
	}
}
