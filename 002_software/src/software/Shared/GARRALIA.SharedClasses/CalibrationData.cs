/*
 * Holds one calibration record: the compensation values inherited from CompensationInfo, plus a
 * session reference, a frequency band, a signal type, an active flag and a timestamp.
 */
using System;

namespace GARRALIA.SharedClasses
{
    #region class CalibrationData
    public class CalibrationData : CompensationInfo
    {
        #region member variables
        private int m_id;
        public int m_sessionId;
        public int m_lowerFrequency;
        public int m_signalType;
        private bool m_active;
        private DateTime m_timestamp;
        #endregion

        #region member properties

        public int p_id { get { return m_id; } set { m_id = value; } }
        /// <summary>
        /// Reads and writes the base class's public m_upperFrequency field, so this property and
        /// the base p_upperFrequency always see the same value.
        /// </summary>
        public int p_upperFrequency { get { return m_upperFrequency; } set { m_upperFrequency = value; } }
        public int p_lowerFrequency { get { return m_lowerFrequency; } set { m_lowerFrequency = value; } }
        public int p_signalType { get { return m_signalType; } set { m_signalType = value; } }
        public int p_sessionId { get { return m_sessionId; } set { m_sessionId = value; } }
        public bool p_active { get { return m_active; } set { m_active = value; } }
        public System.DateTime p_timestamp { get { return m_timestamp; } set { m_timestamp = value; } }
        #endregion
    }

    #endregion
}
