/*
 * Builds a numeric machine code from WMI hardware identifiers and checks an update licence number
 * against it. GenerateHardwareCode supplies the value that the licence check compares with the
 * stored code. VerifyUpdateLicenceCode scrambles the serial with that code in ShakeUpdate and
 * compares the result modulo 1000000000 with the licence.
 */
using System;
using System.Management;

namespace MelviVik.License
{
	internal class LicenseEncrypt
	{
		public LicenseEncrypt()
		{
		}

		public void GenerateHardwareCode(out int hwc)
		{          
			string ser1 = string.Empty; 
			string ser2 = string.Empty; 
   
			ManagementClass vManagementClass = new ManagementClass("win32_processor");
           
			foreach( ManagementObject vManagementObject in vManagementClass.GetInstances() )
			{				
				if( vManagementObject.Properties["processorID"].Value == null ) 
					break;
				
				ser1 = vManagementObject.Properties["processorID"].Value.ToString();
				break;
			}

			// The product UUID is read only when no processor ID was obtained.
			if (ser1 == string.Empty)
			{
				ManagementClass mcCpu=new ManagementClass("Win32_ComputerSystemProduct");
				foreach(ManagementObject mo in mcCpu.GetInstances())
				{
					if(mo.Properties["UUID"].Value == null )
						break;
					ser1=mo.Properties["UUID"].Value.ToString();
					break;
				}
			}

			string drive = "C";
			ManagementObject dsk = new ManagementObject(@"win32_logicaldisk.deviceid=""" + drive +@":""");
			dsk.Get();
			
			ser2 = dsk["VolumeSerialNumber"].ToString();
			// Only the first seven hex digits are parsed, so each value lies in 0..0x0FFFFFFF and
			// is non-negative. A string shorter than seven characters makes Substring throw.
			// Example: 0x1234567 XOR 0x0ABCDEF gives 0x1888888.
			int ser1Value = Convert.ToInt32(ser1.Substring(0, 7), 16);
			int ser2Value = Convert.ToInt32(ser2.Substring(0, 7), 16);

			int shake = Shake(ser1Value, ser2Value);
			
			hwc = shake % 1000000000;

		}

		public bool VerifyUpdateLicenceCode(int serialNr, int hwc, int licence)
		{
			int seed = serialNr;
			ShakeUpdate(ref seed, hwc);
			

			if ((seed % 1000000000) == licence)
			{
				return true;
			}
			return false;
		}

		private void ShakeUpdate(ref int seed, int key1)
		{
			// input: seed
			// output : desired result
			
			int key = seed;
			int i = 0;
		
			// Each round shifts left by one bit and feeds in the XOR of bits 8, 13, 15 and 20 as
			// the new low bit. Bits pushed past bit 31 are lost, and the addition cannot overflow
			// because the low bit is zero after the shift.
			for(int q=0; q<7; q++) {
				i = ((key>>15)&0x01)^((key>>8)&0x01)^((key>>13)&0x01)^((key>>20)&0x01);
				key= key<<1;
				key=key+i;
			}

			for(int q=0; q<7; q++) {
				i = ((key>>15)&0x01)^((key>>8)&0x01)^((key>>13)&0x01)^((key>>20)&0x01 );
				// key1 never changes, so its tap parity adds the same bit in all seven rounds.
				i= i ^ ((key1>>15)&0x01)^((key1>>8)&0x01)^((key1>>13)&0x01)^((key1>>20)&0x01 );				
				key= key<<1;
				key=key+i;
			}


			// Math.Abs throws OverflowException if key ends as int.MinValue.
			seed = Math.Abs(key);

		}

		private int Shake(int key1, int key2)
		{

			int key;
			key = key1^key2;

			return Math.Abs(key);
		}
	}
}
