// Stand-in for the Stimulsoft report engine, a renderer that is not rebuilt:
// it checks the template, and exports the registered data as a JPEG with one text line per row.
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Xml.Linq;

namespace Stimulsoft.Report
{
    public enum StiExportFormat { Image }

    public class StiReport
    {
        private readonly Dictionary<string, object> data = new Dictionary<string, object>();
        private List<string> lines;

        public void Load(string path)
        {
            XDocument.Load(path);
        }

        public void RegData(string name, object value)
        {
            data[name] = value;
        }

        public void Render()
        {
            lines = data.Values.OfType<DataTable>().SelectMany(t => t.Rows.Cast<DataRow>())
                .Select(row => string.Join("  ", row.ItemArray)).ToList();
        }

        public void ExportDocument(StiExportFormat format, string path)
        {
            using (var bitmap = new Bitmap(640, 20 * lines.Count + 20))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 10))
            {
                graphics.Clear(Color.White);
                for (int i = 0; i < lines.Count; i++)
                {
                    graphics.DrawString(lines[i], font, Brushes.Black, 10, 10 + 20 * i);
                }
                bitmap.Save(path, ImageFormat.Jpeg);
            }
        }
    }
}
