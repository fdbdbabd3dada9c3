/*
 * Chooses which joystick source InitInputInterface builds.
 */
namespace DalraDex
{
    public enum INPUT_TYPE
    {
        USB_JOYSTICK = 0x1,
        COM_JOYSTICK = 0x2
    }

}
