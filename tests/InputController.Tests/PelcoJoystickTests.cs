/*
 * Drives the serial joystick path end to end: socat links two pseudo-terminals, the library reads
 * one, send writes PELCO-D packets into the other, and every update event is recorded as a roll,
 * pitch and zoom snapshot. The tests check that pan and tilt speeds move the axes and a button
 * packet sets the record status, that stopping ends updates and frees the port for a new start,
 * and that a missing port keeps the axes centred.
 */
namespace DalraDex.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Xunit;

    // JoystickControlCOM on a pseudo-terminal pair from socat: the library opens one end, the test writes PELCO-D packets into the other.
    public class PelcoJoystickTests : IDisposable
    {
        readonly string dir = Directory.CreateTempSubdirectory("pelco").FullName;
        readonly Process socat;
        readonly CaldeLia caldeLia = new CaldeLia();
        /// <summary>
        /// A concurrent queue, because the update handler adds entries while the test thread polls
        /// them.
        /// </summary>
        readonly ConcurrentQueue<(int roll, int pitch, int zoom)> updates = new ConcurrentQueue<(int, int, int)>();

        public PelcoJoystickTests()
        {
            socat = Process.Start("socat", "pty,raw,echo=0,link=" + dir + "/pelco pty,raw,echo=0,link=" + dir + "/keyboard");
            // socat creates the links asynchronously, so the port is set only once both exist.
            Wait.Until(() => File.Exists(dir + "/pelco") && File.Exists(dir + "/keyboard"));
            caldeLia.PELCO_Port = dir + "/pelco";
            caldeLia.gotJoystickUpdate += (sender, e) => updates.Enqueue((caldeLia.Joystick.m_iJoystickRoll, caldeLia.Joystick.m_iJoystickPitch, caldeLia.Joystick.m_iJoystickZoom));
        }

        public void Dispose()
        {
            caldeLia.StopJoystickThread();
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(dir, true);
        }

        // Writes FF, address 1, the four bytes and the checksum.
        void send(byte command1, byte command2, byte data1, byte data2)
        {
            byte[] packet = { 0xFF, 0x01, command1, command2, data1, data2, 0 };
            // The checksum is the sum of bytes 1 to 5 kept modulo 256; for the first packet below,
            // 0x01 + 0x00 + 0x0A + 0x20 + 0x10 = 0x3B.
            packet[6] = (byte)(packet.Skip(1).Take(5).Sum(b => b));
            File.WriteAllBytes(dir + "/keyboard", packet);
        }

        [Fact]
        public void PanTiltAndButtonPacketsBecomeCameraCommands()
        {
            // Bound before InitInputInterface, so the binding is already in place when the record
            // packet arrives.
            caldeLia.Joystick.m_iJoystickButtonsSelect[6] = 6;
            caldeLia.InitInputInterface(INPUT_TYPE.COM_JOYSTICK);

            // right and up, pan speed 0x20, tilt speed 0x10: axes 127 - 2 * speed = 63 and 95, scaled to 0x200 + 148 and 0x200 + 42
            send(0x00, 0x0A, 0x20, 0x10);
            Wait.Until(() => updates.Any(u => u.roll == 0x200 + 148 && u.pitch == 0x200 + 42));

            Assert.False(caldeLia.Camera.SetRecordStatus);
            send(0x00, 0x03, 0x00, 0x02);
            Wait.Until(() => caldeLia.Camera.SetRecordStatus);
        }

        [Fact]
        public void StopEndsUpdatesAndFreesThePort()
        {
            caldeLia.InitInputInterface(INPUT_TYPE.COM_JOYSTICK);
            // Updates arrive with no packet sent, so the count grows on its own; after Stop it
            // must stay flat for 300 ms.
            Wait.Until(() => updates.Count > 0);
            caldeLia.StopJoystickThread();
            int count = updates.Count;
            Thread.Sleep(300);
            Assert.Equal(count, updates.Count);

            // Starting again on the same path works only if Stop closed the port.
            caldeLia.InitInputInterface(INPUT_TYPE.COM_JOYSTICK);
            send(0x00, 0x04, 0x20, 0x00);
            Wait.Until(() => updates.Any(u => u.roll == 0x200 - 139));
        }

        [Fact]
        public void MissingPortKeepsTheAxesCentredAndStillStops()
        {
            caldeLia.PELCO_Port = dir + "/none";
            caldeLia.InitInputInterface(INPUT_TYPE.COM_JOYSTICK);
            // Even with no port the thread keeps raising updates, every one with all three axes at
            // the 0x200 centre.
            Wait.Until(() => updates.Count >= 3);
            Assert.All(updates, u => Assert.Equal((0x200, 0x200, 0x200), u));

            caldeLia.StopJoystickThread();
            int count = updates.Count;
            Thread.Sleep(300);
            Assert.Equal(count, updates.Count);
        }
    }
}
