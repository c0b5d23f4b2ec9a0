/*
 * Adds UserName and Password to ParameterModel; [Required] makes validation reject null or empty
 * values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
	public class PobModels : ParameterModel
	{
		[Required]
		public String UserName { get; set; }

		[Required]
		public String Password { get; set; }
	}

}
