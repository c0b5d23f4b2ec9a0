// Stand-in for the ReportViewer control's local reports (Microsoft.Reporting.WebForms: ReportViewer, LocalReport, ReportDataSource,
// ReportParameter(Collection), Warning). Render("PDF") lays out the report's title (from the RDLC definition), its parameters and each
// data source as a table (columns = the items' public properties or dictionary keys) and hands the page to the OpenHtmlToPdf stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace Microsoft.Reporting.WebForms
{
    public class ReportViewer
    {
        public LocalReport LocalReport { get; } = new LocalReport();
    }

    public class LocalReport
    {
        private XDocument _definition;
        private readonly List<ReportParameter> _parameters = new List<ReportParameter>();

        public bool EnableExternalImages { get; set; }

        public ReportDataSourceCollection DataSources { get; } = new ReportDataSourceCollection();

        public void LoadReportDefinition(Stream report)
        {
            if (report == null) throw new ArgumentNullException(nameof(report), "The report definition was not found.");
            _definition = XDocument.Load(report);
        }

        /// <summary>
        /// Any name is accepted, while the real LocalReport throws for a parameter that the report
        /// definition does not declare.
        /// </summary>
        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            foreach (ReportParameter parameter in parameters)
            {
                _parameters.RemoveAll(a => a.Name == parameter.Name);
                _parameters.Add(parameter);
            }
        }

        /// <summary>
        /// Empty here; Render reads the current parameters and data sources on every call anyway.
        /// </summary>
        public void Refresh()
        {
        }

        /// <summary>
        /// deviceInfo is ignored and warnings are always empty; the real control also renders
        /// Excel, Word and image formats and applies page settings from deviceInfo.
        /// </summary>
        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding, out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            if (!string.Equals(format, "PDF", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Only PDF rendering is available: " + format);
            if (_definition == null)
                throw new InvalidOperationException("The report definition has not been loaded.");
            mimeType = "application/pdf";
            encoding = null;
            fileNameExtension = "pdf";
            streams = new string[0];
            warnings = new Warning[0];

            // Only the first Description or Name element in document order is taken; the RDLC's
            // own layout is not used.
            string title = _definition.Descendants().Where(a => a.Name.LocalName == "Description" || a.Name.LocalName == "Name").Select(a => a.Value).FirstOrDefault() ?? "Report";
            var html = new StringBuilder("<html><body>");
            foreach (ReportParameter parameter in _parameters)
            {
                html.Append("<p>" + HttpUtility.HtmlEncode(parameter.Name + ": " + string.Join(", ", parameter.Values)) + "</p>");
            }
            foreach (ReportDataSource source in DataSources)
            {
                html.Append("<p>" + HttpUtility.HtmlEncode(source.Name) + "</p><table>");
                List<object> rows = ((source.Value as IEnumerable) ?? new object[0]).Cast<object>().ToList();
                List<string> columns = rows.Count == 0 ? new List<string>() : Columns(rows[0]);
                html.Append("<tr>" + string.Concat(columns.Select(a => "<th>" + HttpUtility.HtmlEncode(a) + "</th>")) + "</tr>");
                foreach (object row in rows)
                {
                    html.Append("<tr>" + string.Concat(columns.Select(a => "<td>" + HttpUtility.HtmlEncode(Convert.ToString(Cell(row, a))) + "</td>")) + "</tr>");
                }
                html.Append("</table>");
            }
            html.Append("</body></html>");
            return OpenHtmlToPdf.Pdf.From(html.ToString()).WithTitle(title).WithObjectSetting("header.center", title).WithObjectSetting("footer.right", "[page]/[topage]").Content();
        }

        private static List<string> Columns(object row)
        {
            if (row is IDictionary dictionary) return dictionary.Keys.Cast<object>().Select(Convert.ToString).ToList();
            return row.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(a => a.GetIndexParameters().Length == 0).Select(a => a.Name).ToList();
        }

        private static object Cell(object row, string column)
        {
            if (row is IDictionary dictionary) return dictionary[column];
            return row.GetType().GetProperty(column)?.GetValue(row);
        }
    }

    public class ReportDataSource
    {
        public ReportDataSource(string name, object dataSourceValue)
        {
            Name = name;
            Value = dataSourceValue;
        }

        public string Name { get; }
        public object Value { get; }
    }

    public class ReportDataSourceCollection : Collection<ReportDataSource>
    {
    }

    public class ReportParameter
    {
        public ReportParameter(string name, string value)
        {
            Name = name;
            Values.Add(value);
        }

        public string Name { get; }
        public List<string> Values { get; } = new List<string>();
    }

    public class ReportParameterCollection : Collection<ReportParameter>
    {
    }

    public class Warning
    {
    }
}
