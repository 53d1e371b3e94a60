/*
 * Checks that PrintingSettings.CreateDocument copies landscape orientation and A3 paper from its
 * page settings into a spreadsheet control's document, and that it centres the sheet horizontally.
 * It saves the workbook to a temporary xlsx and reads the first sheet's print setup back with
 * NPOI.
 */
using System.Drawing.Printing;
using System.IO;
using DevExpress.XtraSpreadsheet;
using Jalmevik.Forest.Tiger;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Tests
{
    public class PrintingSettingsTests
    {
        [Fact]
        public void CreateDocumentGivesTheSpreadsheetThePaperAndOrientationOfThePageSettings()
        {
            var settings = new PrintingSettings();
            settings.PrintingSystem.PageSettings.Landscape = true;
            settings.PrintingSystem.PageSettings.PaperKind = PaperKind.A3;
            var spc = new SpreadsheetControl();
            spc.Document.Worksheets[0][0, 0].Value = "商品名称";
            settings.CreateDocument(spc);
            string file = Path.Combine(Path.GetTempPath(), "print_settings_test.xlsx");
            spc.SaveDocument(file);
            using (var fs = File.OpenRead(file))
            {
                // Reading the saved file with a separate library checks what the xlsx actually
                // holds, not only the control's in-memory settings.
                var sheet = new XSSFWorkbook(fs).GetSheetAt(0);
                Assert.True(sheet.PrintSetup.Landscape);
                // NPOI exposes the paper size as a short, so the PaperKind value is cast before
                // comparing.
                Assert.Equal((short)PaperKind.A3, sheet.PrintSetup.PaperSize);
                Assert.True(sheet.HorizontallyCenter);
            }
        }
    }
}
