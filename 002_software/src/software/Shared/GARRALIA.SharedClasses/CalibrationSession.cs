/*
 * Carries the record of one calibration session as plain get/set properties: identifiers of
 * related records, integer status codes for calibration, pre- and post-verification and functional
 * test, batch data, operating readings and calibration dates. No property validates or derives
 * anything; each one passes straight to its backing field.
 */
using System;

namespace GARRALIA.SharedClasses
{
    public class CalibrationSession
    {
        #region member variables
        private int m_id;
        private int m_operatorId;
        private int m_deviceId;
        private int m_pcbId;
        private int m_sinutestId;
        private int m_probeId;
        private int m_deviceQCId;
        /// <summary>
        /// The status fields are plain ints, and nothing in this class limits them to a range or
        /// gives their values a meaning.
        /// </summary>
        private int m_calibrationStatus;
        private int m_verificationPreStatus;
        private int m_verificationPostStatus;
        private int m_functionaltestStatus;
        /// <summary>
        /// Nullable, so a missing reading can be stored as null instead of a number; the
        /// verification and calibration readings are kept separately.
        /// </summary>
        private Nullable<float> m_verification_vgnd_0db;
        private Nullable<float> m_calibration_vgnd_0db;
        private bool m_active;
        /// <summary>
        /// DateTime fields that are never assigned hold DateTime.MinValue, so an unset date cannot
        /// be found with a null check.
        /// </summary>
        private System.DateTime m_timestamp;
        private System.DateTime m_lastCalibration;
        private System.DateTime m_nextCalibration;
        private int m_equipmentNr;
        private int m_pcbNr;
        private int m_batchNr;
        /// <summary>
        /// Batch month and year are separate ints with no range check, so a month of 0 or 13 is
        /// stored as given.
        /// </summary>
        private int m_batchMonth;
        private int m_batchYear;
        private int m_uptime;
        private float m_temperature;
        /// <summary>
        /// The same spelling is carried into the public property p_nrNeasurements, so renaming one
        /// means renaming both and every caller.
        /// </summary>
        private int m_nrNeasurements;
        private int m_bootup;

        #endregion

        #region member properties

        public int p_id { get { return m_id; } set { m_id = value; } }
        public int p_operatorId { get { return m_operatorId; } set { m_operatorId = value; } }
        public int p_deviceId { get { return m_deviceId; } set { m_deviceId = value; } }
        public int p_deviceQCId { get { return m_deviceQCId; } set { m_deviceQCId = value; } }
        public int p_equipmentNr { get { return m_equipmentNr; } set { m_equipmentNr = value; } }
        public int p_pcbNr { get { return m_pcbNr; } set { m_pcbNr = value; } }
        public int p_pcbId { get { return m_pcbId; } set { m_pcbId = value; } }
        public int p_batchNr { get { return m_batchNr; } set { m_batchNr = value; } }
        public int p_batchMonth { get { return m_batchMonth; } set { m_batchMonth = value; } }
        public int p_batchYear { get { return m_batchYear; } set { m_batchYear = value; } }
        public int p_uptime { get { return m_uptime; } set { m_uptime = value; } }
        public int p_nrNeasurements { get { return m_nrNeasurements; } set { m_nrNeasurements = value; } }
        public int p_bootup { get { return m_bootup; } set { m_bootup = value; } }
        public int p_sinutestId { get { return m_sinutestId; } set { m_sinutestId = value; } }
        public int p_probeId { get { return m_probeId; } set { m_probeId = value; } }
        public bool p_active { get { return m_active; } set { m_active = value; } }
        public int p_calibrationStatus { get { return m_calibrationStatus; } set { m_calibrationStatus = value; } }
        public int p_verificationPreStatus { get { return m_verificationPreStatus; } set { m_verificationPreStatus = value; } }
        public int p_verificationPostStatus { get { return m_verificationPostStatus; } set { m_verificationPostStatus = value; } }
        public int p_functionaltestStatus { get { return m_functionaltestStatus; } set { m_functionaltestStatus = value; } }
        public float p_temperature { get { return m_temperature; } set { m_temperature = value; } }
        public System.DateTime p_timestamp { get { return m_timestamp; } set { m_timestamp = value; } }
        public System.DateTime p_lastCalibration { get { return m_lastCalibration; } set { m_lastCalibration = value; } }
        public System.DateTime p_nextCalibration { get { return m_nextCalibration; } set { m_nextCalibration = value; } }
        public Nullable<float> p_verification_vgnd_0db { get { return m_verification_vgnd_0db; } set { m_verification_vgnd_0db = value; } }
        public Nullable<float> p_calibration_vgnd_0db { get { return m_calibration_vgnd_0db; } set { m_calibration_vgnd_0db = value; } }

        #endregion
    }
}
