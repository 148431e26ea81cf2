using System.IO;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    public class TempFileHandler
    {
        /// <summary>
        /// The file name of the given path, so that work files land directly in the folder they are combined with.
        /// </summary>
        public string GetLogPath(string name) => Path.GetFileName(name);
    }
}
