/*
 * Factory that lets each product build its own video detail and filter pages.
 */
using MelroLix;

namespace MelroLix
{
    public interface IProductPages
    {
        IVideoDetailsBasePage NewDetails(TblVideos video);
        IVideoFilterBasePage NewFilter();
    }
}
