/*
 * Lays out a fixed DevExpress receipt in the constructor: a title, then one row per Rows entry
 * with its caption on the right and a value label on the left bound to the RecieptDto field of
 * that name, then a bound footer.
 */
using System.Drawing;
using DevExpress.XtraReports.UI;

namespace Caldato.Client.Cartable.App.App.Services.Reports
{
    /// <summary>
    /// Receipt of one transaction: a title, a caption and a bound value label per RecieptDto value
    /// shown, and the footer caption.
    /// </summary>
    public class RecieptReport : XtraReport
    {
        private static readonly (string Caption, string Member)[] Rows =
        {
            ("وضعیت", nameof(RecieptDto.TransactionStatus)),
            ("زمان تراکنش", nameof(RecieptDto.TransactionTime)),
            ("پرداخت کننده", nameof(RecieptDto.Payer)),
            ("مبلغ", nameof(RecieptDto.TransactionAmount)),
            ("شبای مقصد", nameof(RecieptDto.TargetAccount)),
            ("بانک مقصد", nameof(RecieptDto.TargetBank)),
            ("گیرنده", nameof(RecieptDto.Reciever)),
            ("شماره پیگیری", nameof(RecieptDto.TrackingNumber)),
            ("شماره مرجع", nameof(RecieptDto.Rrn)),
            ("شناسه پرداخت", nameof(RecieptDto.PaymentIdentifier)),
            ("شرح", nameof(RecieptDto.Description)),
        };

        public RecieptReport()
        {
            Controls.Add(new XRLabel { Name = "Title", Text = "رسید تراکنش", LocationF = new PointF(0, 0), SizeF = new SizeF(627, 40) });
            for (var i = 0; i < Rows.Length; i++)
            {
                // Rows begin 60 down, under the 40-high title, and step by 30 for 25-high labels,
                // so row i = 10 sits at 360.
                var top = 60 + i * 30;
                // The "Caption" suffix keeps this name apart from the value label, which Bound
                // names after the member alone.
                Controls.Add(new XRLabel { Name = Rows[i].Member + "Caption", Text = Rows[i].Caption, LocationF = new PointF(427, top), SizeF = new SizeF(200, 25) });
                Controls.Add(Bound(Rows[i].Member, new PointF(0, top), new SizeF(420, 25)));
            }
            // The footer sits 20 below where another row would start: with 11 rows, 80 + 330 =
            // 410, below the last row's bottom at 385.
            Controls.Add(Bound(nameof(RecieptDto.FooterCaption), new PointF(0, 80 + Rows.Length * 30), new SizeF(627, 25)));
        }

        private static XRLabel Bound(string member, PointF location, SizeF size)
        {
            var label = new XRLabel { Name = member, LocationF = location, SizeF = size };
            // The expression [member] is evaluated at BeforePrint and becomes the label's Text, so
            // each member must name a RecieptDto field.
            label.ExpressionBindings.Add(new ExpressionBinding("BeforePrint", "Text", $"[{member}]"));
            return label;
        }
    }
}
