/*
 * Holds everything one embedded chart token carries. ChartTokenHelper serializes the whole object,
 * so every property, defaults included, travels in the signed payload.
 */
using System;

namespace WelveRio.Models.DataControllerModels
{
    // An embedded chart: the saved query it runs, how it is drawn, and until when its token is valid
    // (EmbeddedChartController.GenerateToken; defaults are that action's).
    public class ChartConfig
    {
        public string QueryName { get; set; }
        // "name:type:value,name:type:value"
        public string Parameters { get; set; }
        public string ChartType { get; set; }
        public string LabelColumn { get; set; }
        public string DataColumn { get; set; }
        public string Title { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        /// <summary>
        /// Json.NET writes property names as declared, so the JSON keys keep this lower-case form,
        /// such as chartColors.
        /// </summary>
        public string chartColors { get; set; }
        public bool customizeColor { get; set; }
        /// <summary>
        /// These initial values apply under new, and also when Json.NET deserializes JSON that
        /// lacks the property. A property present in the JSON overrides them.
        /// </summary>
        public int chartHeight { get; set; } = 400;
        public bool showToolbar { get; set; } = true;
        public bool showDataLabels { get; set; }
        public bool showGrid { get; set; } = true;
        public string barOrientation { get; set; } = "vertical";
        public int strokeWidth { get; set; } = 2;
        public string strokeCurve { get; set; } = "smooth";
        public string legendPosition { get; set; } = "top";
        public int animationSpeed { get; set; } = 800;
        public int barColumnWidth { get; set; } = 55;
        public bool enableZoom { get; set; } = true;
        public bool enableAnimations { get; set; } = true;
        public bool showLegend { get; set; } = true;
    }
}
