/*
 * Stores an array of bools, set and read through p_KeyBit, and renders it as a string of 1 and 0
 * digits.
 */
namespace MisaRel.Communication.TALLALIN.Messages
{
    public class KeyBitInfo
    {
        #region Members

        bool[] m_KeyBit = null;
        #endregion

        #region Public methods

        public KeyBitInfo()
        {
        }

        /// <summary>
        /// Digits follow array order, so {true, false, true} gives "101". p_KeyBit must be set
        /// first, because iterating a null array throws.
        /// </summary>
        public override string ToString()
        {
            string allBits = "";
            foreach (bool xx in m_KeyBit)
            {
                allBits = string.Format("{0}{1}", allBits, xx ? 1 : 0);
            }
            return allBits;
        }
        #endregion

        #region Getters and setters

        public bool[] p_KeyBit
        {
            get { return m_KeyBit; }
            set { m_KeyBit = value; }
        }
        #endregion
    }
}
