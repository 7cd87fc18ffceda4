/*
 * Disposes an object when the static switch allows it, and for level 1 also forces a garbage
 * collection afterwards.
 */
using System;

namespace AlarmPTZ
{
    class Generic
    {

        static bool bForceDispose = true;
        public static void Dispose(IDisposable disp, int level)
        {
            if (bForceDispose)
            {
                if(disp != null)
                    disp.Dispose();
                if(level == 1)
                    GC.Collect();
            }    
        }
    }
}
