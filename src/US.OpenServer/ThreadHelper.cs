/*
 * Blocks in 100 ms steps until durationTicks have passed since startTicks or signal turns true.
 */
using System;
using System.Threading;

namespace US.OpenServer
{
    public static class ThreadHelper
    {
        public static void Sleep(long startTicks, long durationTicks, ref bool signal)
        {
            while (!signal && DateTime.Now.Ticks < startTicks + durationTicks)
            {
                Thread.Sleep(100);
            }
        }
    }
}
