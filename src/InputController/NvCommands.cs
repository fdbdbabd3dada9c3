/*
 * Named integer command codes.
 */
namespace DalraDex
{
    public enum NvCommands
    {
        Set_System_Mode = 0x00,
        Take_Snapshot = 0x01,
        /// <summary>
        /// Members after Take_Snapshot count up by one from 2, so Set_Zoom is 23 and PilotView is
        /// 26; inserting or reordering a member renumbers every later one.
        /// </summary>
        Set_Rec_State,
        Set_Sensor,
        Set_FOV,
        Set_Sharpness,
        Set_Gimbal,
        Do_BIT,
        Set_IR_Polarity,
        Set_SingleYaw_Mode,
        Set_Follow_Mode,
        Do_NUC,
        Set_Report_Frequency,
        Clear_Retract_Lock,
        Set_System_Time,
        Set_IR_Color,
        Set_Joystick_Mode,
        Set_Gnd_Crossing_Alt,
        Set_Roll_Derotation,
        Set_Laser,
        Reboot_System,
        Reconfigure_Video_BitRate,
        Set_Tracking_Icon,
        Set_Zoom,
        Freeze_Video,
        Reserved,
        PilotView
    };

}
