/*
 * Describes one block by address, length and a read flag. It also holds a data array and a
 * validity flag, which the constructor leaves at null and false until they are set through the
 * properties.
 */
namespace MisaRel.Communication.TALLALIN.Messages
{
    class ParameterInfo
    {
        #region Members

        private int m_address;
        private int m_length;
        private byte[] m_data;
        private bool m_readAction;
        private bool m_valid;
        #endregion

        #region Public methods

        public ParameterInfo(int address, int length, bool readAction)
        {
            m_address = address;
            m_length = length;
            m_readAction = readAction;
        }
        #endregion

        #region Getters and setters

        public int p_address
        {
            get { return m_address; }
            set { m_address = value; }
        }

        public int p_length
        {
            get { return m_length; }
            set { m_length = value; }
        }

        /// <summary>
        /// p_data returns the stored array itself, not a copy, so changing its elements changes
        /// this object's data.
        /// </summary>
        public byte[] p_data
        {
            get { return m_data; }
            set { m_data = value; }
        }

        public bool p_valid
        {
            get { return m_valid; }
            set { m_valid = value; }
        }

        public bool p_readAction
        {
            get { return m_readAction; }
            set { m_readAction = value; }
        }
        #endregion


    }
}
