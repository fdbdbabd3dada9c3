/*
 * Holds camera state in public fields. GetJoystickInfo sets the zoom, day and IR, record, tracker
 * and mode fields from button presses on the polling thread. CaldeLia's config methods save and
 * restore the colour, sharpness and pilot-angle values.
 */
namespace DalraDex
{
    public class ColibriCamera
    {

        #region Colibri


        /// <summary>
        /// TRACKING jumps to 10; the joystick mode button cycles only among OBSERVATION, STOW and
        /// PILOT.
        /// </summary>
        public enum NvSystemModes
        {

            STOW = 0,
            PILOT = 1,
            HOLD_COORDINATE = 2,
            OBSERVATION = 3,
            LOCAL_POSITION = 4,
            GLOBAL_POSITION = 5,
            GRR = 6,
            PTC = 7,
            TRACKING = 10
        }




        NvSystemModes camera_Mode = NvSystemModes.OBSERVATION;

        public NvSystemModes CameraMode
        {
            get { return camera_Mode; }
            set {
                if (value != camera_Mode)
                {
                    camera_Mode = value;
                }
            }
        }

        public float camYaw;
        public float camPitch;
        public float camFOV;



        public bool ZoomInState;
        public bool ZoomOutState;


        public bool SetIrDayStatus;
        public bool SetIrHotStatus;
        public bool SetRecordStatus;
        public bool SetDerotation;

        public int ThermalColorType;
        public int SharpnessDay;
        public int SharpnessIR;

        

        public int MavTrackerMode = 1;

        public float PilotAngle = -35;

        public bool TrackerEnabled;
        #endregion

    }

}
