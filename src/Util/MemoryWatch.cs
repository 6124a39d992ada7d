using System;
using System.Runtime;

namespace TT.Util
{
    /// <summary>
    /// Stops a long transfer before the host runs out of memory: Check throws
    /// InsufficientMemoryException when the next block could not be had. Runtimes without memory
    /// gates (Mono) let every check pass.
    /// </summary>
    public static class MemoryWatch
    {
        private const int BLOCK_MB = 16;

        public static void Check()
        {
            try
            {
                using (new MemoryFailPoint(BLOCK_MB))
                {
                }
            }
            catch (NotImplementedException)
            {
            }
        }
    }
}
