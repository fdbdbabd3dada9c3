/*
 * Event argument for one reading; each source reuses a single instance for every poll.
 */
namespace DalraDex
{
    using System;

    class JoystickControlEventArgs : EventArgs
    {
        public DeviceInfo m_deviceInfo;

        public JoystickControlEventArgs(DeviceInfo dInfo)
        {
            m_deviceInfo = dInfo;
        }
    }
}
