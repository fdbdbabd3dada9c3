/*
 * Holds the scaled stick outputs and the axis, direction, sensitivity and button mappings that
 * CaldeLia applies on each poll and keeps in its settings file.
 */
namespace DalraDex
{
    public class JoystickState
    {
        public ushort m_iJoystickPitch { get; set; }
        public ushort m_iJoystickRoll { get; set; }
        public ushort m_iJoystickZoom { get; set; }

        public float m_OSD_overridePitch { get; set; }
        public float m_OSD_overrideRoll { get; set; }

        #region Joystick variables

        public int m_iJoystickAxisX = 0; // Joystick controls Roll
        public int m_iJoystickAxisY = 1; // Joystick controls Pitch
        public int m_iJoystickAxisZ = 2; // Joystick controls Zoom

        /// <summary>
        /// Multiplies the offset from centre: -1 inverts the axis and 1 keeps it.
        /// </summary>
        public short m_iJoystickRollReverse = -1;
        public short m_iJoystickPitchReverse = -1;
        public short m_iJoystickZoomReverse = -1;

        public bool m_joystickZoomAxisEnabled = false;

        public float m_iSensitivity = 32;
        /// <summary>
        /// Slot k holds the device button used for command k, and every slot starts at button 13;
        /// m_iJoystickButtonsStatus keeps the first 16 button states from the previous poll.
        /// </summary>
        public int[] m_iJoystickButtonsSelect = new int[16];
        public int[] m_iJoystickButtonsStatus = new int[16];

        #endregion

        public JoystickState()
        {
            for (int i = 0; i < m_iJoystickButtonsSelect.Length; i++)
                m_iJoystickButtonsSelect[i] = 13;
        }


        /// <summary>
        /// Valid steps are 1 to 19, so step 9 gives 2 and step 19 gives 32; step 0 or any value out
        /// of range returns 0.
        /// </summary>
        public float GetSensitivity(int step)
        {
            
            float[] sens = new float[20]{ 0.02f, 0.05f,
                                        0.1f, 0.2f, 0.5f,
                                        0.8f, 1, 1.2f,
                                        1.5f, 2, 3, 4,
                                        6, 8, 12, 16,
                                        20, 24, 28, 32
                                      };
            if ((step <= 0) || (step >= sens.Length))
                  return 0;

            return sens[step];
        }


    }
}
