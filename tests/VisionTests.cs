/*
 * Tests the Vision wrapper, through the shared VisionLibrary.vision instance, on images written as
 * 24-bit BMP files into temporary folders. The wrappers are expected to return 1 on success and 0
 * for the null inputs tried here, while ReadImage returns -1 for a missing file. Beside these
 * codes, the tests check the objects, window part and text state that HWindowControl and its
 * HalconWindow expose after each call. The window tests create controls directly, hence the need
 * for an X display.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using DrariRia;
using HalconDotNet;
using Xunit;

namespace HM.Tests
{
    // Vision through the HALCON stand-in; the window controls need an X display (xvfb-run).
    public class VisionTests
    {
        /// <summary>
        /// Every test uses this one shared instance rather than a fresh object.
        /// </summary>
        private readonly Vision vision = VisionLibrary.vision;

        private static string WriteBitmap(string folder, string name, int width, int height)
        {
            string file = Path.Combine(folder, name);
            using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                bitmap.SetPixel(1, 1, Color.FromArgb(10, 20, 30));
                bitmap.Save(file, ImageFormat.Bmp);
            }
            return file;
        }

        private HObject ReadImage(int width, int height)
        {
            // Fails the test unless the read returns 1, so callers always receive a loaded image.
            Assert.Equal(1, vision.ReadImage(WriteBitmap(TempFolder.Create(), "image.bmp", width, height), out HObject image));
            return image;
        }

        private static double[] Part(HWindowControl control)
        {
            // The part holds row1, column1, row2, column2 in HALCON's order; each value is copied
            // into a double array so whole parts compare with Assert.Equal.
            HTuple part = control.HalconWindow.Part;
            double[] values = new double[part.Length];
            for (int i = 0; i < part.Length; i++)
                values[i] = (double)part[i];
            return values;
        }

        [Fact]
        public void ReadImage_GivesTheFileImageAndMinusOneForAMissingFile()
        {
            string folder = TempFolder.Create();
            Assert.Equal(1, vision.ReadImage(WriteBitmap(folder, "part.bmp", 64, 48), out HObject image));
            Assert.Equal(1, vision.GetImageSize(image, out HTuple width, out HTuple height));
            Assert.Equal(64, (int)width);
            Assert.Equal(48, (int)height);

            Assert.Equal(-1, vision.ReadImage(Path.Combine(folder, "missing.bmp"), out image));
            Assert.Null(image);
            Assert.Equal(0, vision.GetImageSize(null, out width, out height));
        }

        [Fact]
        public void HWindowsShow_FitsTheWindowPartToWideAndTallImages()
        {
            HWindowControl control = new HWindowControl { Width = 400, Height = 300 };
            HObject wide = ReadImage(800, 200);
            HObject tall = ReadImage(200, 600);

            // wide: proportion 800/400 = 2 > 200/300, rows centred: -(300*2 - 200)/2 = -200
            vision.HWindowsShow(control, new List<HObject> { wide, null }, true);
            // Only the non-null entry of the list is displayed; rows run from -200 to 400, a span
            // of 600 = 300 * 2, and columns from 0 to 800.
            Assert.Equal(new double[] { -200, 0, 400, 800 }, Part(control));
            Assert.Equal(new[] { wide }, control.HalconWindow.Objects);

            // tall: proportion 600/300 = 2 > 200/400, columns centred: -(400*2 - 200)/2 = -300
            vision.HWindowsShow(control, tall, true);
            // Columns run from -300 to 500, a span of 800 = 400 * 2, around the 200 image columns.
            Assert.Equal(new double[] { 0, -300, 600, 500 }, Part(control));
            Assert.Equal(new[] { tall }, control.HalconWindow.Objects);

            // With false the earlier part is kept and only the displayed object changes.
            vision.HWindowsShow(control, wide, false);
            Assert.Equal(new double[] { 0, -300, 600, 500 }, Part(control));
            Assert.Equal(new[] { wide }, control.HalconWindow.Objects);

            // A null or an empty list leaves the window as it was, still showing wide.
            vision.HWindowsShow(control, (List<HObject>)null, true);
            vision.HWindowsShow(control, new List<HObject>(), true);
            Assert.Equal(new[] { wide }, control.HalconWindow.Objects);
        }

        [Fact]
        public void Disp_message_PutsTextColourAndPositionOnTheWindow()
        {
            HWindowControl control = new HWindowControl { Width = 320, Height = 240 };
            // Reading Handle makes the control create its native window before any text is drawn.
            Assert.NotEqual(System.IntPtr.Zero, control.Handle);

            // This overload takes row, column, colour and text, and sets the font checked below.
            vision.Disp_message(control, 20, 30, "red", "NG");
            HWindow window = control.HalconWindow;
            Assert.Equal(("NG", "red", 20, 30), (window.Text, window.Color, window.TextRow, window.TextColumn));
            Assert.Equal("新宋体-24", window.Font);

            // In this overload a row of -1 is replaced by 12, while the given column is kept.
            vision.Disp_message(window, "OK", "window", -1, 50, "green", "false");
            Assert.Equal(("OK", "green", 12, 50), (window.Text, window.Color, window.TextRow, window.TextColumn));

            // An empty colour keeps the earlier green, and a column of -1 is also replaced by 12.
            vision.Disp_message(window, "keep colour", "image", 5, -1, "", new HTuple());
            Assert.Equal(("keep colour", "green", 5, 12), (window.Text, window.Color, window.TextRow, window.TextColumn));

            // An empty HTuple as row leaves text and colour unchanged, so nothing is displayed.
            vision.Disp_message(window, "not shown", "window", new HTuple(), 5, "blue", "true");
            Assert.Equal(("keep colour", "green"), (window.Text, window.Color));
        }

        [Fact]
        public void WriteImageDumpTupleAndCalibration_WriteTheirFiles()
        {
            string folder = TempFolder.Create();
            HObject image = ReadImage(40, 30);

            // Saving under a name without extension yields saved.bmp, read back here with its 40 x
            // 30 size.
            Assert.Equal(1, vision.WriteImage(image, Path.Combine(folder, "saved")));
            Assert.Equal(1, vision.ReadImage(Path.Combine(folder, "saved.bmp"), out HObject saved));
            vision.GetImageSize(saved, out HTuple width, out HTuple height);
            Assert.Equal((40, 30), ((int)width, (int)height));

            HWindowControl control = new HWindowControl { Width = 160, Height = 120 };
            // The window dump is written as window.png at the control's size, 160 x 120; writing a
            // null image returns 0.
            Assert.Equal(1, vision.WriteJPGImage(control.HalconWindow, Path.Combine(folder, "window")));
            using (Bitmap dump = new Bitmap(Path.Combine(folder, "window.png")))
                Assert.Equal(new Size(160, 120), dump.Size);
            Assert.Equal(0, vision.WriteImage(null, Path.Combine(folder, "none")));

            // The tuple mixes an integer, a negative double, a repeating fraction and a string, so
            // the file round trip covers each type; TupleEqual yields 1 when every element
            // matches.
            HTuple tuple = ((HTuple)3).TupleConcat(-2.5).TupleConcat(1.0 / 3).TupleConcat("mark");
            vision.WriteTuple(tuple, Path.Combine(folder, "values.tup"));
            Assert.Equal(1, vision.ReadTuple(Path.Combine(folder, "values.tup"), out HTuple read));
            Assert.Equal(1, (int)read.TupleEqual(tuple));
            Assert.Equal(0, vision.ReadTuple(Path.Combine(folder, "missing.tup"), out read));

            HTuple points = ((HTuple)0).TupleConcat(10).TupleConcat(20);
            // With identical point sets the calibration returns 1 and saves its file, while a null
            // first argument returns 0.
            Assert.Equal(1, vision.SaveCalibrat(points, points, points, points, out HTuple homMat2D, Path.Combine(folder, "calib.tup")));
            Assert.True(File.Exists(Path.Combine(folder, "calib.tup")));
            Assert.Equal(0, vision.SaveCalibrat(null, points, points, points, out homMat2D, Path.Combine(folder, "none.tup")));
        }

        [Fact]
        public void RegionWrappers_ReturnZeroOnTheirNullChecksAndOneWhenTheOperatorRuns()
        {
            HObject image = ReadImage(32, 32);
            // On a null image Threshold returns 0 and leaves the region null; AffineTransImage
            // also returns 0 for a null image.
            Assert.Equal(0, vision.Threshold(null, out HObject region, 100, 255));
            Assert.Null(region);
            Assert.Equal(1, vision.Threshold(image, out region, 100, 255));
            Assert.NotNull(region);
            Assert.Equal(1, vision.ClosingCircle(region, out HObject closed, 3.5));
            Assert.NotNull(closed);
            Assert.Equal(0, vision.AffineTransImage(null, out HObject affine, new HTuple(), "constant", "false"));
        }
    }
}
