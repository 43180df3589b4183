/*
 * Carries the reply to an update request: an id, a status code and text, a validity flag, a
 * message for display, the PCB issue and the list of UpdateImage entries. The image list starts
 * empty rather than null, and the other fields keep their defaults until set.
 */
using System.Collections.Generic;

namespace GARRALIA.SharedClasses
{
    public class UpdateRequestResponse
    {
        #region private data
        
        private int m_id;
        private string m_statusCode;
        private bool m_isValid;
        private string m_statusText;
        private string m_friendlyMessage;
        private List<UpdateImage> m_updateImages = new List<UpdateImage>();
        private int m_pcbIssue;

        #endregion

        public int id { get { return m_id; } set { m_id = value; } }

        public string statusCode { get { return m_statusCode; } set { m_statusCode = value; } }

        public bool isValid { get { return m_isValid; } set { m_isValid = value; } }

        public string statusText { get { return m_statusText; } set { m_statusText = value; } }

        public string friendlyMessage { get { return m_friendlyMessage; } set { m_friendlyMessage = value; } }

        public List<UpdateImage> updateImages { get { return m_updateImages; } set { m_updateImages = value; } }

        public int pcbIssue { get { return m_pcbIssue; } set { m_pcbIssue = value; } }
    }
}
