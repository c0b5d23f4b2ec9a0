/*
 * A license status together with a count of days.
 */
namespace ValraRia.Model
{
    public class LicenseData
    {
        public int Days { set; get; }
        public LicenseStatus Status { set; get; }
    }
}
