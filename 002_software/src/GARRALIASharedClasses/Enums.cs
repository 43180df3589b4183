 
namespace GARRALIA.SharedClasses.Enums
{
	#region "enumerations"
	
	#region "TransmitterType"
	
	/// <summary>
    /// types of transmitters
	/// </summary>
    public enum TransmitterType
	{
		/// <summary>
		/// t-sonic 1
		/// </summary>
		TSONIC1 = 0,
        /// <summary>
		/// t-sonic 7
		/// </summary>
        TSONIC7 = 1
	}
	
	#endregion "TransmitterType"
	
	#endregion "enumerations"
}
