/*
 * Response shapes: application info with version, build date, license status and server type, and
 * a bare success flag.
 */
using System;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class CommonViewModels
    {
    }

    public class GetAppInfoViewModel
    {
        public string AppVersion { get; set; }
        public DateTime BuiltDate { get; set; }
        public Helpers.LicenseStatus LoadLicenseStatus { get; set; }
        public string SystemServerType { get; set; }
    }

    public class BooleanViewModel
    {
        /// <summary>
        /// With no argument this builds a failure result, and passing true builds a success result.
        /// </summary>
        public BooleanViewModel(bool val = false)
        {
            IsSuccess = val;
        }
        public bool IsSuccess { get; set; }
    }

}
