/*
 * These tests drive Form1 on Ui's UI thread and reach its private buttons and addPictBox through
 * reflection. Pages are made with Ui.AddPage or the Parallel button, and Ui.Boxes always lists the
 * live box first. Any message box is answered by arming Ui.Answer before the click that raises it,
 * because that click blocks until the box closes. Saved output is checked in the per-day subfolder
 * of Form1.saveFolderPath.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LiveBoard.cs_src;
using LiveBoard.Properties;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace LiveBoard.Tests
{
    /// <summary>Pages: adding, selecting, deleting and saving them.</summary>
    public class PageTests
    {
        [Fact]
        public void ParallelAddsNumberedPagesOneSecondApart()
        {
            Ui.WithForm(true, form =>
            {
                Ui.Click(form, "btn_Parallel");
                // Index 1 is the first snapshot, since Ui.Boxes puts the live box at 0.
                Assert.Equal("Page 1", Ui.Boxes(form)[1].labelPicBox.Text);
                Assert.DoesNotContain("btn_Parallel", Ui.Enabled(form));
                // Parallel stays disabled after a click and must come back within 1.5 s.
                Assert.True(Ui.Pump(() => Ui.Enabled(form).Contains("btn_Parallel"), 1500));
                Ui.Click(form, "btn_Parallel");
                Assert.Equal(new[] { "LIVE", "Page 1", "Page 2" }, Ui.Boxes(form).Select(b => b.labelPicBox.Text));
            });
        }

        [Fact]
        public void ParallelStopsAtTenBoxes()
        {
            Ui.WithForm(true, form =>
            {
                // Nine pages plus the live box fill the ten-box limit.
                for (int i = 0; i < 9; i++) Ui.AddPage(form);
                // The timer is armed before the click because the warning is modal; by the time
                // Click returns, seen holds the answered dialog.
                var seen = Ui.Answer("OK");
                Ui.Click(form, "btn_Parallel");
                Assert.Equal(Resources.Warning_Title + "|" + Resources.Warning_ParallelNumMax, seen.Single());
                Assert.Equal(10, Ui.Boxes(form).Count);
            });
        }

        [Fact]
        public void LeftClickTogglesTheSelectionFrame()
        {
            Ui.WithForm(true, form =>
            {
                PictureBox picture = Ui.AddPage(form).a_pictureBox;
                // OnClick is protected, so it is invoked by reflection with a click at (5, 5).
                Action<MouseButtons> click = button => Ui.Call(picture, "OnClick", new MouseEventArgs(button, 1, 5, 5, 0));
                click(MouseButtons.Left);
                Assert.True(Ui.Boxes(form)[1].isSelected);
                // A right click leaves the selection as it is.
                click(MouseButtons.Right);
                Assert.True(Ui.Boxes(form)[1].isSelected);
                click(MouseButtons.Left);
                Assert.False(Ui.Boxes(form)[1].isSelected);
            });
        }

        [Fact]
        public void DeleteAsksForUnsavedPagesKeepsTheLiveBoxAndRenumbers()
        {
            Ui.WithForm(true, form =>
            {
                MyPictureBox first = Ui.AddPage(form), second = Ui.AddPage(form), third = Ui.AddPage(form);
                first.isSaved = true;
                // Only the second page is both selected and unsaved, and that alone must trigger
                // the warning; the live box is selected too.
                first.isSelected = second.isSelected = Ui.Boxes(form)[0].isSelected = true;
                var seen = Ui.Answer("Cancel");
                Ui.Click(form, "btn_Del");
                Assert.Equal(Resources.Warning_Title + "|" + Resources.Warning_Delete, seen.Single());
                // Cancel deletes nothing, so all four boxes remain.
                Assert.Equal(4, Ui.Boxes(form).Count);

                Ui.Answer("OK");
                Ui.Click(form, "btn_Del");
                Assert.Equal(new[] { "LIVE", "Page 1" }, Ui.Boxes(form).Select(b => b.labelPicBox.Text));
                // The live box survives deletion even though it was selected. The third page is
                // the same instance, relabelled from Page 3 to Page 1.
                Assert.Same(third, Ui.Boxes(form)[1]);
            });
        }

        [Fact]
        public void SaveWritesSelectedPagesAsJpegAndAddsTheLiveView()
        {
            Ui.WithForm(true, form =>
            {
                var seen = Ui.Answer("OK");
                Ui.Click(form, "btn_Save");
                Assert.Equal(Resources.Warning_Title + "|" + Resources.Warning_SelectImg, seen.Single());

                MyPictureBox page = Ui.AddPage(form);
                // More than a second passes between the page's creation and the save, which also
                // adds a box for the live view.
                Ui.Wait(1100);
                page.isSelected = Ui.Boxes(form)[0].isSelected = true;
                Ui.Click(form, "btn_Save");
                string[] files = Directory.GetFiles(Ui.Dated(Form1.saveFolderPath), "*.jpg");
                // Two files are written: the selected page and a snapshot of the selected live
                // view.
                Assert.Equal(2, files.Length);
                Assert.Contains(Path.Combine(Ui.Dated(Form1.saveFolderPath), page.Name + ".jpg"), files);
                foreach (string file in files)
                    using (var image = Image.FromFile(file)) Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
                // Saving the live view adds its snapshot as a new box, giving live, page and
                // snapshot.
                Assert.Equal(3, Ui.Boxes(form).Count);
                Assert.All(Ui.Boxes(form).Skip(1), b => Assert.True(b.isSaved));
                // A save clears every selection, including the live box's.
                Assert.All(Ui.Boxes(form), b => Assert.False(b.isSelected));
            });
        }

        [Fact]
        public void SaveAsPdfPutsPagesOnA4WithTheLiveViewLast()
        {
            Ui.WithForm(true, form =>
            {
                Form1.imgFileFormat = "PDF";
                // A separate folder keeps the JPEG test's files out of the PDF count below.
                Form1.saveFolderPath = Path.Combine(Ui.Dir, "pdf");
                MyPictureBox page = Ui.AddPage(form);
                page.isSelected = true;
                Ui.Click(form, "btn_Save");
                string single = Path.Combine(Ui.Dated(Form1.saveFolderPath), page.Name + ".pdf");
                // One selected page gives a one-page PDF named after the page.
                Assert.Equal(1, PdfReader.Open(single, PdfDocumentOpenMode.Import).PageCount);

                Ui.DrawFrame(false);
                Ui.Wait(1100);
                // The dark centre shows that the live box now holds the empty room and differs
                // from the bright page.
                Assert.InRange(Ui.Lum(Ui.Boxes(form)[0].Image, 0.5, 0.5), 0, 79);
                Ui.Boxes(form)[0].isSelected = page.isSelected = true;
                Ui.Click(form, "btn_Save");
                // The second save's file is whichever PDF is not the first one.
                string both = Directory.GetFiles(Ui.Dated(Form1.saveFolderPath), "*.pdf").Single(f => f != single);
                PdfDocument pdf = PdfReader.Open(both, PdfDocumentOpenMode.Import);
                Assert.Equal(2, pdf.PageCount);
                // 842 points is the A4 height (297 mm), rounded.
                Assert.All(pdf.Pages.Cast<PdfPage>(), p => Assert.Equal(842, (int)Math.Round(p.Height.Point)));
                Assert.InRange(Ui.Lum(PageImage(pdf.Pages[0]), 0.5, 0.5), 201, 255);
                // The bright page comes first and the dark live view comes last.
                Assert.InRange(Ui.Lum(PageImage(pdf.Pages[1]), 0.5, 0.5), 0, 79);
            });
        }

        /// <summary>
        /// Takes the first XObject on the page as its image and decodes the raw stream with
        /// System.Drawing, so the stream must be in a format Bitmap can read.
        /// </summary>
        static Bitmap PageImage(PdfPage page)
        {
            PdfDictionary images = page.Resources.Elements.GetDictionary("/XObject");
            var image = (PdfDictionary)((PdfSharp.Pdf.Advanced.PdfReference)images.Elements.Values.First()).Value;
            return new Bitmap(new MemoryStream(image.Stream.Value));
        }
    }
}
