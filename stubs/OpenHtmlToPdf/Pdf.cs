// Stand-in for OpenHtmlToPdf (Pdf.From(html).With...().Content()), which drives the native wkhtmltopdf renderer.
// This one lays the HTML's text out as lines (a table row a line, cells split by " | ") on PDF pages in Helvetica,
// with the header.left/header.center/footer.right settings and their font sizes ([page] and [topage] in them are replaced),
// and the "orientation" global setting; it writes the PDF itself.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace OpenHtmlToPdf
{
    public static class Pdf
    {
        public static HtmlToPdfDocument From(string html)
        {
            return new HtmlToPdfDocument(html);
        }
    }

    public class HtmlToPdfDocument
    {
        private readonly string _html;
        private readonly Dictionary<string, string> _globalSettings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _objectSettings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private string _title;

        internal HtmlToPdfDocument(string html)
        {
            _html = html ?? string.Empty;
        }

        public HtmlToPdfDocument WithGlobalSetting(string key, string value)
        {
            _globalSettings[key] = value;
            return this;
        }

        public HtmlToPdfDocument WithObjectSetting(string key, string value)
        {
            _objectSettings[key] = value;
            return this;
        }

        public HtmlToPdfDocument WithTitle(string title)
        {
            _title = title;
            return this;
        }

        public byte[] Content()
        {
            bool landscape = _globalSettings.TryGetValue("orientation", out string orientation) && orientation.Equals("Landscape", StringComparison.OrdinalIgnoreCase);
            // Pages are always A4 in points, 595 by 842, swapped for Landscape; wkhtmltopdf's
            // size.paperSize and margin settings and the header.right, footer.left and
            // footer.center object settings have no effect here.
            var writer = new TextPdfWriter(landscape ? 842 : 595, landscape ? 595 : 842, _title)
            {
                HeaderLeft = Setting("header.left"),
                HeaderCenter = Setting("header.center"),
                FooterRight = Setting("footer.right"),
                HeaderFontSize = SettingNumber("header.fontSize", 9),
                FooterFontSize = SettingNumber("footer.fontSize", 9)
            };
            return writer.Write(HtmlToLines(_html));
        }

        private string Setting(string key)
        {
            return _objectSettings.TryGetValue(key, out string value) ? value : null;
        }

        private double SettingNumber(string key, double fallback)
        {
            return double.TryParse(Setting(key), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : fallback;
        }

        /// <summary>The text of the HTML body: a line per row, paragraph or break; table cells joined by " | ".</summary>
        private static List<string> HtmlToLines(string html)
        {
            string text = Regex.Replace(html, @"<(head|style|script)\b.*?</\1\s*>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, @"\s+", " ");
            text = Regex.Replace(text, @"</t[dh]\s*>\s*<t[dh]\b[^>]*>", " | ", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<(br|/tr|/p|/div|/h\d|/li|/title)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]+>", string.Empty);
            return text.Split('\n').Select(a => WebUtility.HtmlDecode(a).Trim()).Where(a => a.Length > 0).ToList();
        }
    }

    /// <summary>Writes lines of text on pages of a PDF (PDF 1.4, standard Helvetica font, WinAnsi encoding).</summary>
    internal class TextPdfWriter
    {
        private const double FontSize = 8, LineHeight = 10, Margin = 36;
        private readonly double _width, _height;
        private readonly string _title;

        public string HeaderLeft, HeaderCenter, FooterRight;
        public double HeaderFontSize = 9, FooterFontSize = 9;

        public TextPdfWriter(double width, double height, string title)
        {
            _width = width;
            _height = height;
            _title = title;
        }

        public byte[] Write(List<string> lines)
        {
            // Lines are cut at a fixed count of characters, each taken as half the font size wide,
            // even inside a word. Portrait gives (595 - 72) / 4 = 130 characters a line and (842 -
            // 72 - 20) / 10 = 75 lines a page, while wkhtmltopdf wraps at words by real glyph
            // widths.
            int maxChars = (int)((_width - 2 * Margin) / (FontSize * 0.5));
            List<string> wrapped = lines.SelectMany(a => Wrap(a, maxChars)).ToList();
            int linesPerPage = (int)((_height - 2 * Margin - 2 * LineHeight) / LineHeight);
            List<List<string>> pages = new List<List<string>>();
            for (int i = 0; i < wrapped.Count || pages.Count == 0; i += linesPerPage)
            {
                pages.Add(wrapped.Skip(i).Take(linesPerPage).ToList());
            }

            var objects = new List<string>();
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objects.Add(null); // pages, filled below
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
            var pageIds = new List<int>();
            for (int p = 0; p < pages.Count; p++)
            {
                string content = PageContent(pages[p], p + 1, pages.Count);
                objects.Add("<< /Length " + Latin1(content).Length + " >>\nstream\n" + content + "\nendstream");
                int contentId = objects.Count;
                objects.Add(string.Format(CultureInfo.InvariantCulture, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0} {1}] /Resources << /Font << /F1 3 0 R >> >> /Contents {2} 0 R >>", _width, _height, contentId));
                pageIds.Add(objects.Count);
            }
            objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", pageIds.Select(a => a + " 0 R")) + "] /Count " + pageIds.Count + " >>";
            objects.Add("<< /Title " + PdfString(_title ?? string.Empty) + " /Producer (OpenHtmlToPdf stand-in) >>");

            using (var stream = new MemoryStream())
            {
                var offsets = new List<long>();
                Append(stream, "%PDF-1.4\n");
                for (int i = 0; i < objects.Count; i++)
                {
                    offsets.Add(stream.Length);
                    Append(stream, (i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
                }
                long xref = stream.Length;
                var trailer = new StringBuilder("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
                foreach (long offset in offsets)
                {
                    trailer.Append(offset.ToString("D10")).Append(" 00000 n \n");
                }
                trailer.Append("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R /Info " + objects.Count + " 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
                Append(stream, trailer.ToString());
                return stream.ToArray();
            }
        }

        private string PageContent(List<string> lines, int page, int pageCount)
        {
            var content = new StringBuilder();
            // Only [page] and [topage] are replaced; other wkhtmltopdf variables such as [date] or
            // [title] stay as written.
            Func<string, string> pageText = a => a?.Replace("[page]", page.ToString()).Replace("[topage]", pageCount.ToString());
            PlaceLine(content, pageText(HeaderLeft), pageText(HeaderCenter), null, _height - Margin + LineHeight, HeaderFontSize);
            PlaceLine(content, null, null, pageText(FooterRight), Margin - LineHeight, FooterFontSize);
            double y = _height - Margin - LineHeight;
            foreach (string line in lines)
            {
                Text(content, line, Margin, y, FontSize);
                y -= LineHeight;
            }
            return content.ToString();
        }

        private void PlaceLine(StringBuilder content, string left, string center, string right, double y, double size)
        {
            if (!string.IsNullOrEmpty(left)) Text(content, left, Margin, y, size);
            if (!string.IsNullOrEmpty(center)) Text(content, center, (_width - center.Length * size * 0.5) / 2, y, size);
            if (!string.IsNullOrEmpty(right)) Text(content, right, _width - Margin - right.Length * size * 0.5, y, size);
        }

        private static void Text(StringBuilder content, string text, double x, double y, double size)
        {
            content.AppendFormat(CultureInfo.InvariantCulture, "BT /F1 {0} Tf {1:0.##} {2:0.##} Td {3} Tj ET\n", size, x, y, PdfString(text));
        }

        private static IEnumerable<string> Wrap(string line, int maxChars)
        {
            for (int i = 0; i < line.Length; i += maxChars)
            {
                yield return line.Substring(i, Math.Min(maxChars, line.Length - i));
            }
        }

        /// <summary>
        /// Characters past 255 become '?' and control characters, tabs included, become spaces, so
        /// text that wkhtmltopdf would render in Unicode is lost here.
        /// </summary>
        private static string PdfString(string text)
        {
            var result = new StringBuilder("(");
            foreach (char c in text)
            {
                if (c == '(' || c == ')' || c == '\\') result.Append('\\').Append(c);
                else if (c < 32) result.Append(' ');
                else result.Append(c <= 255 ? c : '?');
            }
            return result.Append(')').ToString();
        }

        private static byte[] Latin1(string text)
        {
            return Encoding.GetEncoding("ISO-8859-1").GetBytes(text);
        }

        private static void Append(Stream stream, string text)
        {
            byte[] bytes = Latin1(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
