namespace DalraDex
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Sequential layout keeps the four 32-bit fields in the order the winmm joyGetPos call fills
    /// them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct JOYINFO
    {
        /// <summary>
        /// X coordinate
        /// </summary>
        public uint wXpos;

        /// <summary>
        /// Y coordinate
        /// </summary>
        public uint wYpos;

        /// <summary>
        /// Z coordinate
        /// </summary>
        public uint wZpos;

        /// <summary>
        /// state of buttons
        /// </summary>
        public uint wButtons;
    }
}
