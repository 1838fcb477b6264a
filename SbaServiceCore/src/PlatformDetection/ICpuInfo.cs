namespace SbaServiceCore.PlatformDetection
{
    /// <summary>
    /// provides CPU info struct that is populated by
    /// CpuDetection class
    /// </summary>
    public struct CpuInfo
    {
        /// <summary>
        ///  Architecture
        /// </summary>
        public ushort Architecture;

        /// <summary>
        /// Number of CPUs/chips
        /// </summary>
        public int NumCpus;

        /// <summary>
        /// CPU ID
        /// </summary>
        public string ProcessorId;

        /// <summary>
        /// CPU Manufacturer
        /// </summary>
        public string Manufacturer;

        /// <summary>
        /// CPU Caption
        /// </summary>
        public string Caption;

        /// <summary>
        /// Data Width
        /// </summary>
        public ushort DataWidth;

        /// <summary>
        /// Num of CPU cores
        /// </summary>
        public uint NumCores;

        /// <summary>
        /// Num of CPU Threads
        /// </summary>
        public uint NumThreads;

        /// <summary>
        /// CPU Type
        /// </summary>
        public string ProcessorType;

        /// <summary>
        /// CPU Version
        /// </summary>
        public string Version;

        /// <summary>
        /// CPU ID
        /// </summary>
        public string CpuId;
    }

    /// <summary>
    /// Interface to CPU detection for obtaining CPU info
    /// </summary>
    public interface ICpuInfo
    {
        /// <summary>
        /// Method to retrieve CPU info struct
        /// </summary>
        /// <returns>CpuInfo struct</returns>
        CpuInfo GetCpuInfo();
    }
}
