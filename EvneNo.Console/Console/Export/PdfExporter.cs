/*
 * Renders export rows as an encrypted, landscape Letter PDF with iTextSharp. Export stores the
 * processor and a new Document in fields, then builds PdfEvents, whose constructor reads both to
 * lay out a header and a footer. Those two tables are drawn at the start of every page, with the
 * footer showing the current page number. When the column config is valid, ExportTable streams the
 * processor's rows into one table that is flushed to the document in chunks, and closing the
 * document finishes the output. Each Export call overwrites the shared fields.
 */
using System;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using EvneNo.Console.Config;
using EvneNo.Console.Properties;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace EvneNo.Console.Export
{
    public class PdfExporter : IExporter
    {
        /// <summary>
        /// PDF user space has 72 points per inch; every inch size below goes through InToPt, so
        /// 0.5in gives 36pt.
        /// </summary>
        private const int PageDpi = 72;
        private const float LeftHfMarginIn = 0.5f;
        private const float RightHfMarginIn = 0.5f;
        private const float HeaderHeightIn = 0.7f;
        private const float LogoWidthIn = 1.0f;
        private const float PageNoWidthIn = 0.25f;

        /// <summary>
        /// Margins for the body content. The header and footer are drawn by PdfEvents at fixed
        /// positions outside this flow.
        /// </summary>
        private const float PageTopMarginIn = 1.2f;
        private const float PageLeftMarginIn = 0.25f;
        private const float PageRightMarginIn = 0.25f;
        private const float PageBottomMarginIn = 0.6f;

        private const float CompanyFontSize = 13;
        private const float TitleFontSize = 18;
        private const float FooterFontSize = 12;
        private const float TableFontSize = 8;
        private const bool EmbeddFonts = true;

        private static readonly BaseColor companyNameFontColor = new BaseColor(MelvizaColorPalette.Colors["Blue11"]);
        private static readonly BaseColor titleFontColor = new BaseColor(MelvizaColorPalette.Colors["Blue11"]);
        private static readonly BaseColor footerFontColor = new BaseColor(MelvizaColorPalette.Colors["Blue12"]);
        private static readonly BaseColor tableBorderColor = new BaseColor(MelvizaColorPalette.Colors["Blue8"]);
        private static readonly BaseColor tableHeaderFontColor = new BaseColor(MelvizaColorPalette.Colors["Blue9"]);
        private static readonly BaseColor tableRowFontColor = BaseColor.Black;

        private IExportProcessor exportProcessor;
        private Document document;
        private readonly BaseFont regularFont;
        private readonly BaseFont boldFont;

        /// <summary>
        /// Converts a resource bitmap to PNG bytes, which Image.GetInstance accepts.
        /// </summary>
        private static byte[] ToPng(System.Drawing.Bitmap image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        internal static float InToPt(float inches)
        {
            return inches*PageDpi;
        }

        /// <summary>
        /// Page-event handler that builds the header and footer tables once and draws them at each
        /// page start; every other event does nothing.
        /// </summary>
        class PdfEvents : IPdfPageEvent
        {
            private readonly PdfPTable header;
            private readonly PdfPTable footer;
            private readonly iTextSharp.text.Font footerFont;

            public PdfEvents(PdfExporter exporter)
            {
                // Header row 0 has the company name and title on the left and the logo on the
                // right; row 1 is a strip across both columns.
                header = new PdfPTable(2);
                var pageSize = exporter.document.PageSize;
                header.TotalWidth = pageSize.Width;

                var headerText = new Phrase();
                var companyName = (string)GlobalSettings.Current.General.CompanyName;
                var companyFont = new iTextSharp.text.Font(exporter.regularFont, CompanyFontSize, 0, companyNameFontColor);
                headerText.Add(new Chunk(companyName, companyFont));

                var title = exporter.exportProcessor.Config.Title ?? string.Empty;
                headerText.Add(new Chunk("\n"));
                var titleFont = new iTextSharp.text.Font(exporter.boldFont, TitleFontSize, 0, titleFontColor);
                headerText.Add(new Chunk(title, titleFont));

                header.AddCell(new PdfPCell(headerText)
                {
                    Border = 0,
                    PaddingLeft = InToPt(LeftHfMarginIn),
                    HorizontalAlignment = Element.ALIGN_LEFT,
                    VerticalAlignment = Element.ALIGN_BOTTOM,
                });

                // The logo is scaled to 1in (72pt) wide, keeping its aspect: a 200x100 image
                // becomes 72x36pt, and a PaddingTop of 50.4 - 36 = 14.4pt pushes it down within a
                // 0.7in band.
                var image = iTextSharp.text.Image.GetInstance(ToPng(Resources.ReportHeaderLogo));
                var logoWidth = InToPt(LogoWidthIn);
                var logoHeight = image.Height*(logoWidth/image.Width);
                image.ScaleAbsolute(logoWidth, logoHeight);

                header.AddCell(new PdfPCell(image, false)
                {
                    Border = 0,
                    PaddingTop = InToPt(HeaderHeightIn) - logoHeight,
                    PaddingRight = InToPt(RightHfMarginIn),
                    HorizontalAlignment = Element.ALIGN_RIGHT,
                    VerticalAlignment = Element.ALIGN_BOTTOM,
                });

                // The true argument scales the strip image to fit the cell width.
                header.AddCell(new PdfPCell(iTextSharp.text.Image.GetInstance(ToPng(Resources.ReportHeaderHorizontalStrip)), true)
                {
                    Border = 0,
                    Colspan = 2,
                });

                // The right column holds the logo plus both page margins, 72 + 18 + 18 = 108pt,
                // which leaves 792 - 108 = 684pt for the text on a landscape Letter page.
                var headerWidth = logoWidth + InToPt(PageLeftMarginIn) + InToPt(PageRightMarginIn);
                header.SetWidths(new[] { pageSize.Width - headerWidth, headerWidth });

                footer = new PdfPTable(4)
                {
                    TotalWidth = pageSize.Width,
                    WidthPercentage = 100,
                };
                // Footer column widths are 2.5in (180pt), the remainder, 0.1in (7.2pt) and 0.75in
                // (54pt). On a 792pt page the second column is 792 - 180 - 7.2 - 54 = 550.8pt.
                var d_h = InToPt(2.5f);
                var g_h = InToPt(0.1f);
                var pageNoWidth = InToPt(0.75f);
                footer.SetWidths(new[] { d_h, footer.TotalWidth - d_h - g_h - pageNoWidth, g_h, pageNoWidth });

                footer.AddCell(new PdfPCell(iTextSharp.text.Image.GetInstance(ToPng(Resources.ReportFooterHorizontalStrip)), true)
                {
                    Border = 0,
                    Colspan = 4,
                });

                footerFont = new iTextSharp.text.Font(exporter.regularFont, FooterFontSize, 0, footerFontColor);
                // The date is taken once, when the events object is built, so every page of one
                // export shows the same day, in yyyy/MM/dd form regardless of culture.
                footer.AddCell(new PdfPCell(new Phrase(DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture), footerFont))
                {
                    Border = 0,
                    PaddingLeft = InToPt(LeftHfMarginIn),
                    HorizontalAlignment = Element.ALIGN_LEFT,
                    VerticalAlignment = Element.ALIGN_TOP,
                });

                footer.AddCell(new PdfPCell(new Phrase("Page", footerFont))
                {
                    Border = 0,
                    HorizontalAlignment = Element.ALIGN_RIGHT,
                    VerticalAlignment = Element.ALIGN_TOP,
                });
                var pageNoImage = iTextSharp.text.Image.GetInstance(ToPng(Resources.ReportFooterPageNoStrip));
                // Scaled to the title font size, 18pt high.
                pageNoImage.ScaleAbsoluteHeight(TitleFontSize);
                footer.AddCell(new PdfPCell(pageNoImage, false)
                {
                    Border = 0,
                    HorizontalAlignment = Element.ALIGN_CENTER,
                    VerticalAlignment = Element.ALIGN_TOP,
                });
                // Placeholder phrase; OnStartPage replaces it with the current page number, which
                // is why this cell must stay fourth in footer row 1.
                footer.AddCell(new PdfPCell(new Phrase("0", footerFont))
                {
                    Border = 0,
                    HorizontalAlignment = Element.ALIGN_LEFT,
                    VerticalAlignment = Element.ALIGN_TOP,
                });
            }

            public void OnChapter(PdfWriter writer, Document document, float paragraphPosition, Paragraph title) { }
            public void OnChapterEnd(PdfWriter writer, Document document, float paragraphPosition) { }
            public void OnCloseDocument(PdfWriter writer, Document document) { }
            public void OnEndPage(PdfWriter writer, Document document) { }
            public void OnGenericTag(PdfWriter writer, Document document, Rectangle rect, string text) { }
            public void OnOpenDocument(PdfWriter writer, Document document) { }
            public void OnParagraph(PdfWriter writer, Document document, float paragraphPosition) { }
            public void OnParagraphEnd(PdfWriter writer, Document document, float paragraphPosition) { }
            public void OnSection(PdfWriter writer, Document document, float paragraphPosition, int depth, Paragraph title) { }
            public void OnSectionEnd(PdfWriter writer, Document document, float paragraphPosition) { }

            public void OnStartPage(PdfWriter writer, Document document)
            {
                if (writer == null)
                {
                    throw new ArgumentNullException(nameof(writer));
                }
                if (document == null)
                {
                    throw new ArgumentNullException(nameof(document));
                }
                // The header's top edge is placed at the page height, so its rows are written
                // downward from the top; the row range 0 to -1 means all rows.
                header.WriteSelectedRows(0, -1, 0, document.PageSize.Height, writer.DirectContent);
                // Footer row 0 is the strip, and row 1 holds the date, label, image and number;
                // index 3 is the number cell, updated before drawing.
                footer.Rows[1].GetCells()[3].Phrase = new Phrase(document.PageNumber.ToString(), footerFont);
                // The footer's top edge sits 0.5in (36pt) above the page bottom.
                footer.WriteSelectedRows(0, -1, 0, InToPt(0.5f), writer.DirectContent);
            }
        }

        /// <summary>
        /// Unknown alignments fall back to left.
        /// </summary>
        private static int FieldAlignmentToIText(Reports.Entities.FieldAlignment alignment)
        {
            switch (alignment)
            {
                case Reports.Entities.FieldAlignment.Right:
                    return Element.ALIGN_RIGHT;
                case Reports.Entities.FieldAlignment.Left:
                    return Element.ALIGN_LEFT;
                case Reports.Entities.FieldAlignment.Center:
                    return Element.ALIGN_CENTER;
                default:
                    return Element.ALIGN_LEFT;
            }
        }

        public PdfExporter()
        {
            // Fonts are loaded from bytes in the resources with Identity-H encoding, so any
            // Unicode glyph in the data can be shown, and they are embedded in the PDF.
            regularFont = BaseFont.CreateFont("Calibri.ttf", BaseFont.IDENTITY_H, EmbeddFonts, false, Resources.Calibri, null);
            boldFont = BaseFont.CreateFont("CalibriBold.ttf", BaseFont.IDENTITY_H, EmbeddFonts, false, Resources.CalibriBold, null);

        }

        private void ExportTable()
        {
            var columns = exportProcessor.Config.GetOrderedColumnsConfig();
            // With ElementComplete false the table stays open, so each document.Add writes the
            // rows collected so far and more rows can follow.
            var table = new PdfPTable(columns.Count)
            {
                ElementComplete = false,
            };
            table.DefaultCell.Padding = 3;
            // Widths are relative, and a width of 0 or less counts as 5. So widths [10, 0, 5]
            // become [10, 5, 5], which is 50%, 25% and 25% of the page width.
            table.SetWidths(columns.Select(cc => (float)(cc.Width > 0 ? cc.Width : 5)).ToArray());
            table.WidthPercentage = 100;
            table.DefaultCell.BorderColor = tableBorderColor;
            // Default cell settings are copied into each cell when it is added, so the header row
            // gets 2pt borders and the data rows get 1pt once the width is lowered below.
            table.DefaultCell.BorderWidth = 2f;
            table.DefaultCell.HorizontalAlignment = Element.ALIGN_CENTER;

            var headerFont = new iTextSharp.text.Font(boldFont, TableFontSize, iTextSharp.text.Font.NORMAL, tableHeaderFontColor);
            columns.ForEach(cc => table.AddCell(new Phrase(cc.Title, headerFont)));
            // The first row repeats at the top of every page the table spans.
            table.HeaderRows = 1;
            table.DefaultCell.BorderWidth = 1f;

            var cellFont = new iTextSharp.text.Font(regularFont, TableFontSize, iTextSharp.text.Font.NORMAL, tableRowFontColor);
            int counter = 0;
            exportProcessor.ProcessData(values =>
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        // Each cell takes its column's alignment through the default cell, so a
                        // row must not have more values than there are columns.
                        table.DefaultCell.HorizontalAlignment = FieldAlignmentToIText(columns[i].Alignment);
                        table.AddCell(new Phrase(values[i].ToString(), cellFont));
                    }
                    // The counter is tested before it is incremented, so the table is flushed
                    // after rows 1, 10001, 20001 and so on, which bounds how many rows are held in
                    // memory.
                    if (counter++%10000 == 0)
                    {
                        document.Add(table);
                    }
                });
            // Marks the table finished, so this last Add writes the remaining rows and closes it.
            table.ElementComplete = true;
            document.Add(table);
        }

        public void Export(IExportProcessor processor, Stream stream)
        {
            if (processor == null)
            {
                throw new ArgumentNullException(nameof(processor));
            }

            // Both fields must be set before PdfEvents is constructed, because its constructor
            // reads them.
            exportProcessor = processor;
            // Landscape Letter is 792x612pt. The margins are 18pt left and right, 86.4pt at the
            // top and 43.2pt at the bottom.
            document = new Document(PageSize.Letter.Rotate(), InToPt(PageLeftMarginIn), InToPt(PageRightMarginIn), InToPt(PageTopMarginIn), InToPt(PageBottomMarginIn));
            var writer = PdfWriter.GetInstance(document, stream);
            var config = processor.Config;
            // AES-128 encryption uses the config's PdfPassword as both user and owner password.
            // The listed permissions allow printing, editing, copying, form filling, screen
            // readers and page assembly.
            writer.SetEncryption(PdfWriter.ENCRYPTION_AES_128, config.PdfPassword, config.PdfPassword,
                PdfWriter.AllowPrinting | PdfWriter.AllowModifyContents | PdfWriter.AllowCopy | PdfWriter.AllowFillIn | PdfWriter.AllowScreenReaders | PdfWriter.AllowAssembly);

            var events = new PdfEvents(this);
            // Registered before Open, so the first page also gets its header and footer.
            writer.PageEvent = events;

            document.Open();
            document.AddCreator("Data Discovery Console");
            document.AddCreationDate();

            if (config.HasTitle)
            {
                document.AddTitle(config.Title);
                document.AddSubject(config.Title);
            }

            // Without a valid column config no table is written.
            if (config.IsColumnsConfigValid)
            {
                ExportTable();
            }
            
            // Closing finishes the PDF and writes it to the stream.
            document.Close();
        }

        public string Extension => "pdf";

        public string ContentType => "application/pdf";
    }
}
