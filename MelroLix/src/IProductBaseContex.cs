/*
 * Per-product context that supplies preloaded video rows, a resource assembly, and the product
 * name and version.
 */
using System.Collections.Generic;
using System.Reflection;

namespace MelroLix
{
    public interface IProductBaseContex
    {
        IList<TblPreloads> GetPreloadVideoList();
        Assembly GetAssembly();
        string GetProductName();
        string GetProductVersion();
    }
}
