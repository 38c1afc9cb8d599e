/*
 * Checks the list page's sort choice and direction, the filter page's narrowing by tags, title
 * search, key and mode, and the mark on clips never viewed, all against the 12 preloaded clips.
 * Tests read titles off the screen and compare them with their expected order or with the "videos
 * found" counter on the filter page. One test stops the host and starts a new one on the same
 * device to prove the sort settings outlive a restart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Host;
using Xunit;

namespace WhatNote.Tests
{
	/// <summary>
	/// The list page's sorting and the filter page, on the 12 preloaded clips.
	/// </summary>
	public class ListTests
	{
		/// <summary>
		/// Takes the first line ending in " videos found" and parses the number before the first
		/// space, e.g. "5 videos found" gives 5; a screen without such a line throws.
		/// </summary>
		static int Found(string filterScreen)
		{
			string line = filterScreen.Split('\n').First(l => l.EndsWith(" videos found", StringComparison.Ordinal));
			return int.Parse(line.Split(' ')[0]);
		}

		static void AssertSorted(List<string> titles, bool ascending)
		{
			// Sorting with the current culture's comparer and comparing with the shown order
			// proves the list is sorted in that direction without fixing the titles in the test.
			var expected = ascending ? titles.OrderBy(t => t, StringComparer.CurrentCulture) : titles.OrderByDescending(t => t, StringComparer.CurrentCulture);
			Assert.Equal(expected.ToList(), titles);
		}

		[Fact]
		public void SortingByTitleAndItsDirectionAreKeptAfterARestart()
		{
			var host = TestDevice.StartPreloaded();
			try
			{
				// Before any choice the list is sorted by LastViewed.
				Assert.Contains("Sorted by", host.Screen);
				Assert.Contains("label: LastViewed", host.Screen);
				string dialog = host.Do("tap LastViewed");
				Assert.Contains("answer: Title | Last Viewed | New Videos | Date Added | Level | Rating | Date Created", dialog);
				string byTitle = host.Do("answer Title");
				Assert.Contains("label: Title", byTitle);
				Assert.Equal(12, TestDevice.Titles(byTitle).Count);
				// Choosing Title first sorts descending, and the button that flips it carries the
				// label "Decending" as shown.
				AssertSorted(TestDevice.Titles(byTitle), ascending: false);
				string reversed = host.Do("tap Decending");
				Assert.Contains("label: Ascending", reversed);
				AssertSorted(TestDevice.Titles(reversed), ascending: true);
			}
			finally
			{
				host.Stop();
			}

			// A plain start, not a preloaded one, reuses what the first host stored, so the 12
			// clips and the Title/Ascending choice are still there.
			host = AndroidHost.Start();
			try
			{
				// The "Got it" tap clears the screen shown at start so the list appears.
				string list = host.Do("tap Got it");
				Assert.Contains("label: Title", list);
				Assert.Contains("label: Ascending", list);
				Assert.Equal(12, TestDevice.Titles(list).Count);
				AssertSorted(TestDevice.Titles(list), ascending: true);
				Assert.Empty(host.Errors);
			}
			finally
			{
				host.Stop();
			}
		}

		[Fact]
		public void TagsSearchKeyAndModeNarrowTheListAndTheCounterFollows()
		{
			var host = TestDevice.StartPreloaded();
			try
			{
				string filter = host.Do("menu");
				Assert.Contains("[2] picker: any key", filter);
				Assert.Contains("[3] picker: any mode", filter);
				Assert.Contains("| Beginner | (5)", filter);
				Assert.Equal(12, Found(filter));

				// One tag, then a second adds its clips.
				Assert.Equal(5, Found(host.Do("toggle Beginner")));
				Assert.Equal(new[] { "Alto Sax Long Tones", "Guitar Open Chords", "Piano Basics Lesson One", "Ukulele First Song", "Violin Bow Hold" },
					TestDevice.Titles(host.Do("back")).OrderBy(t => t));
				host.Do("menu");
				// A second tag adds its clips to those of the first: 5 Beginner clips become 7.
				Assert.Equal(7, Found(host.Do("toggle Classical")));
				List<string> rows = TestDevice.Titles(host.Do("back"));
				Assert.Equal(7, rows.Count);
				Assert.Contains("Moonlight Sonata Slow Tutorial", rows);
				Assert.Contains("Vivaldi Spring Excerpt", rows);

				// Part of a title (any case), then a key, then a mode narrow it further.
				host.Do("menu");
				// The search is case-insensitive and applies within the selected tags, leaving
				// only the Vivaldi clip.
				Assert.Equal(1, Found(host.Do("type 1 SPRING")));
				Assert.Equal(new[] { "Vivaldi Spring Excerpt" }, TestDevice.Titles(host.Do("back")));
				host.Do("menu");
				Assert.Equal(6, Found(host.Do("type 1 S")));
				// A key narrows the 6 search results to a single clip.
				Assert.Equal(1, Found(host.Do("pick 2 Db")));
				Assert.Equal(new[] { "Moonlight Sonata Slow Tutorial" }, TestDevice.Titles(host.Do("back")));
				host.Do("menu");
				host.Do("pick 2 any key");
				Assert.Equal(5, Found(host.Do("pick 3 major")));
				Assert.Equal(5, TestDevice.Titles(host.Do("back")).Count);

				// Everything off shows every clip again.
				host.Do("menu");
				// Typing nothing clears the search field.
				host.Do("type 1");
				host.Do("pick 3 any mode");
				host.Do("toggle Beginner");
				Assert.Equal(12, Found(host.Do("toggle Classical")));
				Assert.Equal(12, TestDevice.Titles(host.Do("back")).Count);
				Assert.Empty(host.Errors);
			}
			finally
			{
				host.Stop();
			}
		}

		[Fact]
		public void NewClipsCarryTheMarkAndComeFirstWithNewVideosDescending()
		{
			var host = TestDevice.StartPreloaded();
			try
			{
				host.Do("tap Blues Piano Left Hand");
				string list = host.Do("back");
				string viewed = list.Split('\n').Single(l => l.Contains("| Blues Piano Left Hand |"));
				Assert.DoesNotContain("newentry.png", viewed);
				// After one clip is viewed, the other 11 still end with the new-entry image.
				Assert.Equal(11, list.Split('\n').Count(l => l.Contains("row: (image)") && l.EndsWith("| (newentry.png)", StringComparison.Ordinal)));

				host.Do("tap LastViewed");
				List<string> titles = TestDevice.Titles(host.Do("answer New Videos"));
				Assert.Contains("label: New", host.Screen);
				Assert.Equal(12, titles.Count);
				// Sorting by New Videos puts the viewed clip last; flipping the direction brings
				// it first.
				Assert.Equal("Blues Piano Left Hand", titles.Last());
				Assert.Equal("Blues Piano Left Hand", TestDevice.Titles(host.Do("tap Decending")).First());
				Assert.Empty(host.Errors);
			}
			finally
			{
				host.Stop();
			}
		}
	}
}
