/*
 * Holds a license check's status, validity flag and error codes.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
	public class GetLicenseStatusModel
	{
		/// <summary>
		/// Starts ErrorCode empty so codes can be added without a null check.
		/// </summary>
		public GetLicenseStatusModel()
		{
			ErrorCode = new List<string>();
		}

		public Guid Id { get; set; }
		public string Data { get; set; }
		public LicenseStatusEnum Status { get; set; }
		public List<string> ErrorCode { get; set; }
		public bool IsValid { get; set; }
	}
}
