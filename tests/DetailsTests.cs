/*
 * Drives the app's details page through text commands sent to a host started with the preloaded
 * clips, and checks the screen text each command returns. Each test starts a host, runs a script
 * of taps, typing, sliders and answers to alerts or action sheets, and stops the host in finally
 * so a failed assertion still shuts it down. The list row helper finds a clip's row by its title
 * so tests can check stored values or absence. Every test ends by asserting that the host recorded
 * no errors.
 */
using System;
using System.Linq;
using Android.Host;
using Xunit;

namespace WhatNote.Tests
{
	/// <summary>
	/// Adding, editing, saving and removing a clip on the details page
	/// (VideoListPage.UpdateCurrentMove decides what is stored).
	/// </summary>
	public class DetailsTests
	{
		/// <summary>The list row of the clip with this title, or null.</summary>
		static string Row(string screen, string title)
		{
			// The trailing " | " after the title stops a title from matching a longer one that
			// starts with it, so "My Clip" never picks the row of "My Clip Two"; a missing title
			// gives null, which the tests use to prove a clip was removed.
			return screen.Split('\n').FirstOrDefault(line => line.Contains("] row: (image) | " + title + " | "));
		}

		[Fact]
		public void AddingAClipThroughTheDetailsPageListsItWithItsValues()
		{
			// The preloaded device holds 12 clips, which the counters asserted later are measured
			// against.
			var host = TestDevice.StartPreloaded();
			try
			{
				string empty = host.Do("tap New");
				// A new clip opens with default values: title "New Video", any key, any mode,
				// rating 0 and the notes hint.
				Assert.Contains("== VideoDetailsPage ==", empty);
				Assert.Contains("[5] entry: New Video", empty);
				Assert.Contains("[6] picker: any key", empty);
				Assert.Contains("[7] picker: any mode", empty);
				Assert.Contains("Rating 0\n", empty);
				Assert.Contains("[14] editor: Add your notes here", empty);
				// Each slide returns the redrawn page, so the new rating and level can be checked
				// right away.
				Assert.Contains("Rating 3\n", host.Do("slide 9 3"));
				Assert.Contains("Level 2\n", host.Do("slide 10 2"));
				host.Do("type 5 My Clip");
				host.Do("pick 6 D");
				host.Do("pick 7 minor");
				host.Do("type 14 my notes");
				// Saving a clip that is not yet stored asks for confirmation before adding it.
				Assert.Contains("== alert: You are about to add a new video ==", host.Do("tap save"));
				host.Do("answer ADD");

				string list = host.Do("back");
				Assert.Contains("== VideoListPage ==", list);
				Assert.Contains("My Clip | Level 2 | Rating 3 | created ", Row(list, "My Clip"));
				// 12 preloaded clips plus the one just added gives 13 on the filter page.
				Assert.Contains("13 videos found", host.Do("menu"));
				host.Do("back");

				// Reopening the clip shows that key, mode and notes were stored, not only the
				// values shown in the list row.
				string stored = host.Do("tap My Clip");
				Assert.Contains("[6] picker: D", stored);
				Assert.Contains("[7] picker: minor", stored);
				Assert.Contains("[14] editor: my notes", stored);
				Assert.Empty(host.Errors);
			}
			finally
			{
				host.Stop();
			}
		}

		[Fact]
		public void AClipWithoutATitleOrLikeAStoredOneIsRefused()
		{
			var host = TestDevice.StartPreloaded();
			try
			{
				host.Do("tap New");
				host.Do("slide 9 2");
				// The untouched default title counts as no title, just as a cleared field does
				// below.
				Assert.Contains("== alert: Can't save entry. Must at least have a title ==", host.Do("tap save"));
				host.Do("answer Go back to video");
				host.Do("type 5 ");
				Assert.Contains("== alert: Can't save entry. Must at least have a title ==", host.Do("tap save"));
				host.Do("answer Go back to video");
				host.Do("type 5 First");
				host.Do("pick 6 E");
				host.Do("tap save");
				host.Do("answer ADD");
				host.Do("back");

				// Same (empty) link, key and mode as "First": a duplicate, also when going back.
				host.Do("tap New");
				host.Do("type 5 Second");
				host.Do("pick 6 E");
				// The duplicate check ignores the title, so "Second" matches "First" on link, key
				// and mode alone.
				Assert.Contains("== alert: Can't save video. Already exists in your collection ==", host.Do("tap save"));
				Assert.Contains("== VideoDetailsPage ==", host.Do("answer go back to video"));
				// Leaving the page also runs the duplicate check, and discarding from there
				// returns to the list without storing the clip.
				Assert.Contains("Already exists in your collection", host.Do("back"));
				string list = host.Do("answer discard video");
				Assert.Contains("== VideoListPage ==", list);
				Assert.NotNull(Row(list, "First"));
				Assert.Null(Row(list, "Second"));
				Assert.Empty(host.Errors);
			}
			finally
			{
				host.Stop();
			}
		}

		[Fact]
		public void SavingToTheCurrentVideoKeepsTheChangesAndDiscardingDropsThem()
		{
			var host = TestDevice.StartPreloaded();
			try
			{
				host.Do("tap Piano Basics Lesson One");
				host.Do("type 14 practise daily");
				host.Do("slide 9 2");
				string sheet = host.Do("back");
				// An existing clip whose title is unchanged gets three choices when left with
				// edits.
				Assert.Contains("answer: save to current video | discard changes and close | Go back to video", sheet);
				Assert.Contains("Piano Basics Lesson One | Level 1 | Rating 2 | ", Row(host.Do("answer save to current video"), "Piano Basics Lesson One"));

				string stored = host.Do("tap Piano Basics Lesson One");
				Assert.Contains("[14] editor: practise daily", stored);
				host.Do("slide 10 4");
				host.Do("back");
				host.Do("answer discard changes and close");
				// Discarding dropped the level change, so the stored level 1 comes back.
				Assert.Contains("Level 1\n", host.Do("tap Piano Basics Lesson One"));

				// A changed title also offers a second clip; the first one stays as stored.
				host.Do("type 5 Piano Basics Two");
				// A changed title adds "save as new video" to the choices.
				Assert.Contains("answer: save as new video | save to current video", host.Do("back"));
				string list = host.Do("answer save as new video");
				Assert.NotNull(Row(list, "Piano Basics Two"));
				Assert.NotNull(Row(list, "Piano Basics Lesson One"));
				Assert.Empty(host.Errors);
			}
			finally
			{
				host.Stop();
			}
		}

		[Fact]
		public void LeavingAnUnchangedClipReturnsToTheListAndStaysThere()
		{
			var host = TestDevice.StartPreloaded();
			try
			{
				host.Do("tap Violin Bow Hold");
				string list = host.Do("back");
				Assert.Contains("== VideoListPage ==", list);
				// Leaving an unchanged clip shows no action sheet at all.
				Assert.DoesNotContain("== action sheet", list);

				// Saving an unchanged clip leaves nothing to ask either; the list stays after menu and back.
				host.Do("tap Violin Bow Hold");
				host.Do("tap save");
				Assert.Contains("== VideoListPage ==", host.Do("back"));
				host.Do("menu");
				Assert.Contains("== VideoListPage ==", host.Do("back"));
				Assert.Empty(host.Errors);
			}
			finally
			{
				host.Stop();
			}
		}

		[Fact]
		public void DetailsHideOnlyProtectedLinksAndADateChangeAsksToSave()
		{
			var host = TestDevice.StartPreloaded();
			try
			{
				host.Do("tap Vivaldi Spring Excerpt");
				string details = host.Do("tap Details");
				// The Vivaldi clip's link is hidden on the Details view and replaced by this
				// message.
				Assert.Contains("editor: Can't show path because it looks like it wants to be hidden by the provider", details);
				host.Do("date 2 2020-01-02");
				host.Do("back");
				host.Do("back");
				// The date edit on the Details view is enough for the sheet to appear when leaving
				// the clip.
				Assert.Contains("== action sheet: Saving Video ==", host.Screen);
				host.Do("answer discard changes and close");

				foreach (var link in new[] { "https://vimeo.com/12345", "http://127.0.0.1/clips/dance.mp4", "https://www.dropbox.com/s/x/dance.mp4" })
				{
					host.Do("tap New");
					host.Do("clip " + link);
					host.Do("tap import");
					host.Do("answer Clipboard");
					string path = host.Do("tap Details");
					// Of the three links only the dropbox one is hidden; the vimeo and loopback
					// links are shown as typed.
					Assert.Equal(!link.Contains("dropbox"), path.Contains("editor: " + link));
					host.Do("back");
					host.Do("tap Remove");
				}
				Assert.Empty(host.Errors);
			}
			finally
			{
				host.Stop();
			}
		}

		[Fact]
		public void RemovingAClipOnItsPageOrFromTheListUpdatesTheTagCounters()
		{
			var host = TestDevice.StartPreloaded();
			try
			{
				// Three preloaded clips carry the Piano tag before any removal.
				Assert.Contains("| Piano | (3)", host.Do("menu"));
				host.Do("back");

				// Kept after all: its unsaved edit is offered for saving.
				host.Do("tap Piano Basics Lesson One");
				host.Do("type 5 Piano Basics");
				host.Do("tap Remove");
				// Answering no to the removal keeps the clip, and since its title was edited, the
				// saving sheet follows.
				Assert.Contains("== action sheet: Saving Video ==", host.Do("answer no"));
				host.Do("answer discard changes and close");

				host.Do("tap Piano Basics Lesson One");
				Assert.Contains("== alert: remove video ==", host.Do("tap Remove"));
				Assert.Null(Row(host.Do("answer yes"), "Piano Basics Lesson One"));

				// Holding a row in the list opens a sheet with Delete, which asks again before
				// removing.
				host.Do("hold Blues Piano Left Hand");
				Assert.Contains("== alert: Remove video ==", host.Do("answer Delete"));
				Assert.Null(Row(host.Do("answer OK"), "Blues Piano Left Hand"));
				string filter = host.Do("menu");
				// Two of the 12 clips were removed, both tagged Piano, so the Piano count drops
				// from 3 to 1.
				Assert.Contains("10 videos found", filter);
				Assert.Contains("| Piano | (1)", filter);
				Assert.Empty(host.Errors);
			}
			finally
			{
				host.Stop();
			}
		}
	}
}
