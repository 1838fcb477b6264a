/*
 * Declares a way to load a string of data and save one back.
 */
namespace SbaServiceCore
{
    public interface IFileHandler
    {
        string Load();
        void Save(string data);
    }
}
