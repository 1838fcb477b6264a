using System;
using System.IO;

namespace SbaServiceCore.Helpers
{
    public static class Consts
    {
        /// <summary>
        /// The program's folder under the common application data folder.
        /// </summary>
        public static readonly string SbaProgramDataFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Sba");
    }
}
