/*
 * Binds a mode picker to a video's stored mode, where the picker index is the stored mode value.
 * The constructor fills the picker and preselects it before subscribing. After that, each change
 * to a new index updates the video's Mode, flags the video for update and reports the index to the
 * registered callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using MelroLix;

namespace WhatNote
{
    public class ModeOfVideo
    {
        /// <summary>
        /// Order is the encoding: index 0 is "any mode", and a stored Mode of 2 selects "minor".
        /// </summary>
        readonly List<string> modeList = new List<string>
            {
                "any mode", "major", "minor"
            };

        TblVideos _currentVideo;
        readonly Picker _picker;
        Func<int, Task> _ModeOfVideoChangedCallback;
        int _lastSelectedModeOfVideo;



        public ModeOfVideo(Picker picker, TblVideos currentVideo = null)
        {
            _currentVideo = currentVideo;
            _picker = picker;

            foreach (string mode in modeList)
            {
                _picker.Items.Add(mode);
            }

            if (currentVideo == null)
            {
                _picker.SelectedIndex = 0;
            }
            else
            {
                _picker.SelectedIndex = (int)_currentVideo.Mode;
            }

            // Captured before the handler is attached, so the constructor's own selection does not
            // count as a change.
            _lastSelectedModeOfVideo = _picker.SelectedIndex;


            _picker.SelectedIndexChanged += OnModeOfVideoChanged;
        }

        public void RegisterModeOfVideoChangedCallback(Func<int, Task> callback)
        {
            _ModeOfVideoChangedCallback = callback;
        }

        public void OnModeOfVideoChanged(object sender, EventArgs e)
        {
            // Repeated events for the index already seen do nothing.
            if (_lastSelectedModeOfVideo != _picker.SelectedIndex)
            {
                _lastSelectedModeOfVideo = _picker.SelectedIndex;
                if (_currentVideo != null)
                {
                    _currentVideo.Mode = (uint)_picker.SelectedIndex;
                    _currentVideo.NeedsUpdate = true;
                }
                if (_ModeOfVideoChangedCallback != null)
                {
                    _ModeOfVideoChangedCallback(_picker.SelectedIndex);
                }
            }
        }

        public int GetSelectedModeOfVideoIndex()
        {
            return _picker.SelectedIndex;
        }

    }
}
