// Stand-in for MVTec HALCON's operator set (HOperatorSet). HALCON's engine is not rebuilt here:
// the image operators (read, generate, size, pointers, write, window dump), the tuple files and the
// window operators do their work; every other operator only hands back new empty objects,
// handles and tuples, and no image processing is done.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace HalconDotNet
{
    public class HOperatorSet
    {
        private static long lastHandle;

        private static HObject Empty(params HObject[] inputs)
        {
            if (inputs.Any(i => i == null))
                throw new HOperatorException("input object not initialized");
            return new HObject();
        }

        private static HTuple NewHandle()
        {
            // Handles here are consecutive integers from one shared counter. The model, OCR and
            // bar-code operators below never look at the handles they are given, so any value is
            // accepted where HALCON would reject an unknown handle.
            return Interlocked.Increment(ref lastHandle);
        }

        private static HObject Image(HObject image)
        {
            if (image == null || !image.IsImage)
                throw new HOperatorException("input object is not an image");
            return image;
        }

        private static HWindow Window(HTuple windowHandle)
        {
            HWindow window = windowHandle.Single() as HWindow;
            if (window == null)
                throw new HOperatorException("not a window handle");
            return window;
        }

        /// <summary>
        /// Any pixel type other than "byte" throws here, while HALCON also creates images of other
        /// types such as "uint2" or "real".
        /// </summary>
        private static void CheckByteType(HTuple type)
        {
            if ((string)type != "byte")
                throw new HOperatorException("only byte images are supported");
        }

        private static byte[] Copy(HTuple pixelPointer, int length)
        {
            byte[] plane = new byte[length];
            Marshal.Copy(pixelPointer.ToIntPtr(), plane, 0, length);
            return plane;
        }

        // Image files and memory

        public static void ReadImage(out HObject image, HTuple fileName)
        {
            // Decoding is left to GDI+ through Bitmap, so a missing or unreadable file throws the
            // Bitmap constructor's exception instead of an HOperatorException as in HALCON.
            using (Bitmap bitmap = new Bitmap((string)fileName))
            {
                bool gray = bitmap.PixelFormat == PixelFormat.Format8bppIndexed
                    && bitmap.Palette.Entries.All(c => c.R == c.G && c.G == c.B);
                int width = bitmap.Width, height = bitmap.Height;
                PixelFormat format = gray ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, format);
                byte[] row = new byte[Math.Abs(data.Stride)];
                byte[][] channels = Enumerable.Range(0, gray ? 1 : 3).Select(c => new byte[width * height]).ToArray();
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                    for (int x = 0; x < width; x++)
                    {
                        if (gray)
                            channels[0][y * width + x] = bitmap.Palette.Entries[row[x]].R;
                        else
                            for (int c = 0; c < 3; c++)
                                channels[c][y * width + x] = row[x * 3 + 2 - c];
                    }
                }
                bitmap.UnlockBits(data);
                image = new HObject(width, height, channels);
            }
        }

        /// <summary>
        /// fillColor is ignored, while HALCON uses it for pixels outside the image domain.
        /// </summary>
        public static void WriteImage(HObject image, HTuple format, HTuple fillColor, HTuple fileName)
        {
            Image(image);
            string extension = (string)format == "jpeg" ? "jpg" : (string)format;
            ImageFormat imageFormat;
            switch (extension)
            {
                case "bmp": imageFormat = ImageFormat.Bmp; break;
                case "png": imageFormat = ImageFormat.Png; break;
                case "jpg": imageFormat = ImageFormat.Jpeg; break;
                case "tiff": imageFormat = ImageFormat.Tiff; break;
                default: throw new HOperatorException("unknown image format " + format);
            }
            string file = fileName;
            if (!file.EndsWith("." + extension, StringComparison.OrdinalIgnoreCase))
                file += "." + extension;
            bool gray = image.Channels.Length == 1;
            using (Bitmap bitmap = new Bitmap(image.Width, image.Height, gray ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb))
            {
                if (gray)
                {
                    ColorPalette palette = bitmap.Palette;
                    for (int i = 0; i < 256; i++)
                        palette.Entries[i] = Color.FromArgb(i, i, i);
                    bitmap.Palette = palette;
                }
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                byte[] row = new byte[Math.Abs(data.Stride)];
                for (int y = 0; y < image.Height; y++)
                {
                    for (int x = 0; x < image.Width; x++)
                    {
                        if (gray)
                            row[x] = image.Channels[0][y * image.Width + x];
                        else
                            for (int c = 0; c < 3; c++)
                                row[x * 3 + 2 - c] = image.Channels[Math.Min(c, image.Channels.Length - 1)][y * image.Width + x];
                    }
                    Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
                }
                bitmap.UnlockBits(data);
                bitmap.Save(file, imageFormat);
            }
        }

        public static void GenImage1(out HObject image, HTuple type, HTuple width, HTuple height, HTuple pixelPointer)
        {
            CheckByteType(type);
            image = new HObject((int)width, (int)height, new[] { Copy(pixelPointer, (int)width * (int)height) });
        }

        public static void GenImage3(out HObject imageRGB, HTuple type, HTuple width, HTuple height, HTuple pixelPointerRed, HTuple pixelPointerGreen, HTuple pixelPointerBlue)
        {
            CheckByteType(type);
            int length = (int)width * (int)height;
            imageRGB = new HObject((int)width, (int)height, new[] { Copy(pixelPointerRed, length), Copy(pixelPointerGreen, length), Copy(pixelPointerBlue, length) });
        }

        /// <summary>
        /// bitsPerChannel and bitShift are ignored and every channel is taken as one byte at the
        /// position of 'r', 'g' or 'b' in colorFormat, while HALCON uses them to unpack wider or
        /// shifted channel values.
        /// </summary>
        public static void GenImageInterleaved(out HObject imageRGB, HTuple pixelPointer, HTuple colorFormat, HTuple originalWidth, HTuple originalHeight, HTuple alignment, HTuple type, HTuple imageWidth, HTuple imageHeight, HTuple startRow, HTuple startColumn, HTuple bitsPerChannel, HTuple bitShift)
        {
            CheckByteType(type);
            string order = colorFormat;
            int pixelBytes = order.Length;
            int stride = (int)originalWidth * pixelBytes;
            if ((int)alignment > 0)
                stride = (stride + (int)alignment - 1) / (int)alignment * (int)alignment;
            byte[] source = Copy(pixelPointer, stride * (int)originalHeight);
            int width = (int)imageWidth > 0 ? (int)imageWidth : (int)originalWidth;
            int height = (int)imageHeight > 0 ? (int)imageHeight : (int)originalHeight;
            byte[][] channels = { new byte[width * height], new byte[width * height], new byte[width * height] };
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    for (int c = 0; c < 3; c++)
                        channels[c][y * width + x] = source[(y + (int)startRow) * stride + (x + (int)startColumn) * pixelBytes + order.IndexOf("rgb"[c])];
            imageRGB = new HObject(width, height, channels);
        }

        public static void GetImageSize(HObject image, out HTuple width, out HTuple height)
        {
            Image(image);
            width = image.Width;
            height = image.Height;
        }

        public static void GetImagePointer3(HObject imageRGB, out HTuple pointerRed, out HTuple pointerGreen, out HTuple pointerBlue, out HTuple type, out HTuple width, out HTuple height)
        {
            if (Image(imageRGB).Channels.Length != 3)
                throw new HOperatorException("image has not three channels");
            IntPtr[] pointers = imageRGB.Pin();
            pointerRed = pointers[0];
            pointerGreen = pointers[1];
            pointerBlue = pointers[2];
            type = "byte";
            width = imageRGB.Width;
            height = imageRGB.Height;
        }

        /// <summary>
        /// No channels are split out, unlike HALCON: all three results are empty objects, so
        /// calling GetImageSize on any of them throws.
        /// </summary>
        public static void Decompose3(HObject multiChannelImage, out HObject image1, out HObject image2, out HObject image3)
        {
            image1 = Empty(multiChannelImage);
            image2 = new HObject();
            image3 = new HObject();
        }

        // Tuple files: one element a line, its type first (i integer, r real, s string)

        public static void WriteTuple(HTuple tuple, HTuple fileName)
        {
            File.WriteAllLines(fileName, tuple.Elements.Select(e =>
                e is double real ? "r " + real.ToString("R", CultureInfo.InvariantCulture)
                : (e is long ? "i " : "s ") + Convert.ToString(e, CultureInfo.InvariantCulture)));
        }

        public static void ReadTuple(HTuple fileName, out HTuple tuple)
        {
            tuple = new HTuple(File.ReadAllLines(fileName).Select(line =>
                line[0] == 'i' ? (object)long.Parse(line.Substring(2), CultureInfo.InvariantCulture)
                : line[0] == 'r' ? (object)double.Parse(line.Substring(2), CultureInfo.InvariantCulture)
                : line.Substring(2)));
        }

        // Windows

        public static void SetPart(HTuple windowHandle, HTuple row1, HTuple column1, HTuple row2, HTuple column2)
        {
            Window(windowHandle).Part = row1.TupleConcat(column1).TupleConcat(row2).TupleConcat(column2);
        }

        public static void DispObj(HObject objectVal, HTuple windowHandle)
        {
            if (objectVal == null)
                throw new HOperatorException("input object not initialized");
            Window(windowHandle).Objects.Add(objectVal);
        }

        /// <summary>
        /// coordSystem, genParamName and genParamValue are ignored, and only the first color is
        /// used.
        /// </summary>
        public static void DispText(HTuple windowHandle, HTuple stringVal, HTuple coordSystem, HTuple row, HTuple column, HTuple color, HTuple genParamName, HTuple genParamValue)
        {
            HWindow window = Window(windowHandle);
            if (color.Length > 0)
                window.SetColor(color[0]);
            window.SetTposition((int)row, (int)column);
            window.Text = string.Join("\n", stringVal.Elements);
        }

        /// <summary>
        /// Always gives zero-filled channels of the window's size, not the displayed contents that
        /// HALCON captures.
        /// </summary>
        public static void DumpWindowImage(out HObject image, HTuple windowHandle)
        {
            HWindow window = Window(windowHandle);
            int length = window.Width * window.Height;
            image = new HObject(window.Width, window.Height, new[] { new byte[length], new byte[length], new byte[length] });
        }

        // Regions, filters and transforms: new empty results

        public static void Threshold(HObject image, out HObject region, HTuple minGray, HTuple maxGray)
        {
            region = Empty(image);
        }

        public static void BinaryThreshold(HObject image, out HObject region, HTuple method, HTuple lightDark, out HTuple usedThreshold)
        {
            region = Empty(image);
            usedThreshold = new HTuple();
        }

        public static void ReduceDomain(HObject image, HObject region, out HObject imageReduced)
        {
            imageReduced = Empty(image, region);
        }

        public static void Union1(HObject region, out HObject regionUnion)
        {
            regionUnion = Empty(region);
        }

        public static void Union2(HObject region1, HObject region2, out HObject regionUnion)
        {
            regionUnion = Empty(region1, region2);
        }

        public static void ZoomImageFactor(HObject image, out HObject imageZoomed, HTuple scaleWidth, HTuple scaleHeight, HTuple interpolation)
        {
            imageZoomed = Empty(image);
        }

        public static void Emphasize(HObject image, out HObject imageEmphasize, HTuple maskWidth, HTuple maskHeight, HTuple factor)
        {
            imageEmphasize = Empty(image);
        }

        public static void MeanImage(HObject image, out HObject imageMean, HTuple maskWidth, HTuple maskHeight)
        {
            imageMean = Empty(image);
        }

        public static void ScaleImageMax(HObject image, out HObject imageScaleMax)
        {
            imageScaleMax = Empty(image);
        }

        public static void Connection(HObject region, out HObject connectedRegions)
        {
            connectedRegions = Empty(region);
        }

        public static void SelectShape(HObject regions, out HObject selectedRegions, HTuple features, HTuple operation, HTuple min, HTuple max)
        {
            selectedRegions = Empty(regions);
        }

        public static void ShapeTrans(HObject region, out HObject regionTrans, HTuple type)
        {
            regionTrans = Empty(region);
        }

        public static void FillUp(HObject region, out HObject regionFillUp)
        {
            regionFillUp = Empty(region);
        }

        public static void OpeningCircle(HObject region, out HObject regionOpening, HTuple radius)
        {
            regionOpening = Empty(region);
        }

        public static void DilationCircle(HObject region, out HObject regionDilation, HTuple radius)
        {
            regionDilation = Empty(region);
        }

        public static void ClosingCircle(HObject region, out HObject regionClosing, HTuple radius)
        {
            regionClosing = Empty(region);
        }

        public static void OpeningRectangle1(HObject region, out HObject regionOpening, HTuple width, HTuple height)
        {
            regionOpening = Empty(region);
        }

        public static void ClosingRectangle1(HObject region, out HObject regionClosing, HTuple width, HTuple height)
        {
            regionClosing = Empty(region);
        }

        public static void PartitionRectangle(HObject region, out HObject partitioned, HTuple width, HTuple height)
        {
            partitioned = Empty(region);
        }

        public static void SortRegion(HObject regions, out HObject sortedRegions, HTuple sortMode, HTuple order, HTuple rowOrCol)
        {
            sortedRegions = Empty(regions);
        }

        public static void SelectObj(HObject objects, out HObject objectSelected, HTuple index)
        {
            objectSelected = Empty(objects);
        }

        /// <summary>
        /// number is an empty tuple rather than HALCON's object count, so a cast such as
        /// (int)number throws in HTuple.Single.
        /// </summary>
        public static void CountObj(HObject objects, out HTuple number)
        {
            Empty(objects);
            number = new HTuple();
        }

        /// <summary>
        /// area, row and column come back empty instead of one value per region as in HALCON.
        /// </summary>
        public static void AreaCenter(HObject regions, out HTuple area, out HTuple row, out HTuple column)
        {
            Empty(regions);
            area = new HTuple();
            row = new HTuple();
            column = new HTuple();
        }

        public static void SmallestRectangle1(HObject regions, out HTuple row1, out HTuple column1, out HTuple row2, out HTuple column2)
        {
            Empty(regions);
            row1 = new HTuple();
            column1 = new HTuple();
            row2 = new HTuple();
            column2 = new HTuple();
        }

        /// <summary>
        /// No cross contour is made; the result is an empty object.
        /// </summary>
        public static void GenCrossContourXld(out HObject cross, HTuple row, HTuple column, HTuple size, HTuple angle)
        {
            cross = new HObject();
        }

        /// <summary>
        /// This and the HomMat2d operators below return an empty tuple, not HALCON's six-element
        /// matrix, and AffineTransPoint2d returns empty qx and qy.
        /// </summary>
        public static void VectorAngleToRigid(HTuple row1, HTuple column1, HTuple angle1, HTuple row2, HTuple column2, HTuple angle2, out HTuple homMat2D)
        {
            homMat2D = new HTuple();
        }

        public static void VectorToHomMat2d(HTuple px, HTuple py, HTuple qx, HTuple qy, out HTuple homMat2D)
        {
            homMat2D = new HTuple();
        }

        public static void HomMat2dIdentity(out HTuple homMat2DIdentity)
        {
            homMat2DIdentity = new HTuple();
        }

        public static void HomMat2dTranslate(HTuple homMat2D, HTuple tx, HTuple ty, out HTuple homMat2DTranslate)
        {
            homMat2DTranslate = new HTuple();
        }

        public static void HomMat2dRotate(HTuple homMat2D, HTuple phi, HTuple px, HTuple py, out HTuple homMat2DRotate)
        {
            homMat2DRotate = new HTuple();
        }

        public static void AffineTransPoint2d(HTuple homMat2D, HTuple px, HTuple py, out HTuple qx, out HTuple qy)
        {
            qx = new HTuple();
            qy = new HTuple();
        }

        public static void AffineTransImage(HObject image, out HObject imageAffineTrans, HTuple homMat2D, HTuple interpolation, HTuple adaptImageSize)
        {
            imageAffineTrans = Empty(image);
        }

        public static void AffineTransRegion(HObject region, out HObject regionAffineTrans, HTuple homMat2D, HTuple interpolate)
        {
            regionAffineTrans = Empty(region);
        }

        public static void AffineTransContourXld(HObject contours, out HObject contoursAffineTrans, HTuple homMat2D)
        {
            contoursAffineTrans = Empty(contours);
        }

        // Shape and variation models: new handles and empty results

        public static void InspectShapeModel(HObject image, out HObject modelImages, out HObject modelRegions, HTuple numLevels, HTuple contrast)
        {
            modelImages = Empty(image);
            modelRegions = new HObject();
        }

        /// <summary>
        /// Only the null check on template is made and no model is built; the handle just comes
        /// from the counter.
        /// </summary>
        public static void CreateShapeModel(HObject template, HTuple numLevels, HTuple angleStart, HTuple angleExtent, HTuple angleStep, HTuple optimization, HTuple metric, HTuple contrast, HTuple minContrast, out HTuple modelID)
        {
            Empty(template);
            modelID = NewHandle();
        }

        /// <summary>
        /// Always reports no matches: row, column, angle and score are empty, unlike HALCON.
        /// </summary>
        public static void FindShapeModel(HObject image, HTuple modelID, HTuple angleStart, HTuple angleExtent, HTuple minScore, HTuple numMatches, HTuple maxOverlap, HTuple subPixel, HTuple numLevels, HTuple greediness, out HTuple row, out HTuple column, out HTuple angle, out HTuple score)
        {
            Empty(image);
            row = new HTuple();
            column = new HTuple();
            angle = new HTuple();
            score = new HTuple();
        }

        public static void GetShapeModelContours(out HObject modelContours, HTuple modelID, HTuple level)
        {
            modelContours = new HObject();
        }

        /// <summary>
        /// fileName is neither opened nor checked, so a missing file still yields a handle, where
        /// HALCON fails.
        /// </summary>
        public static void ReadShapeModel(HTuple fileName, out HTuple modelID)
        {
            modelID = NewHandle();
        }

        /// <summary>
        /// Writes no file, unlike HALCON.
        /// </summary>
        public static void WriteShapeModel(HTuple modelID, HTuple fileName)
        {
        }

        public static void CreateVariationModel(HTuple width, HTuple height, HTuple type, HTuple mode, out HTuple modelID)
        {
            modelID = NewHandle();
        }

        public static void TrainVariationModel(HObject images, HTuple modelID)
        {
            Empty(images);
        }

        /// <summary>
        /// Does nothing, like ClearTrainDataVariationModel and the Clear operators below, which
        /// also release nothing.
        /// </summary>
        public static void PrepareVariationModel(HTuple modelID, HTuple absThreshold, HTuple varThreshold)
        {
        }

        public static void CompareVariationModel(HObject image, out HObject region, HTuple modelID)
        {
            region = Empty(image);
        }

        /// <summary>
        /// Both results are empty objects, not the trained mean and variation images.
        /// </summary>
        public static void GetVariationModel(out HObject image, out HObject varImage, HTuple modelID)
        {
            image = new HObject();
            varImage = new HObject();
        }

        public static void ClearTrainDataVariationModel(HTuple modelID)
        {
        }

        public static void ReadVariationModel(HTuple fileName, out HTuple modelID)
        {
            modelID = NewHandle();
        }

        /// <summary>
        /// Writes no file, unlike HALCON.
        /// </summary>
        public static void WriteVariationModel(HTuple modelID, HTuple fileName)
        {
        }

        // OCR: new handles and empty results

        public static void AppendOcrTrainf(HObject character, HObject image, HTuple classVal, HTuple trainingFile)
        {
            Empty(character, image);
        }

        /// <summary>
        /// The names and count come back empty whatever the training file holds.
        /// </summary>
        public static void ReadOcrTrainfNames(HTuple trainingFile, out HTuple characterNames, out HTuple characterCount)
        {
            characterNames = new HTuple();
            characterCount = new HTuple();
        }

        public static void CreateOcrClassMlp(HTuple widthCharacter, HTuple heightCharacter, HTuple interpolation, HTuple features, HTuple characters, HTuple numHidden, HTuple preprocessing, HTuple numComponents, HTuple randSeed, out HTuple OCRHandle)
        {
            OCRHandle = NewHandle();
        }

        /// <summary>
        /// No training happens, and error and errorLog are empty.
        /// </summary>
        public static void TrainfOcrClassMlp(HTuple OCRHandle, HTuple trainingFile, HTuple maxIterations, HTuple weightTolerance, HTuple errorTolerance, out HTuple error, out HTuple errorLog)
        {
            error = new HTuple();
            errorLog = new HTuple();
        }

        /// <summary>
        /// Writes no file, unlike HALCON.
        /// </summary>
        public static void WriteOcrClassMlp(HTuple OCRHandle, HTuple fileName)
        {
        }

        public static void ClearOcrClassMlp(HTuple OCRHandle)
        {
        }

        public static void ReadOcrClassMlp(HTuple fileName, out HTuple OCRHandle)
        {
            OCRHandle = NewHandle();
        }

        /// <summary>
        /// classVal and confidence are always empty, so no character is ever recognized.
        /// </summary>
        public static void DoOcrSingleClassMlp(HObject character, HObject image, HTuple OCRHandle, HTuple num, out HTuple classVal, out HTuple confidence)
        {
            Empty(character, image);
            classVal = new HTuple();
            confidence = new HTuple();
        }

        // Bar codes: new handles and empty results

        public static void CreateBarCodeModel(HTuple genParamName, HTuple genParamValue, out HTuple barCodeHandle)
        {
            barCodeHandle = NewHandle();
        }

        public static void SetBarCodeParam(HTuple barCodeHandle, HTuple genParamName, HTuple genParamValue)
        {
        }

        /// <summary>
        /// Never decodes anything: the strings are empty and the region is an empty object.
        /// </summary>
        public static void FindBarCode(HObject image, out HObject symbolRegions, HTuple barCodeHandle, HTuple codeType, out HTuple decodedDataStrings)
        {
            symbolRegions = Empty(image);
            decodedDataStrings = new HTuple();
        }

        /// <summary>
        /// decodedDataStrings is always empty.
        /// </summary>
        public static void DecodeBarCodeRectangle2(HObject image, HTuple barCodeHandle, HTuple codeType, HTuple row, HTuple column, HTuple phi, HTuple length1, HTuple length2, out HTuple decodedDataStrings)
        {
            Empty(image);
            decodedDataStrings = new HTuple();
        }

        /// <summary>
        /// Always gives an empty object whatever objectName asks for.
        /// </summary>
        public static void GetBarCodeObject(out HObject barCodeObjects, HTuple barCodeHandle, HTuple candidateHandle, HTuple objectName)
        {
            barCodeObjects = new HObject();
        }

        public static void ClearBarCodeModel(HTuple barCodeHandle)
        {
        }
    }
}
