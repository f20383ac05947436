/*
 * Writes each message to the console and, when a path is set, appends it to a text file with a
 * sortable local timestamp.
 */
using System;
using System.IO;

namespace RegTools
{
    internal class Logger
    {
        private readonly string _path;
        public Logger(string path)
        {
            _path = path;
        }

        public void Log(string message)
        {
            Console.WriteLine(message);
            if (_path != null)
            {
                // File errors are swallowed, so a failed write never interrupts the caller.
                try
                {
                    File.AppendAllText(_path, $"{DateTime.Now:s} {message}");
                    File.AppendAllText(_path, Environment.NewLine);
                }
                catch
                {
                }
            }
        }
    }
}
