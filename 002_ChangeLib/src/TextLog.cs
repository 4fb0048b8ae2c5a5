/*
 * Keeps one SingleLevelLog per LogLevel value, indexed by the level's integer value, so the levels
 * must number from 0 without gaps. A writer added at a level is attached to that level and to
 * every lower-valued one, and each level property returns null while that level has no writer.
 */
using System.Linq;

namespace ChangeLib
{

    public class TextLog
    {
        private readonly SingleLevelLog[] streams;

        public TextLog()
        {
            // create an instance of a single-level log for each level you might use
            streams = new SingleLevelLog[System.Enum.GetNames(typeof(LogLevel)).Length];
            // Every slot is filled, so the level properties never index a null entry.
            foreach (int i in Enumerable.Range(0, streams.Length))
            {
                streams[i] = new SingleLevelLog();
            }
        }

        public void AddStream(LogLevel level, System.IO.TextWriter stream)
        {
            // For example, adding a writer at a level with value 2 attaches it to slots 0, 1 and
            // 2.
            for (int i = 0; i <= (int)level ; i++)
            {
                streams[i].Streams.Add(stream);
            }
        }

        public SingleLevelLog Debug { get => streams[(int)LogLevel.Debug].Instance; }

        public SingleLevelLog Info { get => streams[(int)LogLevel.Info].Instance; }

        public SingleLevelLog Warn { get => streams[(int)LogLevel.Warning].Instance; }

        public SingleLevelLog Err { get => streams[(int)LogLevel.Error].Instance; }

        public SingleLevelLog Fatal { get => streams[(int)LogLevel.Fatal].Instance; }
    }
}
