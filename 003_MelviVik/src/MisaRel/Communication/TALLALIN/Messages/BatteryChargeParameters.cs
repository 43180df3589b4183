/*
 * Holds a set of battery charging settings as plain public fields, with no logic or checks of its
 * own.
 */
namespace MisaRel.Communication.TALLALIN.Messages
{
    class BatteryChargeParameters
    {
        public float m_chargeVoltage;
        public float m_chargeCurrent;
        public int m_totalChargeTime;
        public int m_rapidChargeTime;
        public int m_termTemperature;
        public float m_chargeStopVoltage;
        public int m_trickleChargeTime;
        public int m_maxActivationTime;
        /// <summary>
        /// A float, like the two voltage fields above.
        /// </summary>
        public float m_deltaV;
    }
}
