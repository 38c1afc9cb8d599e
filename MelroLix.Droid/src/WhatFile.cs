/*
 * Copies a file from src to dst with System.IO, overwriting an existing destination only when
 * overwrite is true.
 */
using System.IO;
using Xamarin.Forms;
using MelroLix.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(WhatFile))]
namespace MelroLix.Droid
{
    public class WhatFile : IWhatFile
    {
        public WhatFile()
        {
        }

        public void CopyFile(string src, string dst, bool overwrite)
        {
            File.Copy(src, dst, overwrite);
        }
    }
}
