/*
 * Holds the identifying and batch data of one circuit board as get/set properties with no checks
 * or conversions; the PCB id here is a long, while CalibrationSession keeps its PCB id as an int.
 * String fields start as null and integer fields as 0 until set.
 */
namespace GARRALIA.SharedClasses
{
    public class EquipmentInfo
    {
        #region member variables
        private long m_PcbId;
        private string m_PcbSerialId;
        private int m_PcbNr;
        private int m_ExtranetAssignedCompanyId;
        private int m_BatchNr;
        private int m_PcbIssue;
        private int m_BatchMonth;
        private int m_BatchYear;
        private string m_Comment;

        #endregion

        #region member properties

        public long PcbId { get { return m_PcbId; } set { m_PcbId = value; } }
        public string PcbSerialId { get { return m_PcbSerialId; } set { m_PcbSerialId = value; } }
        public int PcbNr { get { return m_PcbNr; } set { m_PcbNr = value; } }
        public int ExtranetAssignedCompanyId { get { return m_ExtranetAssignedCompanyId; } set { m_ExtranetAssignedCompanyId = value; } }
        public int BatchNr { get { return m_BatchNr; } set { m_BatchNr = value; } }
        public int PcbIssue { get { return m_PcbIssue; } set { m_PcbIssue = value; } }
        public int BatchMonth { get { return m_BatchMonth; } set { m_BatchMonth = value; } }
        public int BatchYear { get { return m_BatchYear; } set { m_BatchYear = value; } }
        public string Comment { get { return m_Comment; } set { m_Comment = value; } }

        #endregion
    }
}
