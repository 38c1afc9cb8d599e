using System.Collections.Generic;
using MelroLix;

namespace WhatNote
{
	/// <summary>
	/// The tags of the clip open on the details page, in the order they were given.
	/// </summary>
	public class VideoTags
	{
		private List<TblTags> _tags = new List<TblTags> ();

		public void Initialize (List<TblTags> tags)
		{
			_tags = new List<TblTags> (tags);
		}

		public List<int> GetAllTagIds ()
		{
			List<int> tagIds = new List<int> ();
			foreach (TblTags tag in _tags)
			{
				tagIds.Add (tag.Id);
			}
			return tagIds;
		}

		/// <summary>
		/// A copy of the tags; changes go through AddTag and RemoveAt.
		/// </summary>
		public List<TblTags> GetAllTags ()
		{
			return new List<TblTags> (_tags);
		}

		public void AddTag (TblTags tag)
		{
			_tags.Add (tag);
		}

		public void RemoveAt (int index)
		{
			_tags.RemoveAt (index);
		}

		/// <summary>
		/// The tag names in one line, e.g. "Jazz, Scales".
		/// </summary>
		public string GetAllTagsToString ()
		{
			List<string> names = new List<string> ();
			foreach (TblTags tag in _tags)
			{
				names.Add (tag.Name);
			}
			return string.Join (", ", names);
		}
	}
}
