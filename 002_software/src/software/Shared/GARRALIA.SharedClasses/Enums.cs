 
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

	/// <summary>
	/// device types, named by their extranet codes; 0 is a device whose type is not set
	/// </summary>
	public enum DeviceType : byte
	{
		/// <summary>
		/// The underlying type is byte because the device type is stored as one EEPROM byte and
		/// read back as a byte.
		/// </summary>
		UNKNOWN = 0,
		GARRALIA270IDVC = 1,
		GARRALIA340_RND = 2
	}

	/// <summary>
	/// software codes as defined at the extranet
	/// </summary>
	public enum SoftwareCode
	{
		UPDATE = 0,
		DEVICE2XX = 1,
		INSTRUMENT = 2,
		Checker = 3
	}

	/// <summary>
	/// types of update images; where two names mean one image they share a value
	/// </summary>
	public enum UpdateImageType
	{
		FIRMWARE = 0,
		FPGA = 1,
		KERNEL = 2,
		PROG = 3,
		WEBSERVICE = 4,
		UBOOT = 5,
		LIB = 6,
		TAR = 7,
		DB = 8,
		SDTUP = 9,
		NetworkInterface = 10,
		Scripts = 11,
		EthernetFirmware = 12,
		/// <summary>
		/// This has the same name as a DeviceType member but a different value (13 here, 2 there),
		/// so convert between the two enums by name, not by casting.
		/// </summary>
		GARRALIA340_RND = 13,
		/// <summary>
		/// ELF, Webservice and DataBaseFile are aliases. Enum.Parse by either name gives the same
		/// value, but ToString may return either name.
		/// </summary>
		ELF = FIRMWARE,
		Webservice = WEBSERVICE,
		DataBaseFile = DB
	}

	/// <summary>
	/// extranet environment the request is sent to
	/// </summary>
	public enum Environment
	{
		PRODUCTION = 0
	}

	/// <summary>
	/// company role ids of the extranet
	/// </summary>
	public enum ExtranetCompanyRole
	{
	}

	/// <summary>
	/// user group ids of the extranet
	/// </summary>
	public enum ExtranetUserGroup
	{
	}
	
	#endregion "enumerations"
}
