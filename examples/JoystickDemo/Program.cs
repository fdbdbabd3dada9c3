/*
 * Reads the command line, loads the saved settings, overrides the joystick id, serial port and
 * sensitivity from the arguments, then opens USB or serial joystick input and prints each changed
 * joystick and camera state line until Enter is pressed. Both event handlers are attached before
 * InitInputInterface, so no early update is missed. The input thread is stopped before the
 * settings, overrides included, are written back to the same file.
 */
namespace JoystickDemo
{
    using System;
    using DalraDex;

    // The host program's part: starts the joystick input, prints what changes, stops on Enter.
    class Program
    {
        const string ConfigName = "JoystickDemo.xml";

        static int Main(string[] args)
        {
            int joystickId = -1;
            int sensitivityStep = 0;
            // usb accepts one to three arguments and com two to three, so "com" alone is rejected;
            // with "usb" alone joystickId stays -1 and the saved id is kept.
            bool usb = args.Length > 0 && args.Length <= 3 && args[0] == "usb";
            bool com = args.Length > 1 && args.Length <= 3 && args[0] == "com";
            bool ok = (usb && (args.Length < 2 || int.TryParse(args[1], out joystickId))) || com;
            if (ok && args.Length == 3)
                ok = int.TryParse(args[2], out sensitivityStep);
            if (!ok)
            {
                Console.WriteLine("usage: JoystickDemo usb [joystick id [sensitivity step]] | com PORT [sensitivity step]");
                return 1;
            }

            CaldeLia caldeLia = new CaldeLia();
            // Restored before the overrides below, so values from the command line win over the
            // file.
            caldeLia.RestoreConfiguration(ConfigName);
            if (joystickId >= 0)
                caldeLia.JoystickID = joystickId;
            if (com)
                caldeLia.PELCO_Port = args[1];
            // A step of 0, the default when no third argument is given, keeps the restored
            // sensitivity.
            if (sensitivityStep != 0)
                caldeLia.Joystick.m_iSensitivity = caldeLia.Joystick.GetSensitivity(sensitivityStep);
            Console.WriteLine("Sensitivity " + caldeLia.Joystick.m_iSensitivity);

            // last suppresses a line identical to the one before; disconnected is set by the event
            // and cleared after the next update prints it, so one disconnect gives one message.
            string last = null;
            bool disconnected = false;
            caldeLia.joystickDisconnected += (sender, e) => disconnected = true;
            caldeLia.gotJoystickUpdate += (sender, e) =>
            {
                JoystickState j = caldeLia.Joystick;
                ColibriCamera c = caldeLia.Camera;
                string line = disconnected ? "Joystick disconnected" : string.Format(
                    "Joystick roll {0:X3} pitch {1:X3} zoom {2:X3} | Camera mode {3} ZoomInState {4} ZoomOutState {5} SetIrDayStatus {6} SetIrHotStatus {7} SetRecordStatus {8} TrackerEnabled {9}",
                    j.m_iJoystickRoll, j.m_iJoystickPitch, j.m_iJoystickZoom, c.CameraMode, c.ZoomInState, c.ZoomOutState,
                    c.SetIrDayStatus, c.SetIrHotStatus, c.SetRecordStatus, c.TrackerEnabled);
                disconnected = false;
                if (line != last)
                    Console.WriteLine(line);
                last = line;
            };

            caldeLia.InitInputInterface(usb ? INPUT_TYPE.USB_JOYSTICK : INPUT_TYPE.COM_JOYSTICK);
            if (usb)
                Console.WriteLine("USB joysticks: " + caldeLia.getUsbJoysticks() + ", using id " + caldeLia.JoystickID);

            Console.ReadLine();
            // Stopped before saving, so input handling has ended when the file is written.
            caldeLia.StopJoystickThread();
            caldeLia.SaveConfiguration(ConfigName);
            Console.WriteLine("Stopped; configuration saved to ~/gdGCS/" + ConfigName);
            return 0;
        }
    }
}
