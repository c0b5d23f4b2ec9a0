/*
 * Holds the result of a license check: an id, a data string, a validity flag and a list of error
 * codes.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class ValidateAndIssueLicenseExtModel
    {
        public ValidateAndIssueLicenseExtModel()
        {
            // Starts empty, so error codes can be added without a null check.
            this.ErrorCode = new List<string>();
        }

        public Guid Id { get; set; }
        public string Data { get; set; }
        public bool IsValid { get; set; }
        public List<string> ErrorCode { get; set; }
    }
}
