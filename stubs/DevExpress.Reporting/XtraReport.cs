// Stand-in for the DevExpress reporting library (not served here): a report of labels rendered to a one-page PDF.
//
// A report class declares its labels in its constructor; positions and sizes are in hundredths of an inch inside
// the 1-inch margins of an A4 page (usable width 627). A label prints its Text, or the data object's member named by
// a "Text" expression binding of the form "[Member]" (the data object is the ObjectDataSource's DataSource):
//
//     var payer = new XRLabel { LocationF = new PointF(0, 50), SizeF = new SizeF(627, 25) };
//     payer.ExpressionBindings.Add(new ExpressionBinding("BeforePrint", "Text", "[Payer]"));
//     Controls.Add(payer);
//
// Right-to-left text is laid out in visual order and right-aligned in its box; glyphs are not joined.
using System.Drawing;
using System.Globalization;
using DevExpress.DataAccess.ObjectBinding;
using DevExpress.Drawing;
using PdfSharpCore;
using PdfSharpCore.Drawing;
using PdfSharpCore.Fonts;
using PdfSharpCore.Pdf;

namespace DevExpress.XtraReports.UI
{
    public class ExpressionBinding
    {
        public ExpressionBinding(string eventName, string propertyName, string expression)
        {
            EventName = eventName;
            PropertyName = propertyName;
            Expression = expression;
        }

        public string EventName { get; }
        public string PropertyName { get; }
        public string Expression { get; }
    }

    public class XRControl
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public DXFont Font { get; set; }
        public PointF LocationF { get; set; }
        public SizeF SizeF { get; set; }
        public List<XRControl> Controls { get; } = new List<XRControl>();
        public List<ExpressionBinding> ExpressionBindings { get; } = new List<ExpressionBinding>();

        public IEnumerable<T> AllControls<T>() where T : XRControl
        {
            foreach (var control in Controls)
            {
                if (control is T match)
                    yield return match;
                foreach (var child in control.AllControls<T>())
                    yield return child;
            }
        }
    }

    public class XRLabel : XRControl
    {
    }

    public class XtraReport : XRControl
    {
        private const double Margin = 100;

        static XtraReport()
        {
            GlobalFontSettings.FontResolver = new DXFontRepository.Resolver();
        }

        public object DataSource { get; set; }

        public Task ExportToPdfAsync(Stream stream)
        {
            var data = DataSource is ObjectDataSource objectDataSource ? objectDataSource.DataSource : DataSource;
            var document = new PdfDocument();
            var page = document.AddPage();
            page.Size = PageSize.A4;
            using (var graphics = XGraphics.FromPdfPage(page))
            {
                foreach (var control in AllControls<XRControl>())
                {
                    var text = TextOf(control, data);
                    if (string.IsNullOrEmpty(text))
                        continue;
                    var font = control.Font ?? Font ?? new DXFont("Arial", 9.75f);
                    var xFont = new XFont(font.Name, font.Size, XFontStyle.Regular, new XPdfFontOptions(PdfFontEncoding.Unicode));
                    var box = new XRect(Points(Margin + control.LocationF.X), Points(Margin + control.LocationF.Y),
                        Points(control.SizeF.Width), Points(control.SizeF.Height));
                    graphics.DrawString(Visual(text), xFont, XBrushes.Black, box, IsRightToLeftLine(text) ? XStringFormats.TopRight : XStringFormats.TopLeft);
                }
            }
            document.Save(stream, false);
            return Task.CompletedTask;
        }

        private static double Points(double hundredthsOfInch) => hundredthsOfInch * 0.72;

        private static string TextOf(XRControl control, object data)
        {
            var binding = control.ExpressionBindings.LastOrDefault(b => b.PropertyName == "Text");
            if (binding == null)
                return control.Text;
            var value = data;
            foreach (var member in binding.Expression.Trim().TrimStart('[').TrimEnd(']').Split('.'))
            {
                if (value == null)
                    break;
                var property = value.GetType().GetProperty(member)
                    ?? throw new InvalidOperationException($"The data source has no member '{member}' ({control.Name}: {binding.Expression})");
                value = property.GetValue(value);
            }
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        private static bool IsRightToLeft(char c) => c is >= '\u0590' and <= '\u08FF' or >= '\uFB1D' and <= '\uFDFF' or >= '\uFE70' and <= '\uFEFF';

        // The line's direction is that of its first letter.
        private static bool IsRightToLeftLine(string text) => text.FirstOrDefault(c => IsRightToLeft(c) || char.IsLetter(c)) is var c && IsRightToLeft(c);

        // Logical to visual order (the PDF places glyphs left to right): runs of right-to-left letters are reversed,
        // and in a right-to-left line the order of the runs too. Digits run left to right; other characters take the
        // direction of the runs on both sides, else the line's.
        private static string Visual(string text)
        {
            if (!text.Any(IsRightToLeft))
                return text;
            var rtl = text.Select(c => IsRightToLeft(c) ? (bool?)true : char.IsLetterOrDigit(c) ? false : null).ToArray();
            var lineRtl = IsRightToLeftLine(text);
            for (var i = 0; i < rtl.Length; i++)
            {
                if (rtl[i] != null)
                    continue;
                var end = i;
                while (end < rtl.Length && rtl[end] == null)
                    end++;
                var before = i > 0 ? rtl[i - 1].Value : lineRtl;
                var after = end < rtl.Length ? rtl[end].Value : lineRtl;
                for (var j = i; j < end; j++)
                    rtl[j] = before == after ? before : lineRtl;
                i = end - 1;
            }
            var runs = new List<string>();
            for (var start = 0; start < text.Length;)
            {
                var end = start;
                while (end < text.Length && rtl[end] == rtl[start])
                    end++;
                var run = text.Substring(start, end - start);
                runs.Add(rtl[start].Value ? new string(run.Reverse().ToArray()) : run);
                start = end;
            }
            if (lineRtl)
                runs.Reverse();
            return string.Concat(runs);
        }
    }
}
