/*
 * Defines the requests for running a view test and for exporting its result. Both carry a command
 * name, a database id, an id and a parameter list, and the export adds a file type.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class ViewResultBindingModels
    {

    }

    public class TestViewBindingModel
    {
        public TestViewBindingModel()
        {
            // Starts empty, so a test with no parameters still holds a list rather than null.
            EQQParameters = new List<EQQParameter>();
        }
        public List<EQQParameter> EQQParameters { get; set; }
        public string CommandName { get; set; }
        public int DatabaseId { get; set; }
        public int Id { get; set; }

    }

    public class ExportTestViewResultBindingModel
    {

        public ExportTestViewResultBindingModel()
        {
            // Starts empty for the same reason as on TestViewBindingModel.
            EQQParameters = new List<EQQParameter>();
        }
        public string FileType { get; set; }

        public string CommandName { get; set; }
        public List<EQQParameter> EQQParameters { get; set; }
        public int DatabaseId { get; set; }
        public int Id { get; set; }
    }





}
