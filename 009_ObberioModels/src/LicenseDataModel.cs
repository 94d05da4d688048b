
/*
 * Carries a licensing answer: a licensed flag plus a DeviceLicense.
 */
namespace Obberio.Models
{
    public class LicenseAcquisitionResponse
    {
        public bool Licensed { get; set; }
        public DeviceLicense CompanyLicenses { get; set; }
    }
}
