// Stands in for the game's shared-memory pages: the fields the program reads, in a fixed layout that
// the game stand-in writes and AssettoCorsa reads.
namespace AssettoCorsaSharedMemory
{
    using System.Runtime.InteropServices;
    using Codriver;

    /// <summary>
    /// Static page: the car and the driver.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct StaticInfo
    {
        /// <summary>
        /// Car model.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string CarModel;

        /// <summary>
        /// Player name.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string PlayerName;
    }

    /// <summary>
    /// Physics page.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct Physics
    {
        /// <summary>
        /// Brake pedal, 0 to 1.
        /// </summary>
        public float Brake;

        /// <summary>
        /// Speed in km/h.
        /// </summary>
        public float SpeedKmh;

        /// <summary>
        /// Heading in radians.
        /// </summary>
        public float Heading;
    }

    /// <summary>
    /// Graphics page.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct Graphics
    {
        /// <summary>
        /// Game status.
        /// </summary>
        public AcStatus Status;

        /// <summary>
        /// Car position x, y, z in metres.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] CarCoordinates;
    }
}
