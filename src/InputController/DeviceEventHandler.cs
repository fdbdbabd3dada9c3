/*
 * Poll callback; a false a_bStatus means the device could not be read.
 */
namespace DalraDex
{
    internal delegate void DeviceEventHandler(object sender, JoystickControlEventArgs e, bool a_bStatus);
}
