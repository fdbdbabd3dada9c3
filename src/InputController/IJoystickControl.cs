/*
 * Contract for a joystick source: open a port if it has one, then run JostickControl, which raises
 * JoystickInfo each poll.
 */
namespace DalraDex
{
    internal interface IJoystickControl
    {
        event DeviceEventHandler JoystickInfo;

        void OpenInputPort(string serialPort = "COM1", int baudRate = 9600);
        void CloseInputPort();

        void JostickControl();
    }
}
