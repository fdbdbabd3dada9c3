/*
 * One joystick reading; copies of this struct share the same button and axis arrays.
 */
namespace DalraDex
{
    internal struct DeviceInfo
    {
        
        #region field setting
        public byte m_iButtons;
        public byte[] m_aButtons;
        public int[] m_axis;
        #endregion
    }
}
