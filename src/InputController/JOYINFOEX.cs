namespace DalraDex
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Field order and 32-bit size must match winmm's JOYINFOEX. dwSize must hold Marshal.SizeOf of
    /// this struct before joyGetPosEx is called.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct JOYINFOEX
    {
        public uint dwSize;		 /* size of structure */
        public uint dwFlags;		 /* flags to indicate what to return */
        public uint dwXpos;		 /* x position */
        public uint dwYpos;		 /* y position */
        public uint dwZpos;		 /* z position */
        public uint dwRpos;		 /* rudder/4th axis position */
        public uint dwUpos;		 /* 5th axis position */
        public uint dwVpos;		 /* 6th axis position */
        public uint dwButtons;	 /* button states */
        public uint dwButtonNumber;	 /* current button number pressed */
        public uint dwPOV;		 /* point of view state */
        public uint dwReserved1;	 /* reserved for communication between winmm & driver */
        public uint dwReserved2;	 /* reserved for future expansion */
    }
}
