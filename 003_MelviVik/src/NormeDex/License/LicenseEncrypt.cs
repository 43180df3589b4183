using System;

namespace NormeDex.License
{
    class LicenseEncrypt
    {
        public LicenseEncrypt()
        {
        }

        public void GenerateHardwareCode(out int hwc)
        {
            string HwInfo1 = string.Empty, HwInfo2 = string.Empty;

            // Get the processor ID from a Win32 service.
            System.Management.ManagementClass mc = new System.Management.ManagementClass("win32_processor");
            System.Management.ManagementObjectCollection moc = mc.GetInstances();
            // Only the first processor instance is read.
            foreach (System.Management.ManagementObject mo in moc)
            {
                HwInfo1 = mo.Properties["processorID"].Value.ToString();
                break;
            }

            // get the disk serialnumber from another Win32 service
            string DriveLetter = "C";
            string queryDriveString = "win32_logicaldisk.deviceid=\"" + DriveLetter + ":\"";
            System.Management.ManagementObject disk = new
                System.Management.ManagementObject(queryDriveString);
            disk.Get();
            HwInfo2 = disk["VolumeSerialNumber"].ToString();

            // use a simple shake algorithm to 'mix' the two values.
            // note: only the first 7 chars are used, read as hexadecimal.
            int Hw1 = Convert.ToInt32(HwInfo1.Substring(0, 7),16);
            // Each ID string needs at least 7 hex characters, or Substring or Convert throws.
            int Hw2 = Convert.ToInt32(HwInfo2.Substring(0, 7), 16);

            // Both inputs have at most 7 hex digits, so each is at most 0xFFFFFFF (268435455) and
            // never negative. Example: 0x1234567 ^ 0x0000001 gives 0x1234566.
            int key = Shake(Hw1, Hw2);
            // The code always lies in 0 to 999999999.
            hwc = Math.Abs(key % 1000000000);
        }

        public bool VerifyUpdateLicenceCode(int serialNr, int hwc, int licence)
        {
            int dat1 = serialNr;
            // some more shaking with the values and protect against negative value
            ShakeUpdate(ref dat1, hwc);
            int result = Math.Abs(dat1 % 1000000000);

            // Only an exact match passes, so a negative licence never matches.
            if (result == licence) {
                return true;
            }
            return false;
        }

        private void ShakeUpdate(ref int seed, int key1)
        {
            /* seed will be changed by the algorithm to produce a different result. */

            // copy seed into dat1, work with dat1
            int dat1 = seed;

            int b1, b2, b3, b4, bout;
            int k;

            // Each round shifts left and feeds the XOR of bits 15, 8, 13 and 20 into bit 0. Bits
            // pushed past bit 31 are dropped, so after the 14 shifts of both stages the seed's
            // bits 18 to 31 no longer affect the result.
            for (k = 0; k < 7; k++)
            {
                /* stage 1 uses only bits 8,13,15 and 20 of dat1, nothing else.
                   Each seed (dat1) generates a new seed because one bit is added.
                   7 times executed! */
                b1 = (dat1 >> 15) & 1;
                b2 = (dat1 >> 8) & 1;
                b3 = (dat1 >> 13) & 1;
                b4 = (dat1 >> 20) & 1;
                bout = b1 ^ b2 ^ b3 ^ b4; // XOR all bits        
                dat1 = dat1 << 1;  // shift left 
                dat1 += bout;
            }

            for (k = 0; k < 7; k++)
            {
                /* stage 2 uses bit 8, 13, 15 and 20 AND the key. So this is different for each key!
                 * 7 times executed! */

                b1 = ((dat1 >> 15) & 1) ^ ((key1 >> 15) & 1);
                b2 = ((dat1 >> 8) & 1) ^ ((key1 >> 8) & 1);
                b3 = ((dat1 >> 13) & 1) ^ ((key1 >> 13) & 1);
                b4 = ((dat1 >> 20) & 1) ^ ((key1 >> 20) & 1);
                bout = b1 ^ b2 ^ b3 ^ b4; // XOR all bits        

                dat1 = dat1 << 1;  // shift left 
                dat1 += bout;  // Add Bout                        
            }

            // copy result back to seed
            seed = Math.Abs(dat1); // never negative result
        }

        private int Shake(int key1, int key2)
        {
            int retval = key1 ^ key2;
            // no negative values _ever_ on the generated codeword
            return Math.Abs(retval);
        }

    }
}
