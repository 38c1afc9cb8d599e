using System;
using System.Diagnostics;

namespace MelroLix
{
    /// <summary>
    /// Helpers shared by the pages.
    /// </summary>
    public static class Method
    {
        /// <summary>
        /// Set when a page has put new data into the open clip's details.
        /// </summary>
        public static bool IsDetailsUpdate { get; set; }

        /// <summary>
        /// Runs the method and returns its result. A failure is written to the debug output with
        /// the caller's name; it is thrown on when rethrow is true, otherwise default(T) is returned.
        /// </summary>
        public static T ExecuteMethod<T>(Func<T> method, string callerName, bool rethrow)
        {
            try
            {
                return method();
            }
            catch (Exception exc)
            {
                Debug.WriteLine(callerName + ": " + exc.Message);
                if (rethrow)
                {
                    throw;
                }
                return default(T);
            }
        }
    }
}
