/*
 * Exercises the USB joystick path by writing joysticks.txt, one line per plugged joystick holding
 * six axis positions and a button bit mask, then waiting for the library's polling to reflect it.
 * The tests cover axis scaling and button-bound commands, a disconnect when the file vanishes, and
 * counting joysticks and switching between them. Each test gets its own CaldeLia, and Dispose
 * stops the thread and deletes the file.
 */
namespace DalraDex.Tests
{
    using System;
    using System.IO;
    using Xunit;

    // JoystickControlUSB through the winmm stand-in, which reads joysticks.txt in the working directory.
    public class UsbJoystickTests : IDisposable
    {
        /// <summary>
        /// Six centred axis positions with a trailing space, so a button mask can be appended
        /// directly.
        /// </summary>
        const string Centre = "32768 32768 32768 32768 32768 32768 ";
        readonly CaldeLia caldeLia = new CaldeLia();

        static void setJoysticks(params string[] lines)
        {
            // Written aside and moved over with overwrite, so the polling side never reads a
            // half-written file.
            File.WriteAllLines("joysticks.txt.new", lines);
            File.Move("joysticks.txt.new", "joysticks.txt", true);
        }

        public void Dispose()
        {
            caldeLia.StopJoystickThread();
            File.Delete("joysticks.txt");
        }

        [Fact]
        public void AxesAndButtonsBecomeCameraCommands()
        {
            // Slot 6 is bound to button 3, whose bit 8 is set in the first line, and slot 10 to
            // button 5, bit 32.
            caldeLia.Joystick.m_iJoystickButtonsSelect[6] = 3;
            caldeLia.Joystick.m_iJoystickButtonsSelect[10] = 5;
            setJoysticks("40960 24576 36864 32768 32768 32768 8");
            caldeLia.InitInputInterface(INPUT_TYPE.USB_JOYSTICK);

            // axis = position / 0x100 (X 160, Y 96, Z 144); so = (axis - 128) * -1; so += so * |so| / 8; so * 32 / 128 + 0x200
            Wait.Until(() => caldeLia.Camera.SetRecordStatus);
            Assert.Equal(0x200 - 40, caldeLia.Joystick.m_iJoystickRoll);
            Assert.Equal(0x200 + 40, caldeLia.Joystick.m_iJoystickPitch);
            Assert.Equal(0x200 - 12, caldeLia.Joystick.m_iJoystickZoom);

            foreach (ColibriCamera.NvSystemModes mode in new[] { ColibriCamera.NvSystemModes.STOW, ColibriCamera.NvSystemModes.PILOT, ColibriCamera.NvSystemModes.OBSERVATION })
            {
                // Pressing and then releasing button 5, and waiting for its status to clear, makes
                // each pass a single press that advances the mode one step.
                setJoysticks(Centre + (1 << 5));
                Wait.Until(() => caldeLia.Camera.CameraMode == mode);
                setJoysticks(Centre + 0);
                Wait.Until(() => caldeLia.Joystick.m_iJoystickButtonsStatus[5] == 0);
            }
            // Button 3 has been released since the first line, yet the record status stays set.
            Assert.True(caldeLia.Camera.SetRecordStatus);
        }

        [Fact]
        public void UnpluggedJoystickRaisesDisconnectAndCentresPitchAndRoll()
        {
            bool disconnected = false;
            caldeLia.joystickDisconnected += (sender, e) => disconnected = true;
            setJoysticks("0 0 32768 32768 32768 32768 0");
            caldeLia.InitInputInterface(INPUT_TYPE.USB_JOYSTICK);
            // Position 0 on both X and Y drives pitch to its maximum, 0x3FF, before the file is
            // removed.
            Wait.Until(() => caldeLia.Joystick.m_iJoystickPitch == 0x3FF);
            Assert.False(disconnected);

            File.Delete("joysticks.txt");
            Wait.Until(() => disconnected);
            Assert.Equal(0x200, caldeLia.Joystick.m_iJoystickRoll);
            Assert.Equal(0x200, caldeLia.Joystick.m_iJoystickPitch);
        }

        [Fact]
        public void CountsPluggedJoysticksAndFollowsTheChosenOne()
        {
            // The first line is centred and the second has X at 0; the count is read right after
            // init, and the default id follows the first line until setUsbJoystickId(1) switches
            // to the second.
            setJoysticks(Centre + 0, "0 32768 32768 32768 32768 32768 0");
            caldeLia.InitInputInterface(INPUT_TYPE.USB_JOYSTICK);
            Assert.Equal(2, caldeLia.getUsbJoysticks());
            Wait.Until(() => caldeLia.Joystick.m_iJoystickRoll == 0x200);

            caldeLia.setUsbJoystickId(1);
            Wait.Until(() => caldeLia.Joystick.m_iJoystickRoll == 0x3FF);
        }
    }
}
