/*
 * Filter pane contract that exposes the chosen tag ids, search text, key and mode, and takes back
 * the found-video count.
 */
using System.Threading.Tasks;
using System.Collections.Generic;

namespace MelroLix
{
    public interface IVideoFilterBasePage
    {
        Task InitializeTagList();
        IList<int> GetSwitchedOnTagIds();
        string GetSearchString();
        int GetSelectedKeyOfVideo();
        int GetSelectedModeOfVideo();
        void UpdateFoundCounter(int newCount);
    }
}
