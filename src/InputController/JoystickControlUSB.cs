/*
 * Polls a joystick through the Windows multimedia joystick API in winmm every 100 ms and reports
 * each reading through JoystickInfo. A successful joyGetPosEx call for m_oJoyId rebuilds the
 * buttons and all six axes, then raises the event with status true. A failed call raises it with
 * false and the previous reading. The port methods are empty because this source opens nothing.
 * The event argument shares m_oDeviceInfo's arrays, which are updated in place on each pass.
 */
namespace DalraDex
{
    using System.Runtime.InteropServices;
    using System.Threading;

    public class JoystickControlUSB : IJoystickControl
    {
        [DllImport("Winmm.dll", CharSet = CharSet.Unicode)]
        private static extern int joyGetPos(uint a_iJoyId, out JOYINFO a_oJoyInfo);

        [DllImport("Winmm.dll", CharSet = CharSet.Unicode)]
        private static extern int joyGetPosEx(uint a_iJoyId, out JOYINFOEX a_oJoyInfoEx);
        
        [DllImport("Winmm.dll", CharSet = CharSet.Unicode)]
        private static extern uint joyGetNumDevs();


        
        DeviceInfo m_oDeviceInfo;
        /// <summary>
        /// The constructor's joyId argument, which defaults to 0, always overwrites this initial 1.
        /// </summary>
        public uint m_oJoyId = 1;
	    JOYINFO m_oJoyInfo;
   	    JOYINFOEX m_oJoyInfoEx;
        private event DeviceEventHandler JoystickInfo;

        public JoystickControlUSB(uint joyId = 0)
        {
            m_oDeviceInfo.m_aButtons = new byte[128];
            m_oDeviceInfo.m_axis = new int[6];
            this.m_oJoyId = joyId;

        }

        /// <summary>
        /// Counts the ids below joyGetNumDevs whose joyGetPos call returns 0. The result says how
        /// many ids answer, not which ones, so a count of 1 does not mean id 0.
        /// </summary>
        public int getJoysticksCount()
        {
            uint n = joyGetNumDevs();
            int c = 0;
            for (uint j = 0; j < n; j++)
            {
                if (joyGetPos(j, out m_oJoyInfo) == 0)
                    c++;
            }
            return c;
        }

        event DeviceEventHandler IJoystickControl.JoystickInfo
        {
            add { JoystickInfo += value; }
            remove { JoystickInfo -= value; }
        }

        public void JostickControl()
        {
            JoystickControlEventArgs evnt = new JoystickControlEventArgs(m_oDeviceInfo);
            m_oJoyInfoEx.dwSize = (uint)Marshal.SizeOf(typeof(JOYINFOEX));
            m_oJoyInfoEx.dwFlags = 0xFF;
            while (true)
            {
                if (joyGetPosEx(m_oJoyId, out m_oJoyInfoEx) == 0)
                {
                    evnt.m_deviceInfo.m_iButtons = 0;
                    // Only the low 32 buttons are decoded, one bit each; for example, dwButtons
                    // 0x5 marks buttons 0 and 2 and sets m_iButtons to 2.
                    for (uint j = 0; j < 32; j++)
                    {
                        evnt.m_deviceInfo.m_aButtons[j] = 0;
                        if ((m_oJoyInfoEx.dwButtons & 1 << (int)j) != 0)
                        {
                            evnt.m_deviceInfo.m_iButtons++;
                            evnt.m_deviceInfo.m_aButtons[j] = 1;
                        }
                    }

                    // Dividing by 0x100 brings a 16-bit reading into 0..255, the range
                    // scaleJoystickInput centres on 128: 32767 becomes 127 and 65535 becomes 255.
                    evnt.m_deviceInfo.m_axis[0] = (int)(m_oJoyInfoEx.dwXpos / 0x100);
                    evnt.m_deviceInfo.m_axis[1] = (int)(m_oJoyInfoEx.dwYpos / 0x100);
                    evnt.m_deviceInfo.m_axis[2] = (int)(m_oJoyInfoEx.dwZpos / 0x100);
                    evnt.m_deviceInfo.m_axis[3] = (int)(m_oJoyInfoEx.dwRpos / 0x100);
                    evnt.m_deviceInfo.m_axis[4] = (int)(m_oJoyInfoEx.dwUpos / 0x100);
                    evnt.m_deviceInfo.m_axis[5] = (int)(m_oJoyInfoEx.dwVpos / 0x100);


                    JoystickInfo(this, evnt, true);
                }
                else
                {
                    JoystickInfo(this, evnt, false);
                }
                    Thread.Sleep(100);
            }
        }
        public void OpenInputPort(string serialPort, int baudRate)
        {
        }

        public void CloseInputPort()
        {
        }

    }
}
