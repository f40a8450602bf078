// Stand-in for Microsoft.Reporting.WinForms.LocalReport (not served): it records the report definition
// name, the data sets and the parameters it is given, and Render("PDF") writes them into a plain PDF
// (through PdfSharpCore): the report name, the parameters, then each data set as a table of its rows.
// Only the members the SOLRELIO report windows use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace Microsoft.Reporting.WinForms
{
    public class LocalReport : IDisposable
    {
        private readonly List<ReportParameter> parameters = new List<ReportParameter>();

        public LocalReport()
        {
            DataSources = new ReportDataSourceCollection();
        }

        /// <summary>
        /// Never raised in this stub; the real LocalReport raises it for each sub-report it
        /// processes.
        /// </summary>
        public event SubreportProcessingEventHandler SubreportProcessing;

        public ReportDataSourceCollection DataSources { get; private set; }

        /// <summary>
        /// Ignored in this stub, which draws no images; in the real LocalReport this property
        /// decides whether the report may load images from outside the report.
        /// </summary>
        public bool EnableExternalImages { get; set; }

        public string ReportEmbeddedResource { get; set; }

        public string ReportPath { get; set; }

        /// <summary>Sets a parameter; a parameter set again under the same name takes the new value.</summary>
        public void SetParameters(ReportParameter parameter)
        {
            int index = parameters.FindIndex(p => p.Name == parameter.Name);
            if (index >= 0)
                parameters[index] = parameter;
            else
                parameters.Add(parameter);
        }

        /// <summary>
        /// Only PDF is accepted here and deviceInfo is ignored, whereas the real LocalReport also
        /// renders formats such as Excel, Word and Image and applies the device settings given.
        /// </summary>
        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding, out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            if (!string.Equals(format, "PDF", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Rendering format " + format + " is not supported.");

            mimeType = "application/pdf";
            encoding = null;
            fileNameExtension = "pdf";
            streams = new string[0];
            warnings = new Warning[0];

            using (var document = new PdfDocument())
            using (var stream = new MemoryStream())
            {
                var writer = new PdfReportWriter(document);
                writer.Title(ReportName());
                if (parameters.Count > 0)
                {
                    writer.Heading("Parameters");
                    foreach (ReportParameter parameter in parameters)
                        writer.Table(null, new[] { new[] { parameter.Name, string.Join(", ", parameter.Values.Cast<string>()) } });
                }
                foreach (ReportDataSource source in DataSources)
                {
                    writer.Heading(source.Name);
                    WriteDataSet(writer, source.Value);
                }
                writer.Close();
                document.Save(stream, false);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Empty in this stub; the real method releases the sandboxed application domain that
        /// report expressions run in.
        /// </summary>
        public void ReleaseSandboxAppDomain()
        {
        }

        public void Dispose()
        {
            DataSources.Clear();
            parameters.Clear();
        }

        private string ReportName()
        {
            string name = !string.IsNullOrEmpty(ReportPath) ? ReportPath : ReportEmbeddedResource;
            // With neither ReportPath nor ReportEmbeddedResource set, this stub still renders
            // under the title Report, whereas the real LocalReport throws because no report
            // definition was specified.
            if (string.IsNullOrEmpty(name))
                return "Report";
            name = name.Split('\\', '/').Last();
            return name.EndsWith(".rdlc", StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - 5) : name;
        }

        /// <summary>Writes a data set (an enumerable of rows, or a DataTable) as a table of its fields.</summary>
        private static void WriteDataSet(PdfReportWriter writer, object value)
        {
            var table = value as System.Data.DataTable;
            if (table != null)
            {
                writer.Table(table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName).ToArray(),
                    table.Rows.Cast<System.Data.DataRow>().Select(r => r.ItemArray.Select(Text).ToArray()));
                return;
            }
            var rows = value is IEnumerable && !(value is string) ? ((IEnumerable)value).Cast<object>().ToList() : new List<object> { value };
            rows.RemoveAll(r => r == null);
            if (rows.Count == 0)
                return;
            PropertyInfo[] fields = rows[0].GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0).ToArray();
            if (fields.Length == 0 || rows[0] is string || rows[0].GetType().IsPrimitive)
            {
                writer.Table(null, rows.Select(r => new[] { Text(r) }));
                return;
            }
            writer.Table(fields.Select(f => f.Name).ToArray(),
                rows.Select(r => fields.Select(f => Text(f.DeclaringType.IsInstanceOfType(r) ? f.GetValue(r, null) : null)).ToArray()));
        }

        private static string Text(object value)
        {
            return value == null || value is DBNull ? string.Empty : Convert.ToString(value);
        }

        /// <summary>Lays text out top to bottom on A4 pages, starting a new page when one is full.</summary>
        private class PdfReportWriter
        {
            private const double Margin = 40;
            private readonly PdfDocument document;
            private readonly XFont titleFont = new XFont(FontFamilyName, 16, XFontStyle.Bold);
            private readonly XFont headingFont = new XFont(FontFamilyName, 11, XFontStyle.Bold);
            private readonly XFont textFont = new XFont(FontFamilyName, 9, XFontStyle.Regular);
            private readonly XFont headerFont = new XFont(FontFamilyName, 9, XFontStyle.Bold);
            private PdfPage page;
            private XGraphics graphics;
            private double y;

            public PdfReportWriter(PdfDocument document)
            {
                this.document = document;
                NewPage();
            }

            private static string FontFamilyName
            {
                get { return Environment.OSVersion.Platform == PlatformID.Win32NT ? "Arial" : "DejaVu Sans"; }
            }

            private double Width { get { return page.Width.Point - 2 * Margin; } }

            public void Title(string text)
            {
                Line(text, titleFont, 8);
            }

            public void Heading(string text)
            {
                y += 6;
                Line(text, headingFont, 4);
            }

            /// <summary>Writes rows in equal columns, each cell wrapped to its column; an optional header row in bold.</summary>
            public void Table(string[] header, IEnumerable<string[]> rows)
            {
                if (header != null)
                    Row(header, headerFont);
                foreach (string[] row in rows)
                    Row(row, textFont);
            }

            public void Close()
            {
                graphics.Dispose();
            }

            private void Line(string text, XFont font, double after)
            {
                Row(new[] { text }, font);
                y += after;
            }

            private void Row(string[] cells, XFont font)
            {
                double columnWidth = Width / cells.Length;
                var wrapped = cells.Select(c => Wrap(c ?? string.Empty, font, columnWidth - 6)).ToList();
                int lines = Math.Max(1, wrapped.Max(w => w.Count));
                double lineHeight = font.GetHeight();
                if (y + lines * lineHeight > page.Height.Point - Margin)
                    NewPage();
                for (int c = 0; c < wrapped.Count; c++)
                    for (int l = 0; l < wrapped[c].Count; l++)
                        graphics.DrawString(wrapped[c][l], font, XBrushes.Black,
                            new XRect(Margin + c * columnWidth, y + l * lineHeight, columnWidth, lineHeight), XStringFormats.TopLeft);
                y += lines * lineHeight + 2;
            }

            private List<string> Wrap(string text, XFont font, double width)
            {
                var lines = new List<string>();
                foreach (string paragraph in text.Replace("\r", string.Empty).Split('\n'))
                {
                    string line = string.Empty;
                    foreach (string word in paragraph.Split(' '))
                    {
                        string candidate = line.Length == 0 ? word : line + " " + word;
                        if (line.Length > 0 && graphics.MeasureString(candidate, font).Width > width)
                        {
                            lines.Add(line);
                            line = word;
                        }
                        else
                        {
                            line = candidate;
                        }
                    }
                    lines.Add(line);
                }
                return lines;
            }

            private void NewPage()
            {
                if (graphics != null)
                    graphics.Dispose();
                page = document.AddPage();
                page.Size = PdfSharpCore.PageSize.A4;
                graphics = XGraphics.FromPdfPage(page);
                y = Margin;
            }
        }
    }
}
