/*
 * Appends timestamped lines to the file path given at construction, opening and closing the file
 * on each call. Any write error is printed to the console instead of thrown.
 */
using System;
using System.IO;

namespace ZalleRix.Common
{
    public class Logger
    {
        private string logFilePath;

        public Logger(string logFilePath)
        {
            this.logFilePath = logFilePath;
        }

        public void WriteLog(string message)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(logFilePath, true))
                {
                    writer.WriteLine($"{DateTime.Now}: {message}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error writing to log file: " + ex.Message);
            }
        }
    }

}
