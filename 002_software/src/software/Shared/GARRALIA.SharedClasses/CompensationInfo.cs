/*
 * Stores a set of compensation values as plain fields behind get/set properties: gain corrections
 * named by stage, channel and level, a mixer value, two pot settings, a ground-voltage value, an
 * upper frequency and the current and next calibration dates. CalibrationData extends it with
 * session data, and its own p_upperFrequency reaches the public m_upperFrequency field declared
 * here. None of the properties checks or converts its value.
 */
using System;

namespace GARRALIA.SharedClasses
{
    #region class CompensationInfo
    public class CompensationInfo
    {
        #region member variables

        /// <summary>
        /// Every new instance starts with this fixed byte, which changes only through p_signature.
        /// </summary>
        private byte m_signature = 0x31;
        /// <summary>
        /// Public, unlike the other fields, which lets the subclass CalibrationData read and write
        /// it directly.
        /// </summary>
        public int m_upperFrequency;
        /// <summary>
        /// Stage 1 has a separate value for each of three channels at levels named 0 dB and 30 dB,
        /// while stages 2 and 3 below have one value each at four levels; all are 0 until set.
        /// </summary>
        private float m_Stage1Ch1Amp0dB;
        private float m_Stage1Ch1Amp30dB;
        private float m_Stage1Ch2Amp0dB;
        private float m_Stage1Ch2Amp30dB;
        private float m_Stage1Ch3Amp0dB;
        private float m_Stage1Ch3Amp30dB;
        private float m_Stage2Amp0dB;
        private float m_Stage2Amp10dB;
        private float m_Stage2Amp20dB;
        private float m_Stage2Amp30dB;
        private float m_Stage3Amp0dB;
        private float m_Stage3Amp10dB;
        private float m_Stage3Amp20dB;
        private float m_Stage3Amp30dB;
        private float m_mixer;
        private int m_pot1;
        private int m_pot2;
        /// <summary>
        /// This ground-voltage value is a plain float, unlike the nullable vgnd fields in
        /// CalibrationSession, so 0 cannot be told apart from unset.
        /// </summary>
        private float m_vgnd_0dB;
        private DateTime m_current_calibration;
        private DateTime m_next_calibration;

        #endregion

        #region member properties

        public byte p_signature { get { return m_signature; } set { m_signature = value; } }
        public int p_upperFrequency { get { return m_upperFrequency; } set { m_upperFrequency = value; } }
        public float p_stage1Ch1Amp0dB { get { return m_Stage1Ch1Amp0dB; } set { m_Stage1Ch1Amp0dB = value; } }
        public float p_stage1Ch1Amp30dB { get { return m_Stage1Ch1Amp30dB; } set { m_Stage1Ch1Amp30dB = value; } }
        public float p_stage1Ch2Amp0dB { get { return m_Stage1Ch2Amp0dB; } set { m_Stage1Ch2Amp0dB = value; } }
        public float p_stage1Ch2Amp30dB { get { return m_Stage1Ch2Amp30dB; } set { m_Stage1Ch2Amp30dB = value; } }
        public float p_stage1Ch3Amp0dB { get { return m_Stage1Ch3Amp0dB; } set { m_Stage1Ch3Amp0dB = value; } }
        public float p_stage1Ch3Amp30dB { get { return m_Stage1Ch3Amp30dB; } set { m_Stage1Ch3Amp30dB = value; } }
        public float p_stage2Amp0dB { get { return m_Stage2Amp0dB; } set { m_Stage2Amp0dB = value; } }
        public float p_stage2Amp10dB { get { return m_Stage2Amp10dB; } set { m_Stage2Amp10dB = value; } }
        public float p_stage2Amp20dB { get { return m_Stage2Amp20dB; } set { m_Stage2Amp20dB = value; } }
        public float p_stage2Amp30dB { get { return m_Stage2Amp30dB; } set { m_Stage2Amp30dB = value; } }
        public float p_stage3Amp0dB { get { return m_Stage3Amp0dB; } set { m_Stage3Amp0dB = value; } }
        public float p_stage3Amp10dB { get { return m_Stage3Amp10dB; } set { m_Stage3Amp10dB = value; } }
        public float p_stage3Amp20dB { get { return m_Stage3Amp20dB; } set { m_Stage3Amp20dB = value; } }
        public float p_stage3Amp30dB { get { return m_Stage3Amp30dB; } set { m_Stage3Amp30dB = value; } }
        public float p_vgnd_0dB { get { return m_vgnd_0dB; } set { m_vgnd_0dB = value; } }
        public float p_mixer { get { return m_mixer; } set { m_mixer = value; } }
        public DateTime p_current_calibration { get { return m_current_calibration; } set { m_current_calibration = value; } }
        public DateTime p_next_calibration { get { return m_next_calibration; } set { m_next_calibration = value; } }
        public int p_pot1 { get { return m_pot1; } set { m_pot1 = value; } }
        public int p_pot2 { get { return m_pot2; } set { m_pot2 = value; } }

        #endregion
    }
    #endregion
}
