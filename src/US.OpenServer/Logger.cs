/*
 * Writes timestamped log lines with their level to standard error, and logs exceptions at Error as
 * type name and message.
 */
using System;

namespace US.OpenServer
{
    public class Logger
    {
        public void Log(Level level, string message)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}", DateTime.Now, level, message);
        }

        public void Log(Exception ex)
        {
            Log(Level.Error, ex.GetType().Name + ": " + ex.Message);
        }
    }
}
