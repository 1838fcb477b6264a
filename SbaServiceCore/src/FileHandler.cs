using System.IO;
using SbaServiceCore.Helpers;

namespace SbaServiceCore
{
    /// <summary>
    /// Keeps its text in a file under the program data folder.
    /// </summary>
    public class FileHandler : IFileHandler
    {
        private readonly string _path;

        public FileHandler(string fileName)
        {
            _path = Path.Combine(Consts.SbaProgramDataFolder, fileName);
        }

        /// <summary>
        /// Null until something is saved.
        /// </summary>
        public string Load()
        {
            return File.Exists(_path) ? File.ReadAllText(_path) : null;
        }

        public void Save(string data)
        {
            Directory.CreateDirectory(Consts.SbaProgramDataFolder);
            File.WriteAllText(_path, data);
        }
    }
}
