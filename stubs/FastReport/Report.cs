// Stand-in for the FastReport report engine, not the engine itself: it lays out the Text
// attributes of an FRX template as lines of text, shows them in a plain preview window and
// writes them to a PDF through PdfSharpCore.
using FastReport.Export.Pdf;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;

namespace FastReport
{
    public class Report : IDisposable
    {
        private XDocument frx;
        private Dictionary<string, DataTable> tables = new Dictionary<string, DataTable>();
        private List<string> lines = new List<string>();

        public string ReportResourceString
        {
            get { return frx.ToString(); }
        }

        public void LoadFromString(string frxText)
        {
            frx = XDocument.Parse(frxText);
        }

        public void RegisterData(DataTable table, string name)
        {
            tables[name] = table;
        }

        /// <summary>
        /// Each Text inside a DataBand gives one line per row of the band's DataSource, with
        /// [name.column] replaced by the row's value; any other Text gives one line.
        /// </summary>
        public void Prepare()
        {
            lines.Clear();
            foreach (XElement element in frx.Descendants())
            {
                if (element.Name == "DataBand")
                {
                    foreach (DataRow row in tables[(string)element.Attribute("DataSource")].Rows)
                    {
                        foreach (XAttribute text in element.Descendants().Attributes("Text"))
                        {
                            lines.Add(Regex.Replace(text.Value, @"\[\w+\.(\w+)\]", m => row[m.Groups[1].Value].ToString()));
                        }
                    }
                }
                else if (element.Attribute("Text") != null && !element.Ancestors("DataBand").Any())
                {
                    lines.Add(element.Attribute("Text").Value);
                }
            }
        }

        public void Show()
        {
            Form preview = new Form { Text = "预览", Width = 640, Height = 480 };
            ListBox page = new ListBox { Dock = DockStyle.Fill };
            page.Items.AddRange(lines.ToArray());
            preview.Controls.Add(page);
            preview.Show();
        }

        public void Export(PDFExport export, Stream stream)
        {
            PdfDocument document = new PdfDocument();
            document.Info.Title = export.Title;
            document.Info.Creator = export.Creator;
            XFont font = new XFont("AR PL SungtiL GB", 10);
            XGraphics graphics = XGraphics.FromPdfPage(document.AddPage());
            double y = 40;
            foreach (string line in lines)
            {
                if (y > graphics.PageSize.Height - 40)
                {
                    graphics.Dispose();
                    graphics = XGraphics.FromPdfPage(document.AddPage());
                    y = 40;
                }
                graphics.DrawString(line, font, XBrushes.Black, 40, y);
                y += 16;
            }
            graphics.Dispose();
            document.Save(stream, false);
        }

        /// <summary>
        /// Does nothing in this stub, whereas FastReport's Report releases its report objects and
        /// data on Dispose.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

namespace FastReport.Export.Pdf
{
    public class PDFExport
    {
        public enum PdfStandard { None, PdfX_4 }

        /// <summary>
        /// This stub's Report.Export reads only Title and Creator; these other settings, which
        /// shape the PDF that FastReport writes, have no effect here.
        /// </summary>
        public bool ImagesOriginalResolution { get; set; }
        public bool PrintOptimized { get; set; }
        public bool EmbeddingFonts { get; set; }
        public string Title { get; set; }
        public string Creator { get; set; }
        public string Producer { get; set; }
        public PdfStandard PdfCompliance { get; set; }
    }
}

namespace FastReport.Utils
{
    public static class Res
    {
        public static string LocaleFolder { get; set; }
        public static string LocaleFile { get; private set; }

        /// <summary>
        /// This stub only records the file name, whereas FastReport loads the locale file to
        /// translate its interface strings.
        /// </summary>
        public static void LoadLocale(string fileName)
        {
            LocaleFile = fileName;
        }
    }
}
