/*
 * Builds PDFs in memory and returns them as byte arrays. Most pages are 226.77 points wide (80 mm,
 * since 80 × 72 / 25.4 = 226.77); the exceptions are one cashier summary on A4 and a ticket report
 * on Letter. The documents are ticket receipts, cashier closure summaries, a date-range ticket
 * report and a receipt built from plain text. Each generator that reads data loads the first
 * Settings row and its records through one shared SQLite async connection. It estimates a page
 * height from the number of rows, adds iText layout elements to a Document over a MemoryStream,
 * then closes the Document before copying the stream out. Private helpers add the header and
 * footer blocks, table cells, summary rows and one ticket copy, so they must be called while the
 * Document is still open.
 */
using iText.Kernel.Pdf;
using iText.Layout;
using iText.Layout.Element;
using iText.Layout.Properties;
using iText.Kernel.Colors;
using iText.Barcodes;
using LoteriasApp.Models;
using LoteriasApp.Models.Enums;
using LoteriasApp.Helpers;
using System.IO;
using System.Linq.Expressions;
using Image = iText.Layout.Element.Image;
using Cell = iText.Layout.Element.Cell;
using TextAlignment = iText.Layout.Properties.TextAlignment;
using Microsoft.Maui.Devices;
using System.Runtime.InteropServices;

namespace LoteriasApp.Services
{
    /// <summary>
    /// Every public generator returns null instead of throwing when its settings or main record is
    /// missing. Page heights are estimates made before anything is written. When content overruns
    /// the estimate, iText keeps going on more pages of the same size rather than failing.
    /// </summary>
    public class PdfService : IPdfService
    {
        /// <summary>
        /// This connection is opened once in the constructor and shared by every query in the
        /// class, including the per-detail lottery lookups inside the loops.
        /// </summary>
        private readonly SQLite.SQLiteAsyncConnection _conn;

        public PdfService()
        {
            // The connection comes from DatabaseService, so this service reads the same database
            // as the code that saves tickets and cashier records.
            _conn = DatabaseService.GetConnection();
        }

        /// <summary>
        /// Adds the optional logo, the company lines, the header text and a dashed separator, in
        /// that order. The method has no await, so it completes synchronously. Any exception is
        /// caught and logged to the console. If the logo fails, for example, the blocks after it
        /// are skipped, but the caller still continues writing the rest of the document.
        /// </summary>
        private async Task AddHeaderToDocument(Document doc, Settings settings)
        {
            try
            {
                if (settings.ShowLogoInReports && !string.IsNullOrEmpty(settings.LogoImage))
                {
                    // The logo is stored as base64 text. Malformed text makes
                    // Convert.FromBase64String throw a FormatException, which the catch below
                    // absorbs, so no logo and no later header blocks appear.
                    byte[] logoBytes = Convert.FromBase64String(settings.LogoImage);
                    iText.IO.Image.ImageData imageData = iText.IO.Image.ImageDataFactory.Create(logoBytes);
                    // The image is forced to the configured width and height in points, so a logo
                    // whose proportions differ from those settings is stretched.
                    Image logoImage = new Image(imageData)
                        .SetWidth(settings.LogoWidth) 
                        .SetHeight(settings.LogoHeight) 
                        .SetHorizontalAlignment(iText.Layout.Properties.HorizontalAlignment.CENTER);
                    doc.Add(logoImage);
                }

                // Each company line is written only when its own text is non-empty, so a blank
                // phone leaves no empty row.
                if (settings.ShowCompanyInfo)
                {
                    if (!string.IsNullOrEmpty(settings.CompanyName))
                    {
                        doc.Add(new Paragraph(settings.CompanyName)
                            .SetFontSize(12)
                            .SimulateBold()
                            .SetTextAlignment(TextAlignment.CENTER));
                    }

                    if (!string.IsNullOrEmpty(settings.CompanyAddress))
                    {
                        doc.Add(new Paragraph(settings.CompanyAddress)
                            .SetFontSize(10)
                            .SetTextAlignment(TextAlignment.CENTER));
                    }

                    if (!string.IsNullOrEmpty(settings.CompanyPhone))
                    {
                        doc.Add(new Paragraph(settings.CompanyPhone)
                            .SetFontSize(10)
                            .SetTextAlignment(TextAlignment.CENTER));
                    }
                }

                if (!string.IsNullOrEmpty(settings.TicketHeader))
                {
                    doc.Add(new Paragraph(settings.TicketHeader)
                        .SetTextAlignment(TextAlignment.CENTER)
                        .SimulateBold());
                }

                // The separator is added even when every block above was skipped, so headed
                // documents always start with a rule.
                doc.Add(new Paragraph("----------------------------------------"));
            }
            catch (Exception ex)
            {
                // The error is only written to the console; callers get no signal that the header
                // is incomplete.
                System.Console.WriteLine("Error al agregar encabezado: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes a separator and then the optional footer text. Like the header helper, it runs
        /// synchronously and swallows any exception after logging it.
        /// </summary>
        private async Task AddFooterToDocument(Document doc, Settings settings)
        {
            try
            {
                doc.Add(new Paragraph("----------------------------------------"));
                if (!string.IsNullOrEmpty(settings.TicketFooter))
                {
                    doc.Add(new Paragraph(settings.TicketFooter)
                        .SetTextAlignment(TextAlignment.CENTER)
                        .SetFontSize(10));
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error al agregar pie de página: " + ex.Message);
            }
        }

        /// <summary>
        /// Renders one ticket copy with header, status, details, totals, cancellation info and QR
        /// code. When ticketData is supplied, ticketId is not used at all. In that case detailsData
        /// supplies the lines, and a null list prints no detail lines. Without ticketData, the
        /// ticket and its details are loaded by id. The result is null when either the settings row
        /// or the ticket is missing.
        /// </summary>
        public async Task<byte[]> GenerateTicketPdfAsync(int ticketId, Ticket? ticketData = null, List<TicketDetail>? detailsData = null)
        {
            // Settings is read as a single-row table; only the first row is used, and having no
            // row at all aborts with null.
            var settings = await _conn.Table<Settings>().FirstOrDefaultAsync();
            if (settings == null) return null;

            var ticket = ticketData;
            List<TicketDetail> details;
            if (ticket == null)
            {
                ticket = await _conn.FindAsync<Ticket>(ticketId);
                if (ticket == null) return null;
                // Details are queried only on this database path; a caller-provided ticket relies
                // entirely on detailsData.
                details = await _conn.Table<TicketDetail>().Where(d => d.TicketId == ticketId).ToListAsync();
            }
            else
            {
                details = detailsData ?? new List<TicketDetail>();
            }

            // Estimates the page height in points. For example, with a logo 60 high, company info
            // on and 3 details: header = (60 + 20) + 100 + 150 = 330, and total = 330 + 3 × 35 +
            // 100 = 535.
            float headerHeight = (settings.ShowLogoInReports ? settings.LogoHeight + 20 : 0) + 
                                (settings.ShowCompanyInfo ? 100 : 0) + 
                                150f;
            float detailRowHeight = 35f;
            float singleCopyHeight = headerHeight + (details.Count * detailRowHeight) + 100f;

            using var ms = new MemoryStream();
            using var writer = new PdfWriter(ms);
            using var pdfDoc = new PdfDocument(writer);

            // 226.77 points equals 80 mm, the width of the receipt roll used throughout this
            // class.
            float pageWidth = 226.77f; 

            using var doc = new Document(pdfDoc, 
                new iText.Kernel.Geom.PageSize(pageWidth, singleCopyHeight));
            // Five-point margins keep almost the full 80 mm width available for text and the QR
            // code.
            doc.SetMargins(5, 5, 5, 5);

            await AddHeaderToDocument(doc, settings);
            
            doc.Add(new Paragraph("TICKET").SimulateBold().SetTextAlignment(TextAlignment.CENTER));
            doc.Add(new Paragraph($"Ticket: {ticket.UniqueCode}"));
            doc.Add(new Paragraph($"Fecha: {ticket.CreatedDate:dd/MM/yyyy HH:mm}"));

            // Active tickets print no status line. A status outside the four listed maps to an
            // empty string and is skipped as well.
            if (ticket.Status != TicketStatus.Active)
            {
                string statusText = ticket.Status switch
                {
                    TicketStatus.Winner => "GANADOR",
                    TicketStatus.Loser => "PERDEDOR",
                    TicketStatus.Paid => "PAGADO",
                    TicketStatus.Cancelled => "ANULADO",
                    _ => ""
                };
                if (!string.IsNullOrEmpty(statusText))
                    doc.Add(new Paragraph(statusText).SimulateBold().SetTextAlignment(TextAlignment.CENTER));
            }

            doc.Add(new Paragraph("----------------------------------------"));

            foreach (var detail in details)
            {
                // Each detail needs its own lottery lookup. When the lottery no longer exists, the
                // whole entry, including its separator, is omitted, but the TOTAL below still
                // comes from the stored ticket amount.
                var lottery = await _conn.FindAsync<Lottery>(detail.LotteryId);
                if (lottery != null)
                {
                    string line = $"Lotería: {lottery.Name}\n" +
                                 $"Número: {detail.NumberPlayed}\n" +
                                 $"Monto: {Moneda.Fmt(detail.Amount, 2)}";
                    
                    // The prize line needs both the winner flag and a stored amount; a winner
                    // without an amount shows no prize.
                    if (detail.IsWinner && detail.WinningAmount.HasValue)
                        line += $"\nPremio: {Moneda.Fmt(detail.WinningAmount.Value,2)}";

                    doc.Add(new Paragraph(line));
                    doc.Add(new Paragraph("----------------------------------------"));
                }
            }

            doc.Add(new Paragraph($"TOTAL: {Moneda.Fmt(ticket.TotalAmount,2)}").SimulateBold().SetTextAlignment(TextAlignment.RIGHT));

            // The ticket-level prize is printed only when it is present and greater than zero, so
            // a zero prize is hidden.
            if (ticket.WinningAmount.HasValue && ticket.WinningAmount.Value > 0)
                doc.Add(new Paragraph($"PREMIO: {Moneda.Fmt(ticket.WinningAmount.Value,2)}").SimulateBold().SetTextAlignment(TextAlignment.RIGHT));

            if (ticket.Status == TicketStatus.Cancelled)
            {
                doc.Add(new Paragraph("\nTICKET ANULADO").SimulateBold().SetTextAlignment(TextAlignment.CENTER));
                if (ticket.CancelledDate.HasValue)
                    doc.Add(new Paragraph($"Fecha: {ticket.CancelledDate.Value:dd/MM/yyyy HH:mm}").SetTextAlignment(TextAlignment.CENTER));
                if (!string.IsNullOrEmpty(ticket.CancellationReason))
                    doc.Add(new Paragraph($"Motivo: {ticket.CancellationReason}").SetTextAlignment(TextAlignment.CENTER));
            }

            // The QR code encodes UniqueCode at 80 × 80 points. CreateFormXObject takes pdfDoc
            // because the drawn form belongs to that document, so it must be the same PdfDocument
            // that backs doc.
            if (!string.IsNullOrWhiteSpace(ticket.UniqueCode))
            {
                var barcode = new BarcodeQRCode(ticket.UniqueCode);
                var formXObject = barcode.CreateFormXObject(ColorConstants.BLACK, pdfDoc);
                var qrImage = new Image(formXObject).SetWidth(80).SetHeight(80);
                doc.Add(qrImage.SetHorizontalAlignment(iText.Layout.Properties.HorizontalAlignment.CENTER));
            }

            await AddFooterToDocument(doc, settings);
            // Close flushes the remaining content and the file structure into the stream. Reading
            // ms before this point would give an incomplete PDF.
            doc.Close();

            return ms.ToArray();
        }

        /// <summary>
        /// Renders a cashier closure from an already loaded record. The per-lottery rows come from
        /// CashierRecordDetail, and the totals come from the record's own fields. The header and
        /// footer are printed as plain centred paragraphs, without the logo or company block, and
        /// appear even when they are empty. It returns null for a null record or a missing settings
        /// row.
        /// </summary>
        public async Task<byte[]> GenerateCashierClosurePdfAsync(CashierRecord record)
        {
            if (record == null) return null;

            var settings = await _conn.Table<Settings>().FirstOrDefaultAsync();
            if (settings == null) return null;

            // A missing header or footer becomes an empty string, so the paragraph is still added
            // but shows no text.
            string header = settings.TicketHeader ?? "";
            string footer = settings.TicketFooter ?? "";

            const float baseHeight = 200f;
            const float detailsHeight = 50f;
            const float summaryHeight = 150f;
            const float footerHeight = 50f;

            var details = await _conn.Table<CashierRecordDetail>()
                .Where(d => d.CashierRecordId == record.Id)
                .ToListAsync();

            float detailsCount = details.Count;
            // Estimated height, for example with 4 detail rows: 200 + 4 × 50 + 150 + 50 = 600
            // points. detailsCount is a float only so that the arithmetic stays in floats.
            float singleCopyHeight = baseHeight + (detailsCount * detailsHeight) + summaryHeight + footerHeight;

            using var ms = new MemoryStream();
            using var writer = new PdfWriter(ms);
            using var pdfDoc = new PdfDocument(writer);

            float pageWidth = 226.77f; 


            using var doc = new Document(pdfDoc, new iText.Kernel.Geom.PageSize(pageWidth, singleCopyHeight));
            doc.SetMargins(5, 5, 5, 5);

            doc.Add(new Paragraph(header).SetTextAlignment(TextAlignment.CENTER).SimulateBold());
            doc.Add(new Paragraph("CIERRE DE CAJA").SetTextAlignment(TextAlignment.CENTER).SimulateBold().SetFontSize(14));
            doc.Add(new Paragraph($"Fecha: {record.CloseDate:dd/MM/yyyy}").SetFontSize(10));
            doc.Add(new Paragraph($"Hora: {record.CloseDate:HH:mm}").SetFontSize(10));
            
            doc.Add(new Paragraph("----------------------------------------"));
            doc.Add(new Paragraph("BALANCE INICIAL").SimulateBold());
            doc.Add(new Paragraph($"Saldo en caja: {Moneda.Fmt(record.OpeningBalance,2)}").SetFontSize(10));
            doc.Add(new Paragraph("----------------------------------------"));
            
            doc.Add(new Paragraph("DETALLE POR LOTERÍA").SimulateBold());
            // Detail rows whose lottery cannot be found are skipped, including their separator.
            foreach (var detail in details)
            {
                var lottery = await _conn.FindAsync<Lottery>(detail.LotteryId);
                if (lottery != null)
                {
                    doc.Add(new Paragraph(lottery.Name).SimulateBold().SetFontSize(10));
                    doc.Add(new Paragraph($"Ventas: {Moneda.Fmt(detail.TotalSales,2)} ({detail.TicketsSold} tickets)").SetFontSize(10));
                    doc.Add(new Paragraph($"Pagos: {Moneda.Fmt(detail.TotalPayments,2)} ({detail.TicketsPaid} tickets)").SetFontSize(10));
                    // The per-lottery net is computed here as sales minus payments. The summary
                    // table below uses the record's stored totals, so the two are not
                    // cross-checked.
                    doc.Add(new Paragraph($"Neto: {Moneda.Fmt(detail.TotalSales - detail.TotalPayments,2)}").SetFontSize(10));
                    doc.Add(new Paragraph("----------------"));
                }
            }
            doc.Add(new Paragraph("RESUMEN GENERAL").SimulateBold());
            // A two-column full-width table is filled cell by cell, left to right. Cells must
            // therefore be added in label/value pairs, or every later row shifts.
            var summaryTable = new Table(2).SetWidth(UnitValue.CreatePercentValue(100));
            summaryTable.AddCell(new Cell().Add(new Paragraph("Ventas Totales:").SetFontSize(10)));
            summaryTable.AddCell(new Cell().Add(new Paragraph(Moneda.Fmt(record.TotalSales,2)).SetFontSize(10)));
            summaryTable.AddCell(new Cell().Add(new Paragraph("Pagos Realizados:").SetFontSize(10)));
            summaryTable.AddCell(new Cell().Add(new Paragraph(Moneda.Fmt(record.TotalPayments,2)).SetFontSize(10)));
            // Commission is printed as the stored number followed by a percent sign, next to the
            // stored CommissionAmount; nothing is recalculated here.
            summaryTable.AddCell(new Cell().Add(new Paragraph($"Comisión ({record.Commission}%):").SetFontSize(10)));
            summaryTable.AddCell(new Cell().Add(new Paragraph(Moneda.Fmt(record.CommissionAmount,2)).SetFontSize(10)));
            summaryTable.AddCell(new Cell().Add(new Paragraph("Balance Neto:").SimulateBold()));
            summaryTable.AddCell(new Cell().Add(new Paragraph(Moneda.Fmt(record.NetBalance,2)).SimulateBold()));
            doc.Add(summaryTable);

            doc.Add(new Paragraph("----------------------------------------"));
            doc.Add(new Paragraph("EFECTIVO").SimulateBold());
            var cashTable = new Table(2).SetWidth(UnitValue.CreatePercentValue(100));
            cashTable.AddCell(new Cell().Add(new Paragraph("Monto Entregado:").SetFontSize(10)));
            cashTable.AddCell(new Cell().Add(new Paragraph(Moneda.Fmt(record.CashTaken,2)).SetFontSize(10)));
            cashTable.AddCell(new Cell().Add(new Paragraph("Saldo Final:").SimulateBold()));
            cashTable.AddCell(new Cell().Add(new Paragraph(Moneda.Fmt(record.ClosingBalance,2)).SimulateBold()));
            doc.Add(cashTable);

            doc.Add(new Paragraph("----------------------------------------"));

            if (!string.IsNullOrEmpty(record.Notes))
            {
                doc.Add(new Paragraph("NOTAS:").SimulateBold());
                doc.Add(new Paragraph(record.Notes).SetFontSize(10).SimulateItalic());
                doc.Add(new Paragraph("----------------------------------------"));
            }

            // The blank paragraph leaves room above the signature line.
            doc.Add(new Paragraph("\n\n"));
            doc.Add(new Paragraph("_________________").SetTextAlignment(TextAlignment.CENTER));
            doc.Add(new Paragraph("Firma Responsable").SetTextAlignment(TextAlignment.CENTER).SetFontSize(10));
            doc.Add(new Paragraph("\n"));
            doc.Add(new Paragraph(footer).SetTextAlignment(TextAlignment.CENTER).SetFontSize(10));

            doc.Close();
            return ms.ToArray();
        }

        /// <summary>
        /// Builds a simpler closure summary by record id on an A4 page. It has no header block,
        /// per-lottery breakdown or footer. A settings row must still exist even though none of its
        /// fields are read here. All layout work runs inside a try block, so any exception while
        /// writing returns null instead of throwing.
        /// </summary>
        public async Task<byte[]> GenerateCashierClosurePdfAsync(int recordId)
        {
            // A missing record returns null before any PDF objects are created.
            var record = await _conn.FindAsync<CashierRecord>(recordId);
            if (record == null) return null;

            var settings = await _conn.Table<Settings>().FirstOrDefaultAsync();
            if (settings == null) return null;

            using var ms = new MemoryStream();
            using var writer = new PdfWriter(ms);
            using var pdfDoc = new PdfDocument(writer);

            // This is the only generator that uses A4, with the Document's default margins, so
            // output from this overload differs in size from the receipt-width closure above.
            using var doc = new Document(pdfDoc, iText.Kernel.Geom.PageSize.A4);

            try
            {
                doc.Add(new Paragraph("CUADRE DE CAJA")
                    .SetTextAlignment(TextAlignment.CENTER)
                    .SimulateBold()
                    .SetFontSize(14));

                doc.Add(new Paragraph($"Fecha: {record.CloseDate:dd/MM/yyyy}"));
                doc.Add(new Paragraph($"Hora: {record.CloseDate:HH:mm}"));
                doc.Add(new Paragraph("-----------------------------------"));

                doc.Add(new Paragraph("BALANCE INICIAL").SimulateBold());
                doc.Add(new Paragraph($"{Moneda.Fmt(record.OpeningBalance,2)}"));
                doc.Add(new Paragraph("-----------------------------------"));

                doc.Add(new Paragraph("MOVIMIENTOS").SimulateBold());
                doc.Add(new Paragraph($"Ventas: {Moneda.Fmt(record.TotalSales,2)}"));
                doc.Add(new Paragraph($"Pagos: {Moneda.Fmt(record.TotalPayments,2)}"));
                doc.Add(new Paragraph($"Comisión ({record.Commission}%): {Moneda.Fmt(record.CommissionAmount,2)}"));
                doc.Add(new Paragraph("-----------------------------------"));

                doc.Add(new Paragraph("BALANCE FINAL").SimulateBold());
                doc.Add(new Paragraph($"Balance Neto: {Moneda.Fmt(record.NetBalance,2)}"));
                doc.Add(new Paragraph($"Efectivo Retirado: {Moneda.Fmt(record.CashTaken,2)}"));
                doc.Add(new Paragraph($"Saldo Final: {Moneda.Fmt(record.ClosingBalance,2)}"));

                // The notes block, with its own leading separator, appears only when the notes are
                // non-empty.
                if (!string.IsNullOrEmpty(record.Notes))
                {
                    doc.Add(new Paragraph("-----------------------------------"));
                    doc.Add(new Paragraph("NOTAS:").SimulateBold());
                    doc.Add(new Paragraph(record.Notes));
                }

                doc.Add(new Paragraph("\n\n"));
                
                doc.Add(new Paragraph("_________________").SetTextAlignment(TextAlignment.CENTER));
                doc.Add(new Paragraph("Firma Responsable").SetTextAlignment(TextAlignment.CENTER));

                // Close runs inside the try block, so a failure while the PDF is being finalised
                // also ends in the null result below.
                doc.Close();
                return ms.ToArray();
            }
            catch (Exception)
            {
                // The using declarations still dispose the document, writer and stream as the
                // method returns null.
                return null;
            }
        }

        /// <summary>
        /// Falls back to one copy for null settings or a PrintCopies of zero or less, because a
        /// null comparison with &gt; is false. For example, 0 gives 1 and 3 gives 3.
        /// </summary>
        private int GetPrintCopies(Settings s)
        {
            return (s?.PrintCopies > 0) ? s.PrintCopies : 1;
        }

        /// <summary>
        /// Prints a ticket as several identical copies using WriteTicketCopy. It can lay them out
        /// on one tall page or on fixed-height pages with breaks between copies. A call with only
        /// an id binds to this overload rather than the one with optional parameters, because C#
        /// prefers the candidate that needs no default arguments.
        /// </summary>
        public async Task<byte[]> GenerateTicketPdfAsync(int ticketId)
        {
            var ticket = await _conn.FindAsync<Ticket>(ticketId);
            if (ticket == null) return null;

            var details = await _conn.Table<TicketDetail>().Where(d => d.TicketId == ticket.Id).ToListAsync();
            var settings = await _conn.Table<Settings>().FirstOrDefaultAsync();
            if (settings == null) return null;

            // BrakePage chooses the fixed-height page mode, and BrakeSize is then the page height
            // in points.
            int copies = GetPrintCopies(settings);
            bool brake = settings.BrakePage;
            int brakeSize = settings.BrakeSize;

            // A null header or footer becomes empty, so WriteTicketCopy always adds both
            // paragraphs.
            string header = settings.TicketHeader ?? "";
            string footer = settings.TicketFooter ?? "";

            float baseHeightCalculated = 150f;
            float detailRowHeight = 35f;
            float qrHeight = 25f;
            float footerHeight = 120f;
            float trailingSpace = 40f;

            var spacingBetweenCopies = 50f; 
            // One copy is estimated at 150 + n × 35 + 25 + 120 + 40 = 335 + 35n points; with 2
            // details that is 405.
            var oneCopyContentHeight = baseHeightCalculated 
                                    + (details.Count * detailRowHeight) 
                                    + qrHeight 
                                    + footerHeight
                                    + trailingSpace;

            // The loop adds up copies × one copy plus (copies − 1) gaps of 50. For 2 copies with 2
            // details that gives 405 + 50 + 405 = 860.
            float totalContentHeight = 0f;
            for (int i = 0; i < copies; i++)
            {
                if (i == 0)
                {
                    totalContentHeight += oneCopyContentHeight;
                }
                else
                {
                    totalContentHeight += spacingBetweenCopies + oneCopyContentHeight;
                }
            }

            // The 400-point floor keeps short tickets from producing a tiny page; one copy with 1
            // detail estimates 370, which becomes 400.
            float pageHeight = Math.Max(400f, totalContentHeight);

            using var ms = new MemoryStream();
            using var writer = new PdfWriter(ms);
            using var pdfDoc = new PdfDocument(writer);

            float pageWidth = 226.77f;

            // In page-break mode every page is BrakeSize tall, and the computed pageHeight is
            // ignored. Otherwise a single page is sized to hold all copies.
            using var doc = new Document(pdfDoc, brake
                ? new iText.Kernel.Geom.PageSize(pageWidth, brakeSize)
                : new iText.Kernel.Geom.PageSize(pageWidth, pageHeight));
            doc.SetMargins(5, 5, 5, 5);

            // currentY tracks the estimated height already used on the current page. It is not
            // measured from the real layout, so a break is only as accurate as the height
            // estimates.
            if (brake)
            {
                float currentY = 0f;

                for (int i = 0; i < copies; i++)
                {
                    var thisCopyHeight = oneCopyContentHeight;
                    if (i > 0)
                    {
                        thisCopyHeight += spacingBetweenCopies;
                    }

                    // A break is added only when the page already holds a copy and the next copy
                    // would not fit. The first copy never breaks because currentY starts at 0.
                    // Example: with BrakeSize 600 and copies of 405, copy 1 needs 405 + 455 = 860
                    // > 600, so it starts a new page.
                    if (currentY > 0f && thisCopyHeight > brakeSize)
                    {
                        doc.Add(new AreaBreak(AreaBreakType.NEXT_PAGE));
                        currentY = 0f;
                    }
                    else if (currentY > 0f && currentY + thisCopyHeight > brakeSize)
                    {
                        doc.Add(new AreaBreak(AreaBreakType.NEXT_PAGE));
                        currentY = 0f;
                    }

                    if (i > 0)
                    {
                        // The empty paragraph's 25-point top margin is the visible gap between
                        // copies, while the estimate counts the full 50. After a page break the
                        // gap is still added at the top of the new page.
                        doc.Add(new Paragraph("").SetMarginTop(spacingBetweenCopies / 2f));
                        currentY += spacingBetweenCopies;
                    }

                    // Each copy is written into the same Document, so content flows straight after
                    // the previous copy unless a break was inserted above.
                    await WriteTicketCopy(doc, pdfDoc, ticket, details, header, footer);
                    currentY += oneCopyContentHeight;
                }

                doc.Close();
            }
            else
            {
                // In continuous mode all copies go onto the one tall page computed above,
                // separated only by the spacer paragraph.
                for (int i = 0; i < copies; i++)
                {
                    if (i > 0)
                    {
                        doc.Add(new Paragraph("").SetMarginTop(spacingBetweenCopies / 2f));
                    }

                    await WriteTicketCopy(doc, pdfDoc, ticket, details, header, footer);
                }

                doc.Close();
            }

            return ms.ToArray();
        }

        /// <summary>
        /// Writes one ticket copy with header, code, date, detail lines, total, QR code and footer.
        /// Unlike the single-copy generator, it prints no status, prize or cancellation info, and
        /// it shows UniqueCode on two lines. It must be called before the Document is closed.
        /// pdfDoc has to be the Document's own PdfDocument because the QR form is created in it.
        /// </summary>
        private async Task WriteTicketCopy(
            Document doc,
            PdfDocument pdfDoc,
            Ticket ticket,
            List<TicketDetail> details,
            string header,
            string footer)
        {
            doc.Add(new Paragraph(header).SimulateBold().SetTextAlignment(TextAlignment.CENTER));
            doc.Add(new Paragraph("TICKET").SimulateBold().SetTextAlignment(TextAlignment.CENTER));
            doc.Add(new Paragraph($"Ticket: {ticket.UniqueCode}"));
            doc.Add(new Paragraph($"Fecha: {ticket.CreatedDate:dd/MM/yyyy HH:mm}"));
            doc.Add(new Paragraph($"Código: {ticket.UniqueCode}"));
            doc.Add(new Paragraph("--------------------------------------"));

            foreach (var det in details)
            {
                // The lottery is looked up for every detail on every copy, so the query count is
                // copies × details. A missing lottery still prints the line, with an empty name,
                // because null interpolates as an empty string.
                var lottery = await _conn.FindAsync<Lottery>(det.LotteryId);
                doc.Add(new Paragraph($"Lotería: {lottery?.Name}, " +
                                    $"Número: {det.NumberPlayed}, " +
                                    $"Monto: {Moneda.Fmt(det.Amount,2)}"));
                doc.Add(new Paragraph("--------------------------------------"));
            }

            doc.Add(new Paragraph($"TOTAL: {Moneda.Fmt(ticket.TotalAmount,2)}")
                .SimulateBold()
                .SetTextAlignment(TextAlignment.RIGHT));

            // The QR code is skipped for a blank code, and then the copy is roughly 80 points
            // shorter than the height estimate assumes.
            if (!string.IsNullOrWhiteSpace(ticket.UniqueCode))
            {
                var barcode = new BarcodeQRCode(ticket.UniqueCode);
                var formXObject = barcode.CreateFormXObject(ColorConstants.BLACK, pdfDoc);
                var qrImage = new Image(formXObject)
                    .SetWidth(80)
                    .SetHeight(80)
                    .SetHorizontalAlignment(iText.Layout.Properties.HorizontalAlignment.CENTER);
                doc.Add(qrImage);
            }

            doc.Add(new Paragraph(footer).SimulateBold()
                .SetTextAlignment(TextAlignment.CENTER));
        }

        /// <summary>
        /// Renders the full day-closing report for a cashier record. It uses the shared header and
        /// footer helpers, marks cancelled records, and ends with signature lines for the
        /// responsible person and a supervisor. The result is null when settings or the record is
        /// missing. With BrakePage the page height is BrakeSize, and longer content continues onto
        /// further pages of that size.
        /// </summary>
        public async Task<byte[]> GenerateCloseDayPdfAsync(int recordId)
        {
            var settings = await _conn.Table<Settings>().FirstOrDefaultAsync();
            if (settings == null) return null;

            var record = await _conn.FindAsync<CashierRecord>(recordId);
            if (record == null) return null;

            var details = await _conn.Table<CashierRecordDetail>()
                .Where(d => d.CashierRecordId == recordId)
                .ToListAsync();

            float baseHeight = 200f;
            float detailsHeight = 60f;
            // The header estimate mirrors the ticket generator but has no fixed 150 part. For
            // example, with no logo, company info on and 5 details, the page is 100 + 200 + 5 × 60
            // + 100 = 700 points.
            float headerHeight = (settings.ShowLogoInReports ? settings.LogoHeight + 20 : 0) + (settings.ShowCompanyInfo ? 100 : 0);

            float pageHeight = headerHeight + baseHeight + (details.Count * detailsHeight) + 100f;

            using var ms = new MemoryStream();
            using var writer = new PdfWriter(ms);
            using var pdfDoc = new PdfDocument(writer);

            using var doc = new Document(pdfDoc, settings.BrakePage ? new iText.Kernel.Geom.PageSize(226.77f, settings.BrakeSize) : new iText.Kernel.Geom.PageSize(226.77f, pageHeight));
            doc.SetMargins(5, 5, 5, 5);

            await AddHeaderToDocument(doc, settings);

            doc.Add(new Paragraph("CIERRE DE CAJA")
                .SimulateBold()
                .SetTextAlignment(TextAlignment.CENTER)
                .SetFontSize(14));

            doc.Add(new Paragraph($"Fecha: {record.CloseDate:dd/MM/yyyy}").SetFontSize(10));
            doc.Add(new Paragraph($"Hora: {record.CloseDate:HH:mm}").SetFontSize(10));
            
            // The cancellation banner and its optional date and reason appear only for cancelled
            // records; everything below still prints normally.
            if (record.Status == CashierRecordStatus.Cancelled)
            {
                doc.Add(new Paragraph("*** ANULADO ***")
                    .SimulateBold()
                    .SetTextAlignment(TextAlignment.CENTER)
                    .SetFontSize(12));
                if (record.CancelledDate.HasValue)
                {
                    doc.Add(new Paragraph($"Anulado el: {record.CancelledDate.Value:dd/MM/yyyy HH:mm}").SetTextAlignment(TextAlignment.CENTER));
                }
                if (!string.IsNullOrEmpty(record.CancellationReason))
                {
                    doc.Add(new Paragraph($"Motivo: {record.CancellationReason}").SetTextAlignment(TextAlignment.CENTER));
                }
            }
            doc.Add(new Paragraph("----------------------------------------"));

            doc.Add(new Paragraph("BALANCE INICIAL").SimulateBold());
            doc.Add(new Paragraph($"Saldo en caja: {Moneda.Fmt(record.OpeningBalance,2)}").SetFontSize(10));
            doc.Add(new Paragraph("----------------------------------------"));

            doc.Add(new Paragraph("DETALLE POR LOTERÍA").SimulateBold());
            // Lottery rows are skipped when the lottery is missing, and each net figure is sales
            // minus payments for that detail alone.
            foreach (var detail in details)
            {
                var lottery = await _conn.FindAsync<Lottery>(detail.LotteryId);
                if (lottery != null)
                {
                    doc.Add(new Paragraph(lottery.Name).SimulateBold().SetFontSize(10));
                    doc.Add(new Paragraph($"Ventas: {Moneda.Fmt(detail.TotalSales,2)} ({detail.TicketsSold} tickets)").SetFontSize(10));
                    doc.Add(new Paragraph($"Pagos: {Moneda.Fmt(detail.TotalPayments,2)} ({detail.TicketsPaid} tickets)").SetFontSize(10));
                    doc.Add(new Paragraph($"Neto: {Moneda.Fmt(detail.TotalSales - detail.TotalPayments,2)}").SetFontSize(10));
                    doc.Add(new Paragraph("----------------"));
                }
            }

            doc.Add(new Paragraph("RESUMEN GENERAL").SimulateBold());
            // The summary and cash tables are filled in label/value pairs; an unpaired AddCell
            // would shift every following row.
            var summaryTable = new Table(2).SetWidth(UnitValue.CreatePercentValue(100));
            summaryTable.AddCell(new Cell().Add(new Paragraph("Ventas Totales:").SetFontSize(10)));
            summaryTable.AddCell(new Cell().Add(new Paragraph(Moneda.Fmt(record.TotalSales,2)).SetFontSize(10)));
            summaryTable.AddCell(new Cell().Add(new Paragraph("Pagos Realizados:").SetFontSize(10)));
            summaryTable.AddCell(new Cell().Add(new Paragraph(Moneda.Fmt(record.TotalPayments,2)).SetFontSize(10)));
            summaryTable.AddCell(new Cell().Add(new Paragraph($"Comisión ({record.Commission}%):").SetFontSize(10)));
            summaryTable.AddCell(new Cell().Add(new Paragraph(Moneda.Fmt(record.CommissionAmount,2)).SetFontSize(10)));
            summaryTable.AddCell(new Cell().Add(new Paragraph("Balance Neto:").SimulateBold()));
            summaryTable.AddCell(new Cell().Add(new Paragraph(Moneda.Fmt(record.NetBalance,2)).SimulateBold()));
            doc.Add(summaryTable);

            doc.Add(new Paragraph("----------------------------------------"));
            doc.Add(new Paragraph("EFECTIVO").SimulateBold());
            var cashTable = new Table(2).SetWidth(UnitValue.CreatePercentValue(100));
            cashTable.AddCell(new Cell().Add(new Paragraph("Monto Entregado:").SetFontSize(10)));
            cashTable.AddCell(new Cell().Add(new Paragraph(Moneda.Fmt(record.CashTaken,2)).SetFontSize(10)));
            cashTable.AddCell(new Cell().Add(new Paragraph("Saldo Final:").SimulateBold()));
            cashTable.AddCell(new Cell().Add(new Paragraph(Moneda.Fmt(record.ClosingBalance,2)).SimulateBold()));
            doc.Add(cashTable);
            doc.Add(new Paragraph("----------------------------------------"));

            if (!string.IsNullOrEmpty(record.Notes))
            {
                doc.Add(new Paragraph("NOTAS:").SimulateBold());
                doc.Add(new Paragraph(record.Notes).SetFontSize(10).SimulateItalic());
                doc.Add(new Paragraph("----------------------------------------"));
            }

            // Two signature blocks are separated by blank paragraphs so that each line has room to
            // be signed by hand.
            doc.Add(new Paragraph("\n\n"));
            doc.Add(new Paragraph("_________________")
                .SetTextAlignment(TextAlignment.CENTER));
            doc.Add(new Paragraph("Firma Responsable")
                .SetTextAlignment(TextAlignment.CENTER).SetFontSize(10));
            doc.Add(new Paragraph("\n\n"));
            doc.Add(new Paragraph("_________________")
                .SetTextAlignment(TextAlignment.CENTER));
            doc.Add(new Paragraph("Supervisor")
                .SetTextAlignment(TextAlignment.CENTER).SetFontSize(10));

            await AddFooterToDocument(doc, settings);
            doc.Close();

            return ms.ToArray();
        }

        /// <summary>
        /// Lists the tickets created between the two dates, with optional filtering by lottery,
        /// followed by totals. The result is null only when the date range itself holds no tickets.
        /// When the lottery filter removes every ticket, a report with only the header row and zero
        /// totals is still produced.
        /// </summary>
        public async Task<byte[]> GenerateTicketsReportAsync(DateTime startDate, DateTime endDate, int? lotteryId = null)
        {
            var settings = await _conn.Table<Settings>().FirstOrDefaultAsync();
            if (settings == null) return null;

            // Both bounds are inclusive. An endDate at midnight therefore excludes tickets created
            // later that same day.
            var tickets = await _conn.Table<Ticket>()
                .Where(t => t.CreatedDate >= startDate && t.CreatedDate <= endDate)
                .OrderBy(t => t.CreatedDate)
                .ToListAsync();

            if (!tickets.Any()) return null;

            using var ms = new MemoryStream();
            using var writer = new PdfWriter(ms);
            using var pdfDoc = new PdfDocument(writer);

            // With BrakePage the six-column table is laid out on the 226.77-point roll with
            // 36-point margins, which leaves 154.77 points. Otherwise a US Letter page is used.
            using var doc = new Document(pdfDoc, settings.BrakePage ? new iText.Kernel.Geom.PageSize(226.77f, settings.BrakeSize) : iText.Kernel.Geom.PageSize.LETTER);
            doc.SetMargins(36, 36, 36, 36);

            await AddHeaderToDocument(doc, settings);

            doc.Add(new Paragraph("REPORTE DE TICKETS")
                .SimulateBold()
                .SetTextAlignment(TextAlignment.CENTER)
                .SetFontSize(14));

            doc.Add(new Paragraph($"Período: {startDate:dd/MM/yyyy} - {endDate:dd/MM/yyyy}")
                .SetTextAlignment(TextAlignment.CENTER)
                .SetFontSize(10));

            // The lottery name is shown only when the lottery exists, but the id filter below
            // applies either way.
            if (lotteryId.HasValue)
            {
                var lottery = await _conn.FindAsync<Lottery>(lotteryId.Value);
                if (lottery != null)
                {
                    doc.Add(new Paragraph($"Lotería: {lottery.Name}")
                        .SetTextAlignment(TextAlignment.CENTER)
                        .SetFontSize(10));
                }
            }

            doc.Add(new Paragraph("\n"));

            // The first six AddCell calls form the header row. Each ticket then adds exactly six
            // cells, which keeps the columns aligned.
            var table = new Table(6).SetWidth(UnitValue.CreatePercentValue(100)).SetFixedLayout();
            AddCell(table, "Fecha", true);
            AddCell(table, "Ticket", true);
            AddCell(table, "Monto", true);
            AddCell(table, "Estado", true);
            AddCell(table, "Premio", true);
            AddCell(table, "Fecha Pago", true);

            decimal totalAmount = 0;
            decimal totalPrizes = 0;
            int totalTickets = 0;
            int winningTickets = 0;
            int paidTickets = 0;
            int cancelledTickets = 0;

            foreach (var ticket in tickets)
            {
                if (lotteryId.HasValue)
                {
                    // The filter costs one count query per ticket, and a ticket is kept when any
                    // of its details uses the lottery.
                    var hasLottery = await _conn.Table<TicketDetail>()
                        .Where(d => d.TicketId == ticket.Id && d.LotteryId == lotteryId.Value)
                        .CountAsync() > 0;
                    if (!hasLottery) continue;
                }

                AddCell(table, ticket.CreatedDate.ToString("dd/MM/yyyy HH:mm"), false);
                AddCell(table, ticket.UniqueCode, false);
                AddCell(table, Moneda.Fmt(ticket.TotalAmount,2), false);

                string status = ticket.Status switch
                {
                    TicketStatus.Active => "Activo",
                    TicketStatus.Winner => "Ganador",
                    TicketStatus.Loser => "Perdedor",
                    TicketStatus.Paid => "Pagado",
                    TicketStatus.Cancelled => "Anulado",
                    _ => ""
                };
                AddCell(table, status, false);

                // The prize column shows any stored WinningAmount whatever the status, including
                // for cancelled tickets, even though those are left out of the totals.
                AddCell(table, ticket.WinningAmount.HasValue ? Moneda.Fmt(ticket.WinningAmount.Value,2) : "-", false);
                AddCell(table, ticket.PaidDate?.ToString("dd/MM/yyyy HH:mm") ?? "-", false);

                // Cancelled tickets count only as cancelled. Winner and Paid both count as
                // winning, and Paid also counts as paid. Example: A 10 Active, B 20 Winner with
                // prize 50, C 5 Cancelled gives 2 tickets, sales 30, 1 winner, prizes 50, 1
                // cancelled.
                if (ticket.Status != TicketStatus.Cancelled)
                {
                    totalAmount += ticket.TotalAmount;
                    totalTickets++;
                    if (ticket.Status == TicketStatus.Winner || ticket.Status == TicketStatus.Paid)
                    {
                        winningTickets++;
                        if (ticket.WinningAmount.HasValue) totalPrizes += ticket.WinningAmount.Value;
                    }
                    if (ticket.Status == TicketStatus.Paid) paidTickets++;
                }
                else cancelledTickets++;
            }

            doc.Add(table);

            doc.Add(new Paragraph("\nRESUMEN").SimulateBold());
            var summaryTable = new Table(2).SetWidth(UnitValue.CreatePercentValue(100));
            AddSummaryRow(summaryTable, "Total Tickets", totalTickets.ToString());
            AddSummaryRow(summaryTable, "Total Ventas", Moneda.Fmt(totalAmount,2));
            AddSummaryRow(summaryTable, "Tickets Ganadores", winningTickets.ToString());
            AddSummaryRow(summaryTable, "Total Premios", Moneda.Fmt(totalPrizes,2));
            AddSummaryRow(summaryTable, "Tickets Pagados", paidTickets.ToString());
            AddSummaryRow(summaryTable, "Tickets Anulados", cancelledTickets.ToString());
            // Balance is sales minus prizes and can be negative; the example above gives 30 − 50 =
            // −20.
            AddSummaryRow(summaryTable, "Balance", Moneda.Fmt(totalAmount - totalPrizes,2), true);
            doc.Add(summaryTable);

            await AddFooterToDocument(doc, settings);
            doc.Close();
            return ms.ToArray();
        }

        /// <summary>
        /// Adds one 9-point cell; header cells get a light grey background and simulated bold. The
        /// table wraps to a new row after its column count.
        /// </summary>
        private void AddCell(Table table, string text, bool isHeader = false)
        {
            var cell = new Cell().Add(new Paragraph(text).SetFontSize(9));
            if (isHeader) cell.SetBackgroundColor(ColorConstants.LIGHT_GRAY).SimulateBold();
            table.AddCell(cell);
        }

        /// <summary>
        /// Adds a label cell and a value cell, which together make one row only in a two-column
        /// table; isBold styles both cells.
        /// </summary>
        private void AddSummaryRow(Table table, string label, string value, bool isBold = false)
        {
            var cell1 = new Cell().Add(new Paragraph(label).SetFontSize(10));
            var cell2 = new Cell().Add(new Paragraph(value).SetFontSize(10));
            if (isBold) { cell1.SimulateBold(); cell2.SimulateBold(); }
            table.AddCell(cell1);
            table.AddCell(cell2);
        }

        /// <summary>
        /// Renders preformatted receipt text line by line, with an optional QR code and its text
        /// underneath. There is no database access and no await, so the result is a completed task.
        /// Any exception, including the one raised when ticketText is null, returns null.
        /// </summary>
        public Task<byte[]> GenerateTicketPdfFromTextAsync(string ticketText, string? qrContent = null)
        {
            try
            {
                using var ms = new MemoryStream();
                using var writer = new PdfWriter(ms);
                using var pdfDoc = new PdfDocument(writer);

                // Splitting on \n and trimming a trailing \r from each line handles both LF and
                // CRLF text.
                var lines = ticketText.Split('\n');
                float lineHeight = 14f;
                bool hasQr = !string.IsNullOrWhiteSpace(qrContent);
                // Each line is estimated at 14 points, plus 100, plus 110 when a QR code is added,
                // with a 400 minimum. For example, 20 lines with a QR code give 280 + 100 + 110 =
                // 490, and 20 lines without one give 380, which becomes 400.
                float pageHeight = Math.Max(400, lines.Length * lineHeight + 100 + (hasQr ? 110 : 0));

                var pageSize = new iText.Kernel.Geom.PageSize(226.77f, pageHeight);

                using var doc = new Document(pdfDoc, pageSize);
                doc.SetMargins(5, 5, 5, 5);

                foreach (var line in lines)
                {
                    string cleanLine = line.TrimEnd('\r');
                    
                    // Any line containing --- or === is replaced entirely by a fixed 30-dash rule,
                    // so other text on that line does not appear.
                    if (cleanLine.Contains("---") || cleanLine.Contains("==="))
                    {
                        doc.Add(new Paragraph(new string('-', 30))
                            .SetFontSize(8)
                            .SetTextAlignment(TextAlignment.CENTER));
                    }
                    else if (string.IsNullOrWhiteSpace(cleanLine))
                    {
                        // Blank lines become a 4-point spacer rather than a full-height empty
                        // line, which keeps the receipt compact.
                        doc.Add(new Paragraph(" ").SetFontSize(4));
                    }
                    else
                    {
                        doc.Add(new Paragraph(cleanLine).SetFontSize(9));
                    }
                }

                if (hasQr)
                {
                    // The QR code encodes qrContent exactly, and the same text is printed below it
                    // in 8-point type.
                    var barcode = new BarcodeQRCode(qrContent);
                    var formXObject = barcode.CreateFormXObject(ColorConstants.BLACK, pdfDoc);
                    var qrImage = new Image(formXObject)
                        .SetWidth(80)
                        .SetHeight(80)
                        .SetHorizontalAlignment(iText.Layout.Properties.HorizontalAlignment.CENTER);
                    doc.Add(qrImage);

                    doc.Add(new Paragraph(qrContent)
                        .SetFontSize(8)
                        .SetTextAlignment(TextAlignment.CENTER));
                }

                doc.Close();
                return Task.FromResult(ms.ToArray());
            }
            catch
            {
                // Every failure collapses to a null result, so callers cannot tell a bad input
                // apart from a layout error.
                return Task.FromResult<byte[]>(null);
            }
        }

        /// <summary>
        /// Writes one day-closing block with a title, the close id and date, the ticket count, the
        /// total, and one line per ticket in list order. The count and total are passed in rather
        /// than computed from tickets, so the caller must keep them consistent with the list.
        /// </summary>
        private void WriteCloseDayCopy(Document doc, int totalTickets, decimal totalVendido, CloseRecord rec, List<Ticket> tickets)
        {
            doc.Add(new Paragraph("=== CIERRE DE DÍA ===")
                .SimulateBold()
                .SetTextAlignment(TextAlignment.CENTER));

            doc.Add(new Paragraph($"ID Cierre: {rec.Id}"));
            doc.Add(new Paragraph($"Fecha de Cierre: {rec.DateClosed:dd/MM/yyyy}"));
            doc.Add(new Paragraph($"Tickets Vendidos: {totalTickets}"));
            doc.Add(new Paragraph($"Total Vendido: {Moneda.Fmt(totalVendido,2)}"));
            doc.Add(new Paragraph("====================="));

            foreach (var t in tickets)
            {
                doc.Add(new Paragraph($"Ticket: {t.UniqueCode}, " +
                                    $"Monto: {Moneda.Fmt(t.TotalAmount,2)}, " +
                                    $"Hora: {t.CreatedDate:HH:mm}"));
            }

            doc.Add(new Paragraph("--------------------------------------"));
        }
    }
}
