/*
 * Holds four device counters (uptime, bootup, number of measurements and signature), each settable
 * through a property, and formats the first three as one line of text.
 */
namespace MisaRel.Communication.TALLALIN.Messages
{
    class StatisticsInfo
    {
        #region Members

        int m_uptime = 0;
        int m_bootup = 0;
        int m_nrMeasurements = 0;
        /// <summary>
        /// Neither constructor sets m_signature and ToString leaves it out; it changes only through
        /// p_signature.
        /// </summary>
        int m_signature = 0;
        #endregion

        #region Constructor

        public StatisticsInfo()
        {
        }

        public StatisticsInfo(int uptime,
                                int bootup,
                                int nrMeasurements
                             )
        {
            m_uptime = uptime;
            m_bootup = bootup;
            m_nrMeasurements = nrMeasurements;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// With uptime 5, bootup 2 and 10 measurements this returns "uptime 5, bootup 2, nrMeas
        /// 10.".
        /// </summary>
        public override string ToString()
        {
            return string.Format("uptime {0}, bootup {1}, nrMeas {2}.",
                                    m_uptime, m_bootup, m_nrMeasurements);
        }
        #endregion

        #region Getters and setters

        public int p_uptime
        {
            get { return m_uptime; }
            set { m_uptime = value; }
        }

        public int p_signature
        {
            get { return m_signature; }
            set { m_signature = value; }
        }

        public int p_bootup
        {
            get { return m_bootup; }
            set { m_bootup = value; }
        }

        public int p_nrMeasurements
        {
            get { return m_nrMeasurements; }
            set { m_nrMeasurements = value; }
        }
        #endregion
    }
}
