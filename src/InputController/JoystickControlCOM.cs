/*
 * Turns bytes from a serial port into the button and axis reading that JostickControl reports. The
 * port's DataReceived handler runs on a serial worker thread, frames PELCO_D_LEN-byte packets that
 * begin with STX and passes each one to parsePacket. parsePacket marks buttons and sets axes 0 and
 * 1 in m_oDeviceInfo. JostickControl raises JoystickInfo every 100 ms on the polling thread, then
 * clears the buttons and recentres the axes, so a press is reported once, at the next poll. Both
 * threads write the same m_oDeviceInfo arrays.
 */
namespace DalraDex
{
using System.IO.Ports;

    public class JoystickControlCOM : IJoystickControl
    {
        DeviceInfo m_oDeviceInfo;
        

        private event DeviceEventHandler JoystickInfo;
        /// <summary>
        /// Implemented explicitly because DeviceEventHandler is internal, and a public event of
        /// that type on this public class would not compile.
        /// </summary>
        event DeviceEventHandler IJoystickControl.JoystickInfo
        {
            add { JoystickInfo += value; }
            remove { JoystickInfo -= value; }
        }

        #region Serial Port Input

        SerialPort port;
        string serialPort;
        int baudRate;

        bool packetStarted = false;
        byte[] packet;
        byte packet_ptr = 0;
        readonly byte STX = 0xff;
        readonly byte PELCO_D_LEN = 7;
        #endregion

        public void OpenInputPort(string serialPort, int baudRate)
        {


            this.serialPort = serialPort;
            this.baudRate = baudRate;

            port = new SerialPort(this.serialPort,
                                                      this.baudRate,
                                                      Parity.None,
                                                      8,
                                                      StopBits.One);
            // If Open throws, the method returns before packet is allocated or the handler is
            // attached, so nothing is ever received.
            try
            {
                port.Open();
            }
            catch
            {
                return;
            }

            // Allocated before the handler is attached, because the handler writes into it.
            packet = new byte[PELCO_D_LEN];
            port.DataReceived += new SerialDataReceivedEventHandler(serialPort_DataReceiver);
        }

        public void CloseInputPort()
        {
            if (port.IsOpen)
            {
                port.Close();
            }
            try
            {
            port.DataReceived -= new SerialDataReceivedEventHandler(serialPort_DataReceiver);
            }
            catch
            { }
        }

        /// <summary>
        /// Drains every available byte and frames it. For example, FF 01 00 00 00 00 01 fills
        /// indices 0 to 5, the seventh byte lands at index 6 and the packet is parsed.
        /// </summary>
        private void serialPort_DataReceiver(object s, SerialDataReceivedEventArgs e)
        {
            byte[] buf = new byte[port.BytesToRead];
            port.Read(buf, 0, buf.Length);

            foreach (byte c in buf)
            {
                // Any 0xFF byte restarts the frame, even one in the middle of a packet.
                if (c == STX)
                {
                    packetStarted = true;
                    packet_ptr = 0;
                    packet[packet_ptr++] = c;
                    continue;
                }

                // Finished reding packet - parse it!
                if (packetStarted && packet_ptr >= PELCO_D_LEN - 1)  // minus 1 (index)
                {
                    packet[packet_ptr] = c;
                    packet_ptr = 0;
                    packetStarted = false;
                    parsePacket(packet);
                    continue;
                }
                else if (packet_ptr < PELCO_D_LEN)
                {
                    // Bytes before the first STX are also stored until index 7; after that they
                    // are dropped until an STX arrives.
                    packet[packet_ptr++] = c;
                    continue;
                }

            }

        }


        /// <summary>
        /// Returns the bit in its own position rather than 0 or 1: bit 1 of 0x02 gives 2.
        /// </summary>
        private byte getbitNum(byte b, int bitNumber)
        {
            return ((byte)((b & (1 << bitNumber))));
        }


        /// <summary>
        /// Only bytes 2 to 5 are examined; bytes 1 and 6 are never checked. A packet that matches
        /// no pattern changes nothing.
        /// </summary>
        void parsePacket(byte[] buffer)
        {
            byte header;
            byte command1;
            byte command2;
            byte data1;

            header = buffer[2];

            command1 = buffer[3];
            command2 = buffer[4];
            data1 = buffer[5];

            // button presses
            if ((header == 0x01) && (command1 == 0x80) && (command2 == 0x00) && (data1 == 0x00))
            {
                m_oDeviceInfo.m_iButtons++;
                m_oDeviceInfo.m_aButtons[0] = 1;
            }
            if ((header == 0x01) && (command1 == 0x00) && (command2 == 0x00) && (data1 == 0x00))
            {
                m_oDeviceInfo.m_iButtons++;
                m_oDeviceInfo.m_aButtons[1] = 1;
            }
            if ((header == 0x02) && (command1 == 0x00) && (command2 == 0x00) && (data1 == 0x00))
            {
                m_oDeviceInfo.m_iButtons++;
                m_oDeviceInfo.m_aButtons[2] = 1;
            }
            if ((header == 0x04) && (command1 == 0x00) && (command2 == 0x00) && (data1 == 0x00))
            {
                m_oDeviceInfo.m_iButtons++;
                m_oDeviceInfo.m_aButtons[3] = 1;
            }

            if ((header == 0x00) && (command1 == 0x07) && (command2 == 0x00) && (data1 == 0xc9))
            {
                m_oDeviceInfo.m_iButtons++;
                m_oDeviceInfo.m_aButtons[4] = 1;
            }

            if ((header == 0x00) && (command1 == 0x03) && (command2 == 0x00) && (data1 == 0x01))
            {
                m_oDeviceInfo.m_iButtons++;
                m_oDeviceInfo.m_aButtons[5] = 1;
            }
            if ((header == 0x00) && (command1 == 0x03) && (command2 == 0x00) && (data1 == 0x02))
            {
                m_oDeviceInfo.m_iButtons++;
                m_oDeviceInfo.m_aButtons[6] = 1;
            }

            if ((header == 0x00) && (command1 == 0x03) && (command2 == 0x00) && (data1 == 0x03))
            {
                m_oDeviceInfo.m_iButtons++;
                m_oDeviceInfo.m_aButtons[7] = 1;
            }


            // An even command1 with a nonzero speed byte sets the axes. The direction code for
            // axis 0 is bits 1 and 2 of command1, and for axis 1 it is command1 >> 3. For example,
            // command1 0x04, command2 0x20 and data1 0x10 give codes 2 and 0, so axis 0 = 127 + 64
            // = 191 and axis 1 = 127 - 32 = 95.
            if ((header == 0x00) && ((command1 & 0x01) == 0))
            {

                if ((command2 > 0) || (data1 > 0))
                {
                    byte bitvalue_X;
                    byte bitvalue_Y;
                    byte prefix;

                    prefix = (byte)(command1 >> 1);
                    bitvalue_X = (byte)(prefix >> 2);
                    bitvalue_Y = (byte)(getbitNum(prefix, 0) + getbitNum(prefix, 1));

                    m_oDeviceInfo.m_axis[0] = ((bitvalue_Y == 2) ? 127 + command2 * 2 : 127 - command2 * 2);
                    m_oDeviceInfo.m_axis[1] = ((bitvalue_X == 2) ? 127 + data1 * 2 : 127 - data1 * 2);
                    
                    
                }
            }


            if ((header == 0x00) && (command1 == 0x40) && (command2 == 0x00) && (data1 == 0x00))
            {
                m_oDeviceInfo.m_iButtons++;
                m_oDeviceInfo.m_aButtons[8] = 1;
            }
            if ((header == 0x00) && (command1 == 0x20) && (command2 == 0x00) && (data1 == 0x00))
            {
                m_oDeviceInfo.m_iButtons++;
                m_oDeviceInfo.m_aButtons[9] = 1;
            }


        }






        /// <summary>
        /// Always reports status true, so this source never triggers the disconnect path. The reset
        /// after the synchronous call clears buttons 0 to 31 and axes 0 and 1; axis 2 stays at 127.
        /// </summary>
        public void JostickControl()
        {
            JoystickControlEventArgs evnt = new JoystickControlEventArgs(m_oDeviceInfo);
            while (true)
            {
                evnt.m_deviceInfo = m_oDeviceInfo;
                JoystickInfo(this, evnt, true);
                //Reset button counter
                m_oDeviceInfo.m_iButtons = 0;
                for (uint i = 0; i < 32; i++)
                    m_oDeviceInfo.m_aButtons[i] = 0;
                // Reset axis to mid.point
                m_oDeviceInfo.m_axis[0] = 127;
                m_oDeviceInfo.m_axis[1] = 127;
                System.Threading.Thread.Sleep(100);
            }

        }
        public JoystickControlCOM()
        {
            // Axes 0 to 2 start at the centre value 127, and axes 3 to 5 start at 0.
            m_oDeviceInfo.m_aButtons = new byte[128];
            m_oDeviceInfo.m_axis = new int[6];
            m_oDeviceInfo.m_axis[0] = m_oDeviceInfo.m_axis[1] = m_oDeviceInfo.m_axis[2] = 127;
        }
    }
}
