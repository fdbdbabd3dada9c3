/*
 * Checks that joystick, camera and port settings survive a save and a restore into a new instance,
 * that out-of-range button commands are clamped, that empty or absent files leave the defaults,
 * and how the sensitivity table maps steps. HOME is redirected for each test instance so the files
 * land under a temporary gdGCS folder, and the old value is put back on disposal.
 */
namespace DalraDex.Tests
{
    using System;
    using System.IO;
    using Xunit;

    // SaveConfiguration and RestoreConfiguration with the home folder pointed at a temporary folder.
    public class ConfigurationTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor, so the temporary folder exists and the
        /// old HOME is captured before it is replaced.
        /// </summary>
        readonly string home = Directory.CreateTempSubdirectory("home").FullName;
        readonly string oldHome = Environment.GetEnvironmentVariable("HOME");

        public ConfigurationTests()
        {
            Environment.SetEnvironmentVariable("HOME", home);
        }

        public void Dispose()
        {
            // If HOME was unset, passing the null back removes the variable again; the recursive
            // delete also removes the gdGCS folder and its files.
            Environment.SetEnvironmentVariable("HOME", oldHome);
            Directory.Delete(home, true);
        }

        [Fact]
        public void SavedSettingsComeBackInAFreshInstance()
        {
            CaldeLia saved = new CaldeLia();
            // Each button slot gets its own index, so a swapped or shifted slot fails the
            // comparison.
            for (int i = 0; i < saved.Joystick.m_iJoystickButtonsSelect.Length; i++)
                saved.Joystick.m_iJoystickButtonsSelect[i] = i;
            saved.InputMode = 2;
            saved.PELCO_Port = "/dev/ttyUSB3";
            saved.Camera.ThermalColorType = 4;
            saved.Camera.SharpnessDay = 5;
            saved.Camera.SharpnessIR = 6;
            saved.Joystick.m_iJoystickRollReverse = 1;
            saved.Joystick.m_iJoystickPitchReverse = 1;
            saved.Joystick.m_iJoystickZoomReverse = 1;
            saved.Joystick.m_joystickZoomAxisEnabled = true;
            saved.Joystick.m_iSensitivity = 1.5f;
            saved.Joystick.m_iJoystickAxisX = 3;
            saved.Joystick.m_iJoystickAxisY = 4;
            saved.Joystick.m_iJoystickAxisZ = 5;
            saved.JoystickID = 2;
            saved.DoAutoTracking = false;
            saved.Camera.PilotAngle = -20.5f;
            saved.MaxRepositionDistance = 80;
            saved.SaveConfiguration("test.xml");

            // A separate instance, so every asserted value can only have come from the file.
            CaldeLia restored = new CaldeLia();
            restored.RestoreConfiguration("test.xml");
            Assert.Equal(saved.Joystick.m_iJoystickButtonsSelect, restored.Joystick.m_iJoystickButtonsSelect);
            Assert.Equal(2, restored.InputMode);
            Assert.Equal("/dev/ttyUSB3", restored.PELCO_Port);
            Assert.Equal((4, 5, 6), (restored.Camera.ThermalColorType, restored.Camera.SharpnessDay, restored.Camera.SharpnessIR));
            Assert.Equal((1, 1, 1), (restored.Joystick.m_iJoystickRollReverse, restored.Joystick.m_iJoystickPitchReverse, restored.Joystick.m_iJoystickZoomReverse));
            Assert.True(restored.Joystick.m_joystickZoomAxisEnabled);
            Assert.Equal(1.5f, restored.Joystick.m_iSensitivity);
            Assert.Equal((3, 4, 5), (restored.Joystick.m_iJoystickAxisX, restored.Joystick.m_iJoystickAxisY, restored.Joystick.m_iJoystickAxisZ));
            Assert.Equal(2, restored.JoystickID);
            Assert.False(restored.DoAutoTracking);
            Assert.Equal(-20.5f, restored.Camera.PilotAngle);
            Assert.Equal(80, restored.MaxRepositionDistance);
        }

        [Fact]
        public void CommandsOutsideTheButtonsAreClampedAndMissingOrEmptyFilesKeepTheDefaults()
        {
            // RestoreConfiguration reads from HOME/gdGCS, so the files are written there directly;
            // clamp.xml holds only two commands and nothing else.
            Directory.CreateDirectory(Path.Combine(home, "gdGCS"));
            File.WriteAllText(Path.Combine(home, "gdGCS", "clamp.xml"), "<JoystickChannels><command_0>99</command_0><command_1>-4</command_1></JoystickChannels>");
            File.WriteAllText(Path.Combine(home, "gdGCS", "empty.xml"), "");

            CaldeLia clamped = new CaldeLia();
            clamped.RestoreConfiguration("clamp.xml");
            // 99 is clamped down to 15 and -4 up to 0, keeping a button command within 0 to 15.
            Assert.Equal(15, clamped.Joystick.m_iJoystickButtonsSelect[0]);
            Assert.Equal(0, clamped.Joystick.m_iJoystickButtonsSelect[1]);

            CaldeLia untouched = new CaldeLia();
            untouched.RestoreConfiguration("empty.xml");
            // Both calls return without throwing, and neither file changes any default, including
            // the COM1 port.
            untouched.RestoreConfiguration("missing.xml");
            Assert.Equal(new JoystickState().m_iJoystickButtonsSelect, untouched.Joystick.m_iJoystickButtonsSelect);
            Assert.Equal("COM1", untouched.PELCO_Port);
        }

        [Fact]
        public void SensitivityTableGivesItsValueInsideAndZeroOutside()
        {
            JoystickState joystick = new JoystickState();
            // Steps 1 to 19 are inside the table, from 0.05 up to 32; 20 and -1 fall outside and
            // give 0.
            Assert.Equal(0.05f, joystick.GetSensitivity(1));
            Assert.Equal(32f, joystick.GetSensitivity(19));
            Assert.Equal(0f, joystick.GetSensitivity(20));
            Assert.Equal(0f, joystick.GetSensitivity(-1));
        }
    }
}
