/*
 * Holds identity, PCB and calibration data for one transmitter and fills it from the transmitter
 * element of an extranet XML response. LoadFromExtranetXml writes the backing fields directly,
 * while batch number, PCB issue, batch month and year come only through the property setters.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
 
using GARRALIA.SharedClasses.Enums;
 
namespace GARRALIA.SharedClasses
{
	#region "TransmitterInfo"

	/// <summary>
	/// Class for transmitter data.
	/// </summary>
	public class TransmitterInfo : EquipmentInfo
	{
        #region "private vars"

        private long m_PcbId = 0;
        private string m_PcbSerialId;
        private int m_PcbNr = 0;
        private int m_ExtranetTransmitterId = 0;
        private int m_ExtranetAssignedCompanyId = 0;
        private int m_TransmitterNr;
        private TransmitterType m_TransmitterType;
        private int m_BatchNr;
        private int m_PcbIssue;
        private int m_BatchMonth;
        private int m_BatchYear;
        /// <summary>
        /// Stays DateTime.MinValue until a non-empty calibration_end is loaded or a caller sets it.
        /// </summary>
        private DateTime m_CalibrationDueDate;

        #endregion "private vars"

        /// <summary>
        /// Load transmitter xml structure from Extranet
        /// </summary>
        /// <param name="_xml">the xml</param>
        /// <returns>true if correctly parsed</returns>
        public bool LoadFromExtranetXml(XmlDocument _xml)
        {
            // Requires the transmitter element with transmitter_type and pcb children; a missing
            // element or required attribute leads to a NullReferenceException, and non-numeric
            // attribute text makes Convert.ToInt32 throw FormatException.
            XmlNode _transNode = _xml.SelectSingleNode("/response/output/data/transmitter");
            XmlNode _transType = _transNode.SelectSingleNode("transmitter_type");
            XmlNode _pcbNode = _transNode.SelectSingleNode("pcb");
            XmlNode _lastCalNode = _transNode.SelectSingleNode("last_calibration_key");
            // equipment_no must fit in Int32, or Convert.ToInt32 throws OverflowException.
            m_TransmitterNr = Convert.ToInt32(_transNode.Attributes.GetNamedItem("equipment_no").Value);
            m_ExtranetTransmitterId = Convert.ToInt32(_transNode.Attributes.GetNamedItem("id").Value);
            m_ExtranetAssignedCompanyId = Convert.ToInt32(_transNode.Attributes.GetNamedItem("assigned_company_id").Value);
            // pcb_id is parsed as Int32 and widened into the long field, so values outside the
            // Int32 range throw OverflowException.
            m_PcbId = Convert.ToInt32(_transNode.Attributes.GetNamedItem("pcb_id").Value);
            m_PcbSerialId = _pcbNode.Attributes.GetNamedItem("pcb_serial_id").Value;
            m_PcbNr = Convert.ToInt32(_pcbNode.Attributes.GetNamedItem("pcb_no").Value);
            // Accepts a case-sensitive name such as TSONIC7 or a number such as 1; an unknown name
            // throws ArgumentException.
            m_TransmitterType = (TransmitterType)Enum.Parse(typeof(TransmitterType), _transType.Attributes.GetNamedItem("code").Value);
            if (_lastCalNode != null)
            {
                // A missing last_calibration_key, a missing calibration_end or an empty one leaves
                // the due date as it was; otherwise the text is parsed with the current culture.
                if ((_lastCalNode.Attributes.GetNamedItem("calibration_end") != null) && _lastCalNode.Attributes.GetNamedItem("calibration_end").Value != "")
                {
                    m_CalibrationDueDate = Convert.ToDateTime(_lastCalNode.Attributes.GetNamedItem("calibration_end").Value);
                }
            }
            
            // Only true is returned; failures propagate as exceptions to the caller.
            return true;
        }
 
        #region "public props"

        /// <summary>
        /// pcb id
        /// </summary>
        public long p_PcbId { get { return m_PcbId; } set { m_PcbId = value; } }
        public string p_PcbSerialId { get { return m_PcbSerialId; } set { m_PcbSerialId = value; } }
        public int p_PcbNr { get { return m_PcbNr; } set { m_PcbNr = value; } }
        public int p_ExtranetTransmitterId { get { return m_ExtranetTransmitterId; } set { m_ExtranetTransmitterId = value; } }
        public int p_ExtranetAssignedCompanyId { get { return m_ExtranetAssignedCompanyId; } set { m_ExtranetAssignedCompanyId = value; } }
        public int p_TransmitterNr { get { return m_TransmitterNr; } set { m_TransmitterNr = value; } }
        public TransmitterType p_TransmitterType { get { return m_TransmitterType; } set { m_TransmitterType = value; } }
        public int p_BatchNr { get { return m_BatchNr; } set { m_BatchNr = value; } }
        public int p_PcbIssue { get { return m_PcbIssue; } set { m_PcbIssue = value; } }
        public int p_BatchMonth { get { return m_BatchMonth; } set { m_BatchMonth = value; } }
        public int p_BatchYear { get { return m_BatchYear; } set { m_BatchYear = value; } }
        public DateTime p_CalibrationDueDate { get { return m_CalibrationDueDate; } set { m_CalibrationDueDate = value; } }
        #endregion "public props"
	} // class TransmitterInfo

	#endregion "TransmitterInfo"
} // namespace GARRALIA.SharedClasses
