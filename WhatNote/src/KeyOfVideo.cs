/*
 * Binds a key picker to a video's stored key, using the picker index itself as the stored key
 * value, so the list order is the encoding. Construction fills the picker and preselects it before
 * subscribing to changes. Each later change to a new index is written back to the video, which is
 * then flagged for update, and the index is passed to the registered callback.
 */
using Xamarin.Forms;
using MelroLix;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace WhatNote
{
    public class KeyOfVideo
    {
        /// <summary>
        /// Position matters: index 0 is "any key", and a stored Key of 4 selects "Eb".
        /// </summary>
        readonly List<string> keyList = new List<string>
            {
                "any key", "C", "Db", "D", "Eb", "E", "Fb", "F", "Gb", "G", "Ab", "A", "Bb", "B"
            };

        TblVideos _currentDanceMove;
        readonly Picker _picker;
        Func<int, Task> _KeyOfVideoChangedCallback;
        int _lastSelectedKeyOfVideo;



        public KeyOfVideo(Picker picker, TblVideos currentDanceMove = null)
        {
            _currentDanceMove = currentDanceMove;
            _picker = picker;

            foreach (string key in keyList)
            {
                _picker.Items.Add(key);
            }

            if (currentDanceMove == null)
            {
                _picker.SelectedIndex = 0;
            }
            else
            {
                // The stored key is used directly as the picker index, with no mapping step.
                _picker.SelectedIndex = (int)_currentDanceMove.Key;
            }

            // Recorded after the initial selection and before subscribing, so setup is not treated
            // as a change.
            _lastSelectedKeyOfVideo = _picker.SelectedIndex;


            _picker.SelectedIndexChanged += OnKeyOfVideoChanged;
        }

        public void RegisterKeyOfVideoChangedCallback(Func<int, Task> callback)
        {
            _KeyOfVideoChangedCallback = callback;
        }

        public void OnKeyOfVideoChanged(object sender, EventArgs e)
        {
            // Events reporting the same index as last time are ignored, so the video and callback
            // see only real changes.
            if (_lastSelectedKeyOfVideo != _picker.SelectedIndex)
            {
                _lastSelectedKeyOfVideo = _picker.SelectedIndex;
                if (_currentDanceMove != null)
                {
                    _currentDanceMove.Key = (uint)_picker.SelectedIndex;
                    _currentDanceMove.NeedsUpdate = true;
                }
                if (_KeyOfVideoChangedCallback != null)
                {
                    _KeyOfVideoChangedCallback(_picker.SelectedIndex);
                }
            }
        }

        public int GetSelectedKeyOfVideoIndex()
        {
            return _picker.SelectedIndex;
        }

    }
}
