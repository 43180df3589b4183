/*
 * Builds a HardwareUpdateRequest whose new device info carries only the given PCB issue, which is
 * enough for UpdateImage's FPGA file-name choice.
 */
namespace GARRALIA.SharedClasses
{
    public class Factory
    {
        public static HardwareUpdateRequest getDummyHardwareUpdateRequest( int pcbIssue )
        {
            HardwareUpdateRequest req = new HardwareUpdateRequest();
            req.deviceInfo                   = new GARRALIADeviceInfo();
            req.deviceInfo.p_PcbIssue        = pcbIssue;
            return req;
        }
    }
}
