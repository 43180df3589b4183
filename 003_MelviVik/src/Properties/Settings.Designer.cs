namespace MelviVik.Properties
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
	internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
	{
		private static Settings defaultInstance = ((Settings)(global::System.Configuration.SettingsBase.Synchronized(new Settings())));

		public static Settings Default
		{
			get { return defaultInstance; }
		}

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("True")]
		public bool Extranet_Debug_Trace_Enabled
		{
			get { return ((bool)(this["Extranet_Debug_Trace_Enabled"])); }
		}

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("UPDATE")]
		public global::GARRALIA.SharedClasses.Enums.SoftwareCode App_SoftwareCode
		{
			get { return ((global::GARRALIA.SharedClasses.Enums.SoftwareCode)(this["App_SoftwareCode"])); }
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("")]
		public string Input_CheckerCOMPort_DefaultValue
		{
			get { return ((string)(this["Input_CheckerCOMPort_DefaultValue"])); }
			set { this["Input_CheckerCOMPort_DefaultValue"] = value; }
		}

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("192.168.200.1")]
		public string Device_GARRALIA2xx_IPAddress
		{
			get { return ((string)(this["Device_GARRALIA2xx_IPAddress"])); }
		}

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("192.168.210.1")]
		public string Device_GARRALIA340_IPAddress
		{
			get { return ((string)(this["Device_GARRALIA340_IPAddress"])); }
		}

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("10.10.10.10")]
		public string Device_RAPSODYBOX_IPAddress
		{
			get { return ((string)(this["Device_RAPSODYBOX_IPAddress"])); }
		}

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("ftp3.phpnet.org")]
		public string FtpTest_Host
		{
			get { return ((string)(this["FtpTest_Host"])); }
		}

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("<GARRALIA2XX_SSH_PASSWORD>")]
		public string Device_GARRALIA2xx_SSHPassword
		{
			get { return ((string)(this["Device_GARRALIA2xx_SSHPassword"])); }
		}

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("<GARRALIA340_SSH_PASSWORD>")]
		public string Device_GARRALIA340_SSHPassword
		{
			get { return ((string)(this["Device_GARRALIA340_SSHPassword"])); }
		}

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("<device-root-password>")]
		public string Device_GARRALIA340_RootPassword
		{
			get { return ((string)(this["Device_GARRALIA340_RootPassword"])); }
		}

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("<RAPSODYBOX_SSH_PASSWORD>")]
		public string Device_RAPSODYBOX_SSHPassword
		{
			get { return ((string)(this["Device_RAPSODYBOX_SSHPassword"])); }
		}
	}
}
