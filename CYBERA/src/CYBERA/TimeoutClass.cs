/*
 * Tracks one deadline with a Stopwatch: Set stores the limit in milliseconds and restarts timing,
 * and TimeOver polls it. After Disable clears both, TimeOver reports false and GetRemainingTime
 * returns 0.
 */
using System.Diagnostics;

namespace CYBERA
{
    public class TimeoutClass
    {
        Stopwatch sw = new Stopwatch();
        int timeout;
        public const bool NO_RESET = false;

        // Status Functions
        public void Disable()
        {
            sw.Reset();
            timeout = 0;
        }

        public void Set(int Timeout_ms)
        {
            timeout = Timeout_ms;
            sw.Reset();
            sw.Start();
        }

        public int Get()
        {
            return timeout;
        }

        // Returns true once the timeout has elapsed
        public bool TimeOver(bool reset = true)
        {
            // Returns true only while the stopwatch runs and elapsed time strictly exceeds the
            // limit. By default the stopwatch is then reset, so later calls return false until Set
            // runs again; passing NO_RESET keeps it reporting true.
            if (sw.IsRunning && sw.ElapsedMilliseconds > this.timeout)  // Timeoutzaehler
            {
                if (reset)
                {
                    sw.Reset();
                }

                return true;
            }
            else
                return false;
        }

        public bool IsRunning()
        {
            return sw.IsRunning;
        }

        public int GetTime()
        {
            return (int)sw.ElapsedMilliseconds;
        }

        public int GetRemainingTime()
        {
            if (sw.IsRunning)
            {
                // After expiry, while the stopwatch is still running, this value goes negative.
                return (this.timeout - (int)(sw.ElapsedMilliseconds));
            }
            else
                return 0;
        }
    }
}
