/*
 * Sends one log level to a list of writers, flushing each after every write, and counts the
 * messages. Instance is null while no writer is attached, which lets callers write
 * Log.Debug?.LogLine(...) and skip building the message.
 */
using System.Collections.Generic;
using System.IO;

namespace ChangeLib
{
    public class SingleLevelLog
    {
        public List<TextWriter> Streams { get; } = new List<TextWriter>();
        public SingleLevelLog Instance
        {
            get
            {
                if (Streams.Count > 0)
                    return this;
                return null;
            }
        }

        public void Log(string message)
        {
            // The count rises even when no writer is attached.
            Count++;
            foreach (var stream in Streams)
            {
                stream.Write(message);
                stream.Flush();
            }
        }

        public void LogLine(string message)
        {
            Count++;
            foreach (var stream in Streams)
            {
                stream.WriteLine(message);
                stream.Flush();
            }
        }

        public int Count { get; private set; }
    }
}
