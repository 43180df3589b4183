/*
 * Carries five integer settings for a sensor setup request. CreateSensorSetupMessage reads them
 * through the properties and writes them high byte first, keeping mux, bypass and filter as one
 * byte each, amplification as two bytes and mixer as three.
 */
namespace WeldeTor.Synchronisation.Base.Messages
{
    class SensorSetupData
    {
        private int m_mixer;
        private int m_mux;
        private int m_amplification;
        private int m_bypass;
        private int m_filter;

        /// <summary>
        /// Leaves all five settings at 0.
        /// </summary>
        public SensorSetupData()
        {
        }

        /// <summary>
        /// The arguments are ordered mix, mux, amp, bypass, filter, while the message puts mux
        /// before amplification and mixer.
        /// </summary>
        public SensorSetupData(int mix, int mux, int amp, int bypass, int filter)
        {
            m_mixer = mix;
            m_mux = mux;
            m_amplification = amp;
            m_bypass = bypass;
            m_filter = filter;
        }

        public int p_mixer
        {
            get {return m_mixer;}
            set {m_mixer = value;}
        }

        public int p_mux
        {
            get {return m_mux;}
            set {m_mux = value;}
        }

        public int p_amplification
        {
            get { return m_amplification; }
            set { m_amplification = value; }
        }

        public int p_bypass
        {
            get { return m_bypass; }
            set { m_bypass = value; }
        }

        public int p_filter
        {
            get { return m_filter; }
            set { m_filter = value; }
        }

        /// <summary>
        /// Prints all five values, labelled with their field names.
        /// </summary>
        public override string ToString()
        {
            return string.Format("m_mixer {0}, m_mux {1}, m_amplification {2}, m_bypass {3}, m_filter {4}", m_mixer, m_mux, m_amplification, m_bypass, m_filter);
        }
    }
}
