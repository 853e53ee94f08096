/*
 * Opens an existing named mutex, returning null rather than throwing when it is missing or cannot
 * be opened.
 */
using System;
using System.Threading;

namespace Melvezo
{
    public class MutexEx
    {
        public MutexEx()
        {
        }

        public static Mutex OpenExisting(string name)
        {
            try
            {
                return Mutex.OpenExisting(name);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
