using WelveRio.Auth;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using Microsoft.AspNet.Identity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

namespace WelveRio.Controllers
{
    /// <summary>
    /// Controller for handling embedded chart requests and generating EQQ-embeddable charts.
    /// Provides endpoints for both chart data retrieval and embedding code generation.
    /// </summary>
    [RoutePrefix("api/v1/EmbeddedChart")]
    public class EmbeddedChartController : ApiController
    {
        /// <summary>
        /// Both render actions use this repository to execute the named query.
        /// </summary>
        private readonly IJsonBuilderRepository _repository;
        /// <summary>
        /// Both render actions write their audit entry through this service after the HTML is
        /// built.
        /// </summary>
        private readonly IAuditLoggerService _auditService;
        /// <summary>
        /// This wrapper is used here only to obtain the client IP address for audit entries.
        /// </summary>
        private readonly ILicenseHelperWrapper _licenseHelperWrapper;

        /// <summary>
        /// Initializes a new instance of the EmbeddedChartController with required dependencies.
        /// </summary>
        /// <param name="repository">Repository resolving factory for data access operations</param>
        /// <param name="auditService">Service for logging user activities and chart access for compliance and monitoring</param>
        /// <param name="licenseHelperWrapper">Wrapper service for license validation and feature access control</param>
        /// <remarks>
        /// The controller uses dependency injection to resolve:
        /// - IJsonBuilderRepository for executing queries and retrieving chart data
        /// </remarks>
        public EmbeddedChartController(IRepositoryResolveFactory repository,
         IAuditLoggerService auditService,
         ILicenseHelperWrapper licenseHelperWrapper)
        {
            // Only the JsonBuilder repository is kept. The factory itself is not stored, so it is
            // resolved once per controller instance.
            _repository = repository.ResolveJsonBuilderRepository();
            _auditService = auditService;
            _licenseHelperWrapper = licenseHelperWrapper;
        }

        /// <summary>
        /// Generates an encoded chart token from chart configuration parameters.
        /// The returned encoded string contains all chart configuration in a compact format.
        /// </summary>
        /// <param name="queryName">JsonBuilder query name to execute</param>
        /// <param name="parameters">Query parameters in format: "name:type:value,name:type:value"</param>
        /// <param name="chartType">Chart type (line, bar, pie, area, etc.)</param>
        /// <param name="labelColumn">Column name containing chart labels/categories</param>
        /// <param name="dataColumn">Column name containing chart data values</param>
        /// <param name="title">Chart title to display</param>
        /// <param name="expirationDays">Days until encoded token expires (default: 30)</param>
        /// <param name="chartColors">(Optional) Custom colors for chart series in options tab</param>
        /// <param name="customizeColor">(Optional) Flag to enable custom colors in chart</param>
        /// <param name="chartHeight">(Optional) Height of the chart in pixels (default: 400)</param>
        /// <param name="showToolbar">(Optional) Whether to show chart toolbar/menu (default: true)</param>
        /// <param name="showDataLabels">(Optional) Whether to show data values on chart (default: false)</param>
        /// <param name="showGrid">(Optional) Whether to show grid lines (default: true)</param>
        /// <param name="barOrientation">(Optional) Bar chart direction: vertical or horizontal (default: vertical)</param>
        /// <param name="strokeWidth">(Optional) Line thickness for line/area charts (default: 2)</param>
        /// <param name="strokeCurve">(Optional) Line curve type: smooth, straight, or stepline (default: smooth)</param>
        /// <param name="legendPosition">(Optional) Legend position: top, bottom, left, right (default: top)</param>
        /// <param name="animationSpeed">(Optional) Animation duration in milliseconds (default: 800)</param>
        /// <param name="barColumnWidth">(Optional) Width of bar columns in percent (default: 55)</param>
        /// <param name="enableZoom">(Optional) Enable zoom/pan functionality (default: true)</param>
        /// <param name="enableAnimations">(Optional) Enable chart animations on load (default: true)</param>
        /// <param name="showLegend">(Optional) Show chart legend (default: true)</param>
        /// <returns>Token response containing the encoded chart configuration string</returns>
        /// <remarks>
        /// This method:
        /// 1. Takes individual chart parameters and serializes them into a ChartConfig object
        /// 2. Encodes the configuration into a compact string
        /// 3. Returns the encoded string that can be used with RenderByToken endpoint
        /// 
        /// The encoded token provides several benefits:
        /// - Compact representation of complex chart configurations
        /// - Expiration support to prevent old links
        /// - No need for websites to manage complex chart configurations
        /// </remarks>
        [HttpGet]
        [Route("GenerateToken")]
        [Authorize]
        public IHttpActionResult GenerateToken(
            string queryName,
            string parameters,
            string chartType,
            string labelColumn,
            string dataColumn,
            string title,
            int? expirationDays = 30,
            string chartColors = null,
            bool customizeColor = false,
            int chartHeight = 400,
            bool showToolbar = true,
            bool showDataLabels = false,
            bool showGrid = true,
            string barOrientation = "vertical",
            int strokeWidth = 2,
            string strokeCurve = "smooth",  
            string legendPosition = "top",
            int animationSpeed = 800,
            int barColumnWidth = 55,
            bool enableZoom = true,
            bool enableAnimations = true,
            bool showLegend = true)
        {
            // The expiration date is computed from the call time in UTC. Passing expirationDays
            // explicitly empty gives 3650 days instead of the default 30. Any exception from
            // building or encoding the config becomes a 400 response below.
            try
            {
                // Get the actual username using Microsoft Identity

                var userName = User.Identity.Name;

                // Create chart config object
                var chartConfig = new ChartConfig
                {
                    QueryName = queryName,
                    Parameters = parameters,
                    ChartType = chartType,
                    LabelColumn = labelColumn,
                    DataColumn = dataColumn,
                    Title = title,
                    CreatedBy = userName,
                    CreatedDate = DateTime.UtcNow,
                    ExpirationDate = DateTime.UtcNow.AddDays(expirationDays ?? 3650),
                    chartColors = chartColors,
                    customizeColor = customizeColor,
                    // Add all new chart customization properties
                    chartHeight = chartHeight,
                    showToolbar = showToolbar,
                    showDataLabels = showDataLabels,
                    showGrid = showGrid,
                    barOrientation = barOrientation,
                    strokeWidth = strokeWidth,
                    strokeCurve = strokeCurve,
                    legendPosition = legendPosition,
                    animationSpeed = animationSpeed,
                    barColumnWidth = barColumnWidth,
                    enableZoom = enableZoom,
                    enableAnimations = enableAnimations,
                    showLegend = showLegend
                };

                // Generate encoded token from chart config
                var encodedToken = ChartTokenHelper.EncodeChartConfig(chartConfig);

                // The token is returned inside a JSON object under "token". This is the string
                // RenderByToken expects.
                return Ok(new { token = encodedToken });

            }
            catch (Exception ex)
            {
                // The exception message is passed back to the caller verbatim.
                return BadRequest($"Error generating token: {ex.Message}");
            }
        }

        /// <summary>
        /// Renders a chart using an encoded token. Decodes the token and renders the chart.
        /// </summary>
        /// <param name="token">Encoded chart token</param>
        /// <param name="cancellation">Cancellation token</param>
        /// <returns>HTTP response containing rendered chart HTML</returns>
        /// <remarks>
        /// This method:
        /// 1. Receives an encoded token
        /// 2. Decodes the token
        /// 3. Validates the token hasn't expired
        /// 4. Executes the query stored in the token and renders the chart
        /// </remarks>
        [HttpGet]
        [Route("RenderByToken")]
        [System.Web.Http.AllowAnonymous]
        public async Task<HttpResponseMessage> RenderByToken(string token, CancellationToken cancellation)
        {
            // This action allows anonymous callers. GetUserId may therefore be null, and that null
            // goes to the audit log as is. The repository call substitutes "anonymous" for it.
            try
            {
                // Get the current user's id using Microsoft Identity
                var userId = User.Identity.GetUserId();

                // Decode the token - all configuration is contained within
                var chartConfig = ChartTokenHelper.DecodeChartConfig(token);

                // Check if we've been provided a valid token that isn't expired
                if (chartConfig.ExpirationDate < DateTime.UtcNow)
                {
                    // Only a date strictly earlier than now is rejected. A token generated with
                    // expirationDays of 0 expires as soon as any time has passed.
                    return Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Chart token has expired");
                }

                // build the request model
                var requestmodel = new GraphBuilderRequestModel
                {
                    QueryName = chartConfig.QueryName,
                    // Parse parameters from the decoded token
                    Parameters = ParseParameters(chartConfig.Parameters),
                };

                // Execute the query using injected repository
                var queryResults = await _repository.ExecuteQuery(requestmodel, User.Identity.GetUserId() ?? "anonymous", "1000", null, "0", cancellation);

                // Generate the chart HTML 
                var result = GenerateChartHtml(queryResults, chartConfig);

                // Return the HTML content
                var response = new HttpResponseMessage(HttpStatusCode.OK);
                // StringContent encodes the body as UTF-8. Replacing the content type on the next
                // line drops the charset parameter, so the page relies on its own meta charset
                // tag.
                response.Content = new StringContent(result);
                // Without this header, the body would be served as text/plain and the browser
                // would not render the chart.
                response.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/html");

                // Log the embedded query execution for audit purposes
                await _auditService.LogQueryExecutionAsync(userId, null, 
                requestmodel.QueryName ?? "Unknown", queryResults.TotalItems.Value, _licenseHelperWrapper.GetClientIPAddress(),
                requestmodel.Parameters);

                // The audit call is awaited before this return. An audit failure therefore
                // replaces the chart with the 400 response from the catch block.
                return response;
            }
            catch (Exception ex)
            {
                // Every failure in this action reaches this response with its message appended,
                // including failures from the query, HTML generation or audit logging. The text
                // says "Invalid chart token" even when the token decoded fine.
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, $"Invalid chart token: {ex.Message}");
            }
        }

        /// <summary>
        /// Renders a chart using query parameters. Executes a JsonBuilder query and renders it.
        /// </summary>
        /// <param name="queryName">Name of the JsonBuilder query to execute</param>
        /// <param name="parameters">Query parameters in format: "name:type:value,name:type:value"</param>
        /// <param name="chartType">Chart type (line, bar, pie, area, scatter, doughnut, radar, polarArea, radialBar, heatmap, treemap, boxPlot)</param>
        /// <param name="labelColumn">Column name containing chart labels</param>
        /// <param name="dataColumn">Column name containing chart data values</param>
        /// <param name="title">Chart title</param>
        /// <param name="cancellation">Cancellation token</param>
        /// <returns>HTTP response containing rendered chart HTML</returns>
        /// <remarks>
        /// This method:
        /// 1. Executes the specified JsonBuilder query with provided parameters
        /// 2. Converts query results to chart-ready format using specified columns
        /// 3. Generates complete HTML with ApexCharts library for chart visualization
        /// 4. Includes created by information and powered by watermark
        /// 5. Logs the query execution for audit purposes
        /// 
        /// The generated HTML includes:
        /// - ApexCharts CDN integration
        /// - Chart configuration based on specified options
        /// - Chart and title display with watermarking
        /// </remarks>
        [HttpGet]
        [Route("Render")]
        public async Task<HttpResponseMessage> RenderChart(
            string queryName,
            string parameters,
            string chartType,
            string labelColumn,
            string dataColumn,
            string title,
            CancellationToken cancellation)
        {

            // The temporary config sets no customization members and no expiration date. The chart
            // options take whatever ChartConfig initializes them to, not the defaults listed on
            // GenerateToken, and nothing here is checked for expiry.
            try
            {
                // Get the current user's id using Microsoft Identity
                var userId = User.Identity.GetUserId();

                // Create temporary chart config for display purposes
                var tempConfig = new ChartConfig
                {
                    QueryName = queryName,
                    ChartType = chartType,
                    LabelColumn = labelColumn,
                    DataColumn = dataColumn,
                    Title = title,
                    CreatedBy = User.Identity.Name ?? "anonymous"
                };

                // Build the request model and parse parameters
                var requestmodel = new GraphBuilderRequestModel
                {
                    QueryName = queryName,
                    Parameters = ParseParameters(parameters)
                };

                // Execute the query using repository
                var queryResults = await _repository.ExecuteQuery(requestmodel, User.Identity.GetUserId() ?? "anonymous", "1000", null, "0", cancellation);

                // Build chart HTML
                var result = GenerateChartHtml(queryResults, tempConfig);

                // Return the HTML content
                var response = new HttpResponseMessage(HttpStatusCode.OK);
                // As in RenderByToken, the body is UTF-8, and the header below drops the charset
                // in favour of the page's meta tag.
                response.Content = new StringContent(result);
                response.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/html");

                // Log the embedded query execution for audit purposes
                await _auditService.LogQueryExecutionAsync(userId, null, requestmodel.QueryName ?? "Unknown", queryResults.TotalItems.Value, _licenseHelperWrapper.GetClientIPAddress(),
                     requestmodel.Parameters);

                // The audit call has already been awaited here, so an audit failure turns a
                // rendered chart into a 400 response.
                return response;
            }
            catch (Exception ex)
            {
                // The raw exception message is returned to the caller without a prefix.
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// Parses query parameters from string format to EQQParameter list.
        /// </summary>
        /// <param name="parameters">Parameters string in format: "name:type:value,name:type:value"</param>
        /// <returns>List of EQQParameter objects</returns>
        /// <remarks>
        /// Entries that do not consist of exactly three colon-separated parts are skipped.
        /// </remarks>
        private List<EQQParameter> ParseParameters(string parameters)
        {
            var result = new List<EQQParameter>();
            // A null or empty string yields an empty list, never null.
            if (!string.IsNullOrEmpty(parameters))
            {
                // Entries are not trimmed. In "a:int:1, b:int:2", the second parameter name keeps
                // its leading space.
                var parts = parameters.Split(',');
                foreach (var part in parts)
                {
                    // Values cannot contain a colon or a comma. "a:string:x:y" splits into four
                    // parts and is dropped by the check below. A trailing comma produces an empty
                    // entry, which is dropped the same way.
                    var components = part.Split(':');
                    // Entries with fewer or more than three parts are skipped silently, with no
                    // error.
                    if (components.Length == 3)
                    {
                        // The data type and value are passed through as strings. This method
                        // performs no conversion or validation.
                        result.Add(new EQQParameter
                        {
                            ParameterName = components[0],
                            DataType = components[1],
                            Value = components[2]
                        });
                    }
                }
            }
            // The list keeps input order, and duplicate names are kept as separate entries.
            return result;
        }

        /// <summary>
        /// Generates complete HTML with ApexCharts for chart visualization.
        /// </summary>
        /// <param name="queryData">Query results containing chart data</param>
        /// <param name="config">Chart configuration settings</param>
        /// <returns>Complete HTML string for chart rendering</returns>
        /// <remarks>
        /// The generated HTML includes:
        /// - ApexCharts CDN integration
        /// - Chart configuration based on specified chart type and colors
        /// - Chart and title display with watermark
        /// - Convert server-side data to JavaScript format
        /// - Handle different chart types (line, bar, pie, area, scatter)
        /// </remarks>
        private string GenerateChartHtml(JSONReponseViewModel queryData, ChartConfig config)
        {
            // Convert C# data to ApexCharts format

            var rawData = queryData.Items.Select(item => new

            {
                label = item[config.LabelColumn],   // Get label value (e.g., "Sales", "Marketing")
                data = item[config.DataColumn]      // Get data value (e.g., 450282, 4746752)
            }).ToList();

            // Handle custom colors if enabled
            var usingCustomColors = config.customizeColor && !string.IsNullOrEmpty(config.chartColors);

            // Chart type conversion for ApexCharts compatibility
            var resultType = config.ChartType;
            // This mapping must happen before the script is built, because the client-side branch
            // only matches 'donut'. A "doughnut" left unmapped would fall through to the generic
            // config with no series.
            if (config.ChartType == "doughnut")
                resultType = "donut"; // ApexCharts uses "donut" not "doughnut"

            // Default colors array for charts
            string[] defaultColors = new string[]
            {
                "#008FFB", "#00E396", "#FEB019", "#FF4560", "#775DD0", "#546E7A", "#26a69a", "#D10CE8",
                "#F86624", "#EA5545", "#3F51B5", "#03A9F4", "#4CAF50", "#F9CE1D", "#FF9800", "#33B2DF",
                "#546E7A", "#D4526E", "#13D8AA", "#A5978B"
            };
            
            // Set colors to use
            string colorsToUse = usingCustomColors ? JsonConvert.SerializeObject(JsonConvert.DeserializeObject(config.chartColors), new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml }) : JsonConvert.SerializeObject(defaultColors);
            
            return $@"
<!DOCTYPE html>
<html>
<head>
    <meta charset='utf-8'>
    <meta name='viewport' content='width=device-width, initial-scale=1'>
    <title>{WebUtility.HtmlEncode(config.Title)}</title>
    <script src='https://cdn.jsdelivr.net/npm/apexcharts'></script>
    <style>
        body {{ margin: 0; padding: 0; font-family: Arial, sans-serif; }}
        .chart-container {{ width: 100%; height: 100vh; display: flex; flex-direction: column; justify-content: center; overflow: hidden; }}
        .chart-title {{ text-align: center; padding: 10px; font-size: 18px; font-weight: bold; }}
        .watermark {{ margin: auto; text-align: right; bottom: 0px; right: 10px; font-size: 12px; color: #999; }}
        .chart-result {{ position: relative; overflow: hidden; width: 100% !important; height: 100% !important; }}
        .chart-box {{ position: relative; margin-left: auto; margin-right: auto; width: 94%; max-width: 94% !important; max-height: 94% !important; }}
    </style>
</head>
<body>
    <div class='chart-container'>
        <div class='chart-title'>{WebUtility.HtmlEncode(config.Title)}</div>
        <div class='chart-box'>
            <div class='chart-result' id='chart'></div>
            <div class='watermark'>Created by {WebUtility.HtmlEncode(config.CreatedBy)} | Powered by {"Quick Query Web App"}</div>
        </div>
    </div>
    <script>
        // Convert server-side data to JavaScript
        const filteredData = {JsonConvert.SerializeObject(rawData, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml })};
        const chartType = '{HttpUtility.JavaScriptStringEncode(resultType)}';
        
        // Extract labels and data from the query results
        const labels = filteredData.map(item => item['label']);
        const data = filteredData.map(item => item['data']);
        const colors = {colorsToUse};
        
        // User's customization options
        const chartHeight = {config.chartHeight};
        const showToolbar = {config.showToolbar.ToString().ToLower()};
        const showDataLabels = {config.showDataLabels.ToString().ToLower()};
        const showGrid = {config.showGrid.ToString().ToLower()};
        const barOrientation = '{HttpUtility.JavaScriptStringEncode(config.barOrientation)}';
        const strokeWidth = {config.strokeWidth};
        const strokeCurve = '{HttpUtility.JavaScriptStringEncode(config.strokeCurve)}';
        const legendPosition = '{HttpUtility.JavaScriptStringEncode(config.legendPosition)}';
        const animationSpeed = {config.animationSpeed};
        const barColumnWidth = '{config.barColumnWidth}%';
        const enableZoom = {config.enableZoom.ToString().ToLower()};
        const enableAnimations = {config.enableAnimations.ToString().ToLower()};
        const showLegend = {config.showLegend.ToString().ToLower()};
        
        // Create ApexCharts configuration based on chart type
        let chartConfig = {{
            chart: {{
                type: chartType || 'bar',
                height: chartHeight,
                toolbar: {{
                    show: showToolbar,
                    tools: {{
                        download: showToolbar,
                        selection: enableZoom,
                        zoom: enableZoom,
                        zoomin: enableZoom,
                        zoomout: enableZoom,
                        pan: enableZoom,
                        reset: enableZoom
                    }}
                }},
                animations: {{
                    enabled: enableAnimations,
                    easing: 'easeinout',
                    speed: animationSpeed
                }},
                background: 'transparent'
            }},
            colors: colors,
            dataLabels: {{
                enabled: showDataLabels
            }},
            grid: {{
                show: showGrid
            }},
            legend: {{
                show: chartType === 'bar' ? false : showLegend,
                position: legendPosition
            }},
            fill: {{
                colors: colors
            }}
        }};
        
        // Chart type specific configurations
        if (chartType === 'bar') {{
            chartConfig.series = [{{
                name: '{HttpUtility.JavaScriptStringEncode(config.DataColumn)}',
                data: data
            }}];
            chartConfig.xaxis = {{ categories: labels }};
            chartConfig.plotOptions = {{
                bar: {{
                    distributed: true,
                    columnWidth: barColumnWidth,
                    horizontal: barOrientation === 'horizontal'
                }}
            }};
        }} else if (chartType === 'line' || chartType === 'area') {{
            chartConfig.series = [{{
                name: '{HttpUtility.JavaScriptStringEncode(config.DataColumn)}',
                data: data
            }}];
            chartConfig.xaxis = {{ categories: labels }};
            chartConfig.stroke = {{
                curve: strokeCurve,
                width: strokeWidth
            }};
            chartConfig.markers = {{ size: 4 }};
            if (chartType === 'area') {{
                chartConfig.fill = {{
                    type: 'gradient',
                    gradient: {{
                        shadeIntensity: 1,
                        opacityFrom: 0.7,
                        opacityTo: 0.3,
                        stops: [0, 90, 100]
                    }}
                }};
            }}
        }} else if (chartType === 'scatter') {{
            chartConfig.series = [{{
                name: '{HttpUtility.JavaScriptStringEncode(config.DataColumn)}',
                data: data.map((val, idx) => [idx + 1, val])
            }}];
            chartConfig.xaxis = {{ type: 'numeric' }};
            chartConfig.markers = {{ size: 6 }};
        }} else if (chartType === 'pie' || chartType === 'donut') {{
            chartConfig.series = data;
            chartConfig.labels = labels;
            chartConfig.chart.type = chartType;
            chartConfig.legend.show = true;
        }} else if (chartType === 'radar') {{
            chartConfig.series = [{{
                name: '{HttpUtility.JavaScriptStringEncode(config.DataColumn)}',
                data: data
            }}];
            chartConfig.xaxis = {{ categories: labels }};
            chartConfig.yaxis = {{ show: false }};
            chartConfig.plotOptions = {{
                radar: {{
                    polygons: {{
                        strokeColors: '#e8e8e8',
                        connectorColors: '#e8e8e8'
                    }}
                }}
            }};
            chartConfig.markers = {{ size: 4 }};
        }} else if (chartType === 'polarArea') {{
            chartConfig.series = data;
            chartConfig.labels = labels;
            chartConfig.chart.type = 'polarArea';
            chartConfig.legend.show = true;
            chartConfig.stroke = {{ colors: ['#fff'] }};
            chartConfig.fill = {{ opacity: 0.8 }};
        }} else if (chartType === 'radialBar') {{
            // Calculate percentages for radial bar
            const maxValue = Math.max(...data);
            const percentages = data.map(val => Math.round((val / maxValue) * 100));
            
            chartConfig.series = percentages;
            chartConfig.labels = labels;
            chartConfig.chart.type = 'radialBar';
            chartConfig.plotOptions = {{
                radialBar: {{
                    dataLabels: {{
                        name: {{ 
                            show: true,
                            fontSize: '16px'
                        }},
                        value: {{ 
                            show: true,
                            fontSize: '14px'
                        }},
                        total: {{
                            show: percentages.length > 1,
                            label: 'Total',
                            formatter: function(w) {{
                                const total = w.config.series.reduce((a, b) => a + b, 0);
                                return Math.round(total / w.config.series.length) + '%';
                            }}
                        }}
                    }}
                }}
            }};
        }} else if (chartType === 'heatmap') {{
            // For heatmap, create series from data
            chartConfig.series = [{{
                name: '{HttpUtility.JavaScriptStringEncode(config.DataColumn)}',
                data: labels.map((label, idx) => ({{ x: label, y: data[idx] }}))
            }}];
            chartConfig.chart.type = 'heatmap';
            chartConfig.dataLabels = {{ enabled: true }};
            chartConfig.plotOptions = {{
                heatmap: {{
                    colorScale: {{
                        ranges: [
                            {{ from: 0, to: 25, color: '#00A100', name: 'Low' }},
                            {{ from: 26, to: 50, color: '#128FD9', name: 'Medium' }},
                            {{ from: 51, to: 75, color: '#FFB200', name: 'High' }},
                            {{ from: 76, to: 100, color: '#FF0000', name: 'Extreme' }}
                        ]
                    }}
                }}
            }};
        }} else if (chartType === 'treemap') {{
            chartConfig.series = [{{
                data: labels.map((label, idx) => ({{ x: label, y: data[idx] }}))
            }}];
            chartConfig.chart.type = 'treemap';
            chartConfig.legend.show = false;
            chartConfig.plotOptions = {{
                treemap: {{
                    distributed: true,      // Each rectangle different color
                    enableShades: false     // No color shading
                }}
            }};
        }} else if (chartType === 'boxPlot') {{
            // Box plot needs special data format [min, q1, median, q3, max]
            chartConfig.series = [{{
                name: '{HttpUtility.JavaScriptStringEncode(config.DataColumn)}',
                type: 'boxPlot',
                data: labels.map((label, idx) => ({{ 
                    x: label, 
                    y: [data[idx] * 0.5, data[idx] * 0.75, data[idx], data[idx] * 1.25, data[idx] * 1.5]
                }}))
            }}];
            chartConfig.chart.type = 'boxPlot';
            chartConfig.plotOptions = {{
                boxPlot: {{
                    colors: {{
                        upper: colors[0] || '#008FFB',
                        lower: colors[1] || '#00E396'
                    }}
                }}
            }};
        }}
                
        // Create the chart
        const chart = new ApexCharts(document.getElementById('chart'), chartConfig);
        chart.render();
    </script>
</body>
</html>";
        }
    }
}
