/*
 * Tags clips on the tags page and checks that changes reach the details page, the filter menu and
 * other clips. TagLine pulls the tag label from a details screen, so the tests can compare a
 * clip's tags before and after a save or a reopen. Row counts on the tags page show how many clips
 * use each tag, and the tests check how toggles, renames and deletions change them.
 */
using System;
using System.Linq;
using Android.Host;
using Xunit;

namespace WhatNote.Tests
{
	/// <summary>
	/// Tagging a clip on VideoDetailsTagsPage; UpdateCurrentTags hands the edits back
	/// to the details page when it shows again.
	/// </summary>
	public class TagsTests
	{
		/// <summary>The details page's tag line (the label after the Tags button).</summary>
		static string TagLine(string screen)
		{
			var lines = screen.Split('\n').ToList();
			// The label sits on the line right after the line that ends with "] button: Tags".
			string line = lines[lines.FindIndex(l => l.EndsWith("] button: Tags", StringComparison.Ordinal)) + 1];
			// Adding 7 skips the seven characters of "label: ".
			return line.Substring(line.IndexOf("label: ", StringComparison.Ordinal) + 7);
		}

		[Fact]
		public void ATagSwitchedOnIsStoredWithTheClipAndShownWhenItIsOpenedAgain()
		{
			var host = TestDevice.StartPreloaded();
			try
			{
				host.Do("tap Violin Bow Hold");
				string tags = host.Do("tap Tags");
				Assert.Contains("== VideoDetailsTagsPage: Edit Tags ==", tags);
				Assert.Contains("row: (on) | Violin | (2)", tags);
				Assert.Contains("row: (off) | Jazz | (1)", tags);

				host.Do("type 1 A name of more than twenty-five letters");
				string added = host.Do("tap Add Tag");
				// The name is cut to 25 characters, and the new tag starts off with a count of 0.
				Assert.Contains("[3] row: (off) | A name of more than twent | (0)", added);
				host.Do("type 1 Jazz");
				// A name that already exists is refused.
				Assert.Contains("== alert: Tag already exists ==", host.Do("tap Add Tag"));
				host.Do("answer OK");

				host.Do("toggle Jazz");
				host.Do("toggle A name of more");
				host.Do("toggle Violin");
				string details = host.Do("back");
				// The label lists Technique first, then the new tag, then Jazz.
				Assert.EndsWith("Technique, A name of more than twent, Jazz", TagLine(details));
				Assert.DoesNotContain("Violin", TagLine(details));

				host.Do("tap save");
				host.Do("answer save to current video");
				host.Do("back");
				string reopened = host.Do("tap Violin Bow Hold");
				// After saving, reopening the clip shows the same tag label.
				Assert.Equal(TagLine(details), TagLine(reopened));
				tags = host.Do("tap Tags");
				// Jazz rises from 1 to 2 and Violin falls from 2 to 1.
				Assert.Contains("row: (on) | Jazz | (2)", tags);
				Assert.Contains("row: (off) | Violin | (1)", tags);
				Assert.Empty(host.Errors);
			}
			finally
			{
				host.Stop();
			}
		}

		[Fact]
		public void ARenamedTagCarriesItsNewNameToEveryClip()
		{
			var host = TestDevice.StartPreloaded();
			try
			{
				host.Do("tap Piano Basics Lesson One");
				host.Do("tap Tags");
				// Typing over Piano renames it; the count of 3 below shows all three clips carry
				// the new name.
				host.Do("type Piano Keyboard");
				Assert.Contains("Keyboard", TagLine(host.Do("back")));
				host.Do("back");
				host.Do("answer save to current video");
				Assert.Contains("| Keyboard | (3)", host.Do("menu"));
				host.Do("back");
				// A clip that was never opened also shows the new name.
				Assert.Contains("Keyboard", TagLine(host.Do("tap Moonlight Sonata Slow Tutorial")));
				Assert.Empty(host.Errors);
			}
			finally
			{
				host.Stop();
			}
		}

		[Fact]
		public void DeletingAUsedTagAsksAndTakesItOffItsClipsTheOpenOneToo()
		{
			var host = TestDevice.StartPreloaded();
			try
			{
				host.Do("tap Moonlight Sonata Slow Tutorial");
				Assert.Contains("Classical", TagLine(host.Screen));
				host.Do("tap Tags");
				host.Do("toggle Jazz");
				host.Do("hold Classical");
				// Because a clip still uses Classical, the app warns before going on.
				Assert.Contains("== alert: Tag is still used by at least one video ==", host.Do("answer Delete"));
				string tags = host.Do("answer OK");
				// Classical now has a count of 0, and Jazz, switched on for this clip, has 1.
				Assert.Contains("row: (off) | Classical | (0)", tags);
				Assert.Contains("row: (on) | Jazz | (1)", tags);

				string details = host.Do("back");
				Assert.DoesNotContain("Classical", TagLine(details));
				Assert.Contains("Jazz", TagLine(details));
				string list = host.Do("back");
				Assert.Contains("== VideoListPage ==", list);
				// The filter menu still lists Classical, now with a count of 0.
				Assert.Contains("| Classical | (0)", host.Do("menu"));
				host.Do("back");
				Assert.DoesNotContain("Classical", TagLine(host.Do("tap Moonlight Sonata Slow Tutorial")));
				Assert.Empty(host.Errors);
			}
			finally
			{
				host.Stop();
			}
		}
	}
}
