/*
 * Holds one set of calibration values for the analog front end: float corrections for each
 * amplifier stage and gain step, a ground-offset value, a mixer value, two calibration dates, two
 * potentiometer settings and a signature byte. Every property reads or writes its backing field
 * directly, with no validation, conversion or shared state, so callers can fill and read the
 * values in any order.
 */
using System;
namespace MisaRel.Communication.TALLALIN.Messages
{
    class CompensationInfo
    {
        /// <summary>
        /// The signature starts as 0x31 for each new instance, and the setter accepts any byte
        /// without checking it.
        /// </summary>
        private byte m_signature = 0x31;

        public byte p_signature
        {
            get { return m_signature; }
            set { m_signature = value; }
        }


        /// <summary>
        /// Stage 1 keeps a separate 0 dB and 30 dB value for each of channels 1 to 3. Any value
        /// that is never set stays at 0.0f.
        /// </summary>
        private float m_Stage1Ch1Amp0dB;

        public float p_stage1Ch1Amp0dB
        {
            get { return m_Stage1Ch1Amp0dB; }
            set { m_Stage1Ch1Amp0dB = value; }
        }

        private float m_Stage1Ch1Amp30dB;

        public float p_stage1Ch1Amp30dB
        {
            get { return m_Stage1Ch1Amp30dB; }
            set { m_Stage1Ch1Amp30dB = value; }
        }


        private float m_Stage1Ch2Amp0dB;

        public float p_stage1Ch2Amp0dB
        {
            get { return m_Stage1Ch2Amp0dB; }
            set { m_Stage1Ch2Amp0dB = value; }
        }

        private float m_Stage1Ch2Amp30dB;

        public float p_stage1Ch2Amp30dB
        {
            get { return m_Stage1Ch2Amp30dB; }
            set { m_Stage1Ch2Amp30dB = value; }
        }


        private float m_Stage1Ch3Amp0dB;

        public float p_stage1Ch3Amp0dB
        {
            get { return m_Stage1Ch3Amp0dB; }
            set { m_Stage1Ch3Amp0dB = value; }
        }

        private float m_Stage1Ch3Amp30dB;

        public float p_stage1Ch3Amp30dB
        {
            get { return m_Stage1Ch3Amp30dB; }
            set { m_Stage1Ch3Amp30dB = value; }
        }


        /// <summary>
        /// Stages 2 and 3 keep one value per gain step, at 0, 10, 20 and 30 dB, and have no
        /// per-channel split.
        /// </summary>
        private float m_Stage2Amp0dB;

        public float p_stage2Amp0dB
        {
            get { return m_Stage2Amp0dB; }
            set { m_Stage2Amp0dB = value; }
        }

        private float m_Stage2Amp10dB;

        public float p_stage2Amp10dB
        {
            get { return m_Stage2Amp10dB; }
            set { m_Stage2Amp10dB = value; }
        }

        private float m_Stage2Amp20dB;

        public float p_stage2Amp20dB
        {
            get { return m_Stage2Amp20dB; }
            set { m_Stage2Amp20dB = value; }
        }

        private float m_Stage2Amp30dB;

        public float p_stage2Amp30dB
        {
            get { return m_Stage2Amp30dB; }
            set { m_Stage2Amp30dB = value; }
        }

        private float m_Stage3Amp0dB;

        public float p_stage3Amp0dB
        {
            get { return m_Stage3Amp0dB; }
            set { m_Stage3Amp0dB = value; }
        }

        private float m_Stage3Amp10dB;

        public float p_stage3Amp10dB
        {
            get { return m_Stage3Amp10dB; }
            set { m_Stage3Amp10dB = value; }
        }

        private float m_Stage3Amp20dB;

        public float p_stage3Amp20dB
        {
            get { return m_Stage3Amp20dB; }
            set { m_Stage3Amp20dB = value; }
        }

        private float m_Stage3Amp30dB;

        public float p_stage3Amp30dB
        {
            get { return m_Stage3Amp30dB; }
            set { m_Stage3Amp30dB = value; }
        }

        /// <summary>
        /// The ground-offset and mixer corrections are single floats that apply to the whole
        /// instance, not to one stage or channel.
        /// </summary>
        private float m_vgnd_0dB;

        public float p_vgnd_0dB
        {
            get { return m_vgnd_0dB; }
            set { m_vgnd_0dB = value; }
        }

        private float m_mixer;

        public float p_mixer
        {
            get { return m_mixer; }
            set { m_mixer = value; }
        }

        /// <summary>
        /// Both dates are DateTime.MinValue until assigned. Nothing checks that the next
        /// calibration comes after the current one.
        /// </summary>
        private DateTime m_current_calibration;
        public DateTime p_current_calibration
        {
            get { return m_current_calibration; }
            set { m_current_calibration = value; }
        }

        private DateTime m_next_calibration;
        public DateTime p_next_calibration
        {
            get { return m_next_calibration; }
            set { m_next_calibration = value; }
        }

        /// <summary>
        /// The potentiometer values are plain ints with no range check. If they are passed to
        /// CreatePotentiometerSetupMessage, only the low 16 bits are sent, high byte first, so
        /// 0x12345 goes out as 0x23 0x45.
        /// </summary>
        private int m_pot1 = 0;
        public int p_pot1
        {
            get { return m_pot1; }
            set { m_pot1 = value; }
        }

        private int m_pot2 = 0;
        public int p_pot2
        {
            get { return m_pot2; }
            set { m_pot2 = value; }
        }
    }
}
