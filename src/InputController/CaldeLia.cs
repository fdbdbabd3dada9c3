/*
 * Connects a joystick source to the Camera and Joystick state and keeps its settings in an XML
 * file. InitInputInterface builds a USB or serial source, subscribes GetJoystickInfo and starts
 * the source's endless poll loop on a new thread, so GetJoystickInfo runs on that thread once per
 * poll. Each call scales the mapped axes into Joystick, turns button edges into Camera flags and
 * mode changes, and raises gotJoystickUpdate. The loop never checks JoystickThreadRunning, so
 * StopJoystickThread has to interrupt it. RestoreConfiguration only sets fields and does not
 * rebuild the source.
 */
namespace DalraDex
{
    using System.Xml;
    using System.Security.Permissions;
    using System.Xml.XPath;
    using System.Threading;
    using System;
    using System.IO;
    using System.IO.Ports;
    using System.Runtime.InteropServices;

    public class CaldeLia
    {
        /// <summary>
        /// GetJoystickInfo writes both objects on the polling thread, and the config methods save
        /// and restore some of their fields.
        /// </summary>
        public ColibriCamera Camera = new ColibriCamera();        
        public JoystickState Joystick = new JoystickState();

        /// <summary>
        /// In this class both values are only written to and read from the settings file.
        /// </summary>
        public bool DoAutoTracking = true;
        public int MaxRepositionDistance = 50;

        IJoystickControl joystickControl;
        Thread m_oThread;

        /// <summary>
        /// Reports what InitInputInterface and StopJoystickThread last did; the poll loop never
        /// reads it, so clearing it alone does not stop polling.
        /// </summary>
        public bool JoystickThreadRunning { get; set; }

        /// <summary>
        /// PELCO_Port matters only for the serial source; InputMode is only stored and restored.
        /// </summary>
        public CaldeLia()
        {
            PELCO_Port = "COM1";
            this.InputMode = 0;
            JoystickThreadRunning = false;
        }

        /// <summary>
        /// Returns -1 when there is no USB source: a null source throws on the call and a serial
        /// source fails the cast, and the empty catch absorbs both.
        /// </summary>
        public int getUsbJoysticks()
        {
            try
            {
            return ((JoystickControlUSB)joystickControl).getJoysticksCount();
            }
            catch { }
            return -1;
        }

        /// <summary>
        /// The USB poll loop reads the id on every pass, so the change applies at the next poll;
        /// with no USB source the call does nothing.
        /// </summary>
        public void setUsbJoystickId(uint joyId)
        {

            try
            {
                ((JoystickControlUSB)joystickControl).m_oJoyId = joyId;

            }
            catch { }

        }

        /// <summary>
        /// JoystickID is read only when InitInputInterface builds a USB source, through a uint cast
        /// that turns a negative value into a large id; changing it later does not affect a running
        /// source.
        /// </summary>
        public int JoystickID;
        public int InputMode;


        #region joystick data
        public float getCameraPitch { get { return Camera.camYaw; }}
        public float getCameraRoll { get { return Camera.camPitch; } }
        public float getCameraFOV { get { return Camera.camFOV; } }        

        #region Joystick variables

        /// <summary>
        /// Both events are raised on the polling thread with null EventArgs.
        /// </summary>
        public event EventHandler gotJoystickUpdate;
        public event EventHandler joystickDisconnected;

        #endregion

        public string PELCO_Port { get; set; }


        [SecurityPermission(SecurityAction.Demand, ControlThread = true)]
        public void StopJoystickThread()
        {
            JoystickThreadRunning = false;
            // Interrupt is what ends the loop: the thread normally sits in Thread.Sleep, which
            // throws ThreadInterruptedException, caught in runJoystickControl. Without it Join
            // would wait forever.
            if (m_oThread != null)
                m_oThread.Interrupt();
            m_oThread?.Join();
            // These steps come after Join, so no poll runs while the port closes and the handler
            // is removed; both swallow any exception.
            if (joystickControl != null)
            {
                try
                {

                joystickControl.CloseInputPort();
                }
                catch {}
                try
                {
                    joystickControl.JoystickInfo -= new DeviceEventHandler(GetJoystickInfo);
                }
                catch {}
            }

        }

        /// <summary>
        /// Any other jType leaves everything unchanged. Each call overwrites joystickControl and
        /// m_oThread, and StopJoystickThread only reaches the latest pair.
        /// </summary>
        public void InitInputInterface(INPUT_TYPE jType)
        {
            switch (jType)
            {
                case INPUT_TYPE.USB_JOYSTICK:

                    joystickControl = new JoystickControlUSB((uint)JoystickID);
                    // The handler is attached before the thread starts because both sources raise
                    // the event without a null check.
                    joystickControl.JoystickInfo += new DeviceEventHandler(GetJoystickInfo);
                    m_oThread = new Thread(runJoystickControl);
                    m_oThread.Start(joystickControl);
                    JoystickThreadRunning = true;
                    return;
                
                case INPUT_TYPE.COM_JOYSTICK:

                    joystickControl = new JoystickControlCOM();
                    // If the port fails to open, the call returns quietly and the loop still runs,
                    // reporting centred axes and no buttons.
                    joystickControl.OpenInputPort(PELCO_Port, 9600);
                    joystickControl.JoystickInfo += new DeviceEventHandler(GetJoystickInfo);
                    m_oThread = new Thread(runJoystickControl);
                    m_oThread.Start(joystickControl);
                    JoystickThreadRunning = true;
                    return;
            }
        }

        // The polling thread; StopJoystickThread ends it by interrupting its sleep.
        void runJoystickControl(object control)
        {
            // Only ThreadInterruptedException, the normal exit, is caught; any other exception
            // from the loop or from GetJoystickInfo, such as an axis index of 6 or more, goes
            // unhandled on this thread.
            try
            {
                ((IJoystickControl)control).JostickControl();
            }
            catch (ThreadInterruptedException)
            {
            }
        }


        /// <summary>
        /// Maps a reading centred on 128 to a value centred on 0x200: the offset is multiplied by
        /// reverse, steepened by adding so*|so|/8 (truncated, so |so| up to 2 gains nothing),
        /// scaled by sensitivity/128 and clamped to -512..511. With reverse -1 and sensitivity 32:
        /// 160 gives -32, -160, -40 and returns 472; 255 gives -127, -2143, -535, clamped to -512,
        /// returning 0; 128 returns 512.
        /// </summary>
        ushort scaleJoystickInput(short axisState, short reverse)
        {
            int so;

            so = (axisState - 128)*reverse;
            so += (so * System.Math.Abs(so)) / 8;
            so = (int)((so * Joystick.m_iSensitivity) / 128);
            if (so > 0x1FF)
                so = 0x1FF;
            if (so < -0x200)
                so = -0x200;

            return ((ushort)(so + 0x200));

        }

        /// <summary>
        /// On success each mapped button is compared with its state from the previous poll: slots 0
        /// and 1 follow the button while it is held, slots 2, 4 and 6 toggle on a press, and slots
        /// 9 and 10 act on a press.
        /// </summary>
        private void GetJoystickInfo(object sender, JoystickControlEventArgs e, bool a_bStatus)
        {
            if (a_bStatus == true)  // return button types and axis 
            {
                // The configured axis numbers index m_axis, which has six entries, so they must
                // lie from 0 to 5; X feeds roll and Y feeds pitch.
                Joystick.m_iJoystickRoll  = scaleJoystickInput((short)e.m_deviceInfo.m_axis[Joystick.m_iJoystickAxisX], Joystick.m_iJoystickRollReverse);
                Joystick.m_iJoystickPitch  = scaleJoystickInput((short)e.m_deviceInfo.m_axis[Joystick.m_iJoystickAxisY],Joystick.m_iJoystickPitchReverse);

                
                // Zoom is scaled on every poll, whatever m_joystickZoomAxisEnabled holds.
                Joystick.m_iJoystickZoom = scaleJoystickInput((short)e.m_deviceInfo.m_axis[Joystick.m_iJoystickAxisZ],Joystick.m_iJoystickZoomReverse);

                // ZoomInState turns true at the poll where the button goes down and false at the
                // poll where it comes up.
                if (e.m_deviceInfo.m_aButtons[Joystick.m_iJoystickButtonsSelect[0]] == 1)
                {
                    if (Joystick.m_iJoystickButtonsStatus[Joystick.m_iJoystickButtonsSelect[0]] == 0)
                    {
                        Camera.ZoomInState = true;
                    }
                }
                else
                {
                    if (Joystick.m_iJoystickButtonsStatus[Joystick.m_iJoystickButtonsSelect[0]] == 1)
                    {
                        Camera.ZoomInState = false;
                    }
                }

                if (e.m_deviceInfo.m_aButtons[Joystick.m_iJoystickButtonsSelect[1]] == 1)
                {
                    if (Joystick.m_iJoystickButtonsStatus[Joystick.m_iJoystickButtonsSelect[1]] == 0)
                    {
                        Camera.ZoomOutState = true;
                    }
                }
                else
                {
                    if (Joystick.m_iJoystickButtonsStatus[Joystick.m_iJoystickButtonsSelect[1]] == 1)
                    {
                        Camera.ZoomOutState = false;
                    }
                }

                // Flips only when the button is down now and was up on the previous poll.
                if ((e.m_deviceInfo.m_aButtons[Joystick.m_iJoystickButtonsSelect[2]] == 1) && (Joystick.m_iJoystickButtonsStatus[Joystick.m_iJoystickButtonsSelect[2]] == 0))
                {
                    Camera.SetIrDayStatus = !Camera.SetIrDayStatus;
                }

                if ((e.m_deviceInfo.m_aButtons[Joystick.m_iJoystickButtonsSelect[4]] == 1) && (Joystick.m_iJoystickButtonsStatus[Joystick.m_iJoystickButtonsSelect[4]] == 0))
                {
                    Camera.SetIrHotStatus = !Camera.SetIrHotStatus;
                }



                if ((e.m_deviceInfo.m_aButtons[Joystick.m_iJoystickButtonsSelect[6]] == 1) && (Joystick.m_iJoystickButtonsStatus[Joystick.m_iJoystickButtonsSelect[6]] == 0))
                {
                    Camera.SetRecordStatus = !Camera.SetRecordStatus;
                }

                // Slot 9 only arms TrackerEnabled; the next press of slot 10 uses it up.
                if ((e.m_deviceInfo.m_aButtons[Joystick.m_iJoystickButtonsSelect[9]] == 1) && (Joystick.m_iJoystickButtonsStatus[Joystick.m_iJoystickButtonsSelect[9]] == 0))
                {
                    Camera.TrackerEnabled = true;
                }
                
                
                // With the tracker armed, the mode goes straight to OBSERVATION; otherwise
                // OBSERVATION goes to STOW, STOW to PILOT, and PILOT or any other mode to
                // OBSERVATION. TrackerEnabled is cleared in every case.
                if ((e.m_deviceInfo.m_aButtons[Joystick.m_iJoystickButtonsSelect[10]] == 1) && (Joystick.m_iJoystickButtonsStatus[Joystick.m_iJoystickButtonsSelect[10]] == 0))
                {

                    if (Camera.TrackerEnabled)
                    {
                        Camera.CameraMode = ColibriCamera.NvSystemModes.OBSERVATION;
                    }
                    else if (Camera.CameraMode == ColibriCamera.NvSystemModes.OBSERVATION)
                        Camera.CameraMode = ColibriCamera.NvSystemModes.STOW;
                    else if (Camera.CameraMode == ColibriCamera.NvSystemModes.STOW)
                        Camera.CameraMode = ColibriCamera.NvSystemModes.PILOT;
                    else
                        Camera.CameraMode = ColibriCamera.NvSystemModes.OBSERVATION;

                    Camera.TrackerEnabled = false;

                }



                // Saves the first 16 button states, each byte widened to int, as the baseline for
                // the next poll's edge checks; doing this before the checks would hide every edge.
                Array.Copy(e.m_deviceInfo.m_aButtons, Joystick.m_iJoystickButtonsStatus, Joystick.m_iJoystickButtonsStatus.Length);
            }

            else // connection error
            {
                // Only pitch and roll go back to centre, and zoom keeps its last value.
                // joystickDisconnected fires on every failed poll, not just the first.
                Joystick.m_iJoystickPitch  = 0x200;
                Joystick.m_iJoystickRoll  = 0x200;

                if (joystickDisconnected != null)
                {
                    joystickDisconnected(this, null);
                }
                
                
            }

            if (gotJoystickUpdate != null)
            {
                gotJoystickUpdate(this, null);
                
            }

        }

        #endregion

        #region Config Loading/Storing

        /// <summary>
        /// Rewrites the file, creating the gdGCS folder if needed. Floats go through
        /// culture-sensitive ToString, which matches the culture-sensitive TryParse calls on
        /// restore.
        /// </summary>
        public void SaveConfiguration(string filename)
        {
            string filepath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
            filepath = Path.Combine(filepath + Path.DirectorySeparatorChar + "gdGCS" + Path.DirectorySeparatorChar, filename);

            Directory.CreateDirectory(Path.GetDirectoryName(filepath));
            XmlWriterSettings settings = new XmlWriterSettings();

            settings.Indent = true;

            using (XmlWriter writer = XmlWriter.Create(filepath, settings))
            {
                writer.WriteStartElement("JoystickChannels");

                // command_i holds the device button mapped to slot i; RestoreConfiguration takes i
                // back from the element name.
                for (int i = 0; i < Joystick.m_iJoystickButtonsSelect.Length; i++)
                {
                    writer.WriteElementString("command_" + i.ToString(), Joystick.m_iJoystickButtonsSelect[i].ToString());
                }


                writer.WriteElementString("input_mode", InputMode.ToString());
                writer.WriteElementString("pelco_com", PELCO_Port);
                writer.WriteElementString("color_mode", Camera.ThermalColorType.ToString());
                writer.WriteElementString("sharpness_day_mode", Camera.SharpnessDay.ToString());
                writer.WriteElementString("sharpness_ir_mode", Camera.SharpnessIR.ToString());

                writer.WriteElementString("roll_reverse", Joystick.m_iJoystickRollReverse.ToString());
                writer.WriteElementString("pitch_reverse", Joystick.m_iJoystickPitchReverse.ToString());
                writer.WriteElementString("zoom_reverse", Joystick.m_iJoystickZoomReverse.ToString());
                writer.WriteElementString("zoom_axis_enabled", Joystick.m_joystickZoomAxisEnabled.ToString());
                writer.WriteElementString("sensitivity", Joystick.m_iSensitivity.ToString());
                writer.WriteElementString("m_iJoystickAxisX", Joystick.m_iJoystickAxisX.ToString());
                writer.WriteElementString("m_iJoystickAxisY", Joystick.m_iJoystickAxisY.ToString());
                writer.WriteElementString("m_iJoystickAxisZ", Joystick.m_iJoystickAxisZ.ToString());
                writer.WriteElementString("joyId", JoystickID.ToString());
                writer.WriteElementString("doAutoTracking", DoAutoTracking.ToString());
                writer.WriteElementString("PilotAngle", Camera.PilotAngle.ToString());
                writer.WriteElementString("MaxRepositionDistance", MaxRepositionDistance.ToString());



                writer.WriteEndElement();

                writer.Flush();
                writer.Close();
            }
        }

        public void RestoreConfiguration(string filename)
        {
            string filepath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
            filepath = Path.Combine(filepath + Path.DirectorySeparatorChar + "gdGCS" + Path.DirectorySeparatorChar, filename);


            // A missing or empty file leaves every setting untouched.
            if (!File.Exists(filepath)) return;

            if (new FileInfo(filepath).Length == 0) return;


            using (XmlReader reader = XmlReader.Create(filepath))
            {
                // Malformed XML throws partway, the empty catch ends the read, and fields assigned
                // before the error keep their new values.
                try
                {
                        while (reader.Read())
                        {
                            // Names are matched by substring in this order, so a new element whose
                            // name contains an earlier one is taken by the earlier branch. Each
                            // branch reads once to step onto the element's text.
                            if (reader.IsStartElement())
                            {
                                // return only when you have START tag 
                                if (reader.Name.Contains("command"))
                                {
                                    try
                                    {
                                        int chan;
                                       // The slot is the text after the first underscore, so
                                       // command_3 gives 3; unparsable text gives 0 and overwrites
                                       // slot 0, and a slot of 16 or more throws into the catch
                                       // below.
                                       int.TryParse((reader.Name.Remove(0,reader.Name.IndexOf('_')+1)),out chan);
                                        
                                       reader.Read();
                                       int idata;
                                       int.TryParse(reader.Value, out idata);
                                       
                                       // Clamps to 0..15, the bounds of m_iJoystickButtonsStatus,
                                       // so a stored 40 becomes 15 and -2 becomes 0.
                                       if (idata >= Joystick.m_iJoystickButtonsStatus.Length)
                                           idata = Joystick.m_iJoystickButtonsStatus.Length - 1;
                                       if (idata < 0) idata = 0;
                                       Joystick.m_iJoystickButtonsSelect[chan] = idata;
       
                                    }
                                    catch
                                    {
                                        Console.WriteLine("Config Item " + reader.Name + " parsing failed");
                                    }
                                        
                                    continue;
                                }


                                else if (reader.Name.Contains("input_mode"))
                                {
                                    reader.Read();
                                    // A failed TryParse still assigns its out argument, so here
                                    // and in every branch below an unreadable value becomes 0 or
                                    // false instead of keeping the old value.
                                    int.TryParse(reader.Value, out this.InputMode);
                                }

                                else if (reader.Name.Contains("pelco_com"))
                                {
                                    reader.Read();
                                    PELCO_Port = reader.Value;
                                }

                                else if (reader.Name.Contains("color_mode"))
                                {
                                    reader.Read();
                                    int.TryParse(reader.Value, out Camera.ThermalColorType);
                                }

                                else if (reader.Name.Contains("sharpness_day_mode"))
                                {
                                    reader.Read();
                                    int.TryParse(reader.Value, out Camera.SharpnessDay);
                                }

                                else if (reader.Name.Contains("sharpness_ir_mode"))
                                {
                                    reader.Read();
                                    int.TryParse(reader.Value, out Camera.SharpnessIR);
                                }



                                else if (reader.Name.Contains("roll_reverse"))
                                {
                                    reader.Read();
                                    short.TryParse(reader.Value, out Joystick.m_iJoystickRollReverse);
                                }

                                else if (reader.Name.Contains("pitch_reverse"))
                                {
                                    reader.Read();
                                    short.TryParse(reader.Value, out Joystick.m_iJoystickPitchReverse);
                                }

                                else if (reader.Name.Contains("zoom_reverse"))
                                {
                                    reader.Read();
                                    short.TryParse(reader.Value, out Joystick.m_iJoystickZoomReverse);
                                }

                                else if (reader.Name.Contains("zoom_axis_enabled"))
                                {
                                    reader.Read();
                                    bool.TryParse(reader.Value, out Joystick.m_joystickZoomAxisEnabled);
                                }

                                else if (reader.Name.Contains("sensitivity"))
                                {
                                    reader.Read();
                                    // Not range-checked: a sensitivity of 0 makes every axis read
                                    // 0x200.
                                    float.TryParse(reader.Value, out Joystick.m_iSensitivity);
                                }

                                else if (reader.Name.Contains("m_iJoystickAxisX"))
                                {
                                    reader.Read();
                                    int.TryParse(reader.Value, out Joystick.m_iJoystickAxisX);
                                }

                                else if (reader.Name.Contains("m_iJoystickAxisY"))
                                {
                                    reader.Read();
                                    int.TryParse(reader.Value, out Joystick.m_iJoystickAxisY);
                                }

                                else if (reader.Name.Contains("m_iJoystickAxisZ"))
                                {
                                    reader.Read();
                                    int.TryParse(reader.Value, out Joystick.m_iJoystickAxisZ);
                                }

                                else if (reader.Name.Contains("joyId"))
                                {
                                    reader.Read();
                                    int.TryParse(reader.Value, out JoystickID);
                                }

                                else if (reader.Name.Contains("doAutoTracking"))
                                {
                                    reader.Read();
                                    bool.TryParse(reader.Value, out DoAutoTracking);
                                }
                                else if (reader.Name.Contains("PilotAngle"))
                                {
                                    reader.Read();
                                    float.TryParse(reader.Value, out Camera.PilotAngle);
                                }
                                else if (reader.Name.Contains("MaxRepositionDistance"))
                                {
                                    reader.Read();
                                    int.TryParse(reader.Value, out MaxRepositionDistance);
                                }
                                

                            }
                        }

                }
                catch
                {
                }

            }
        }
        #endregion
    }

}
