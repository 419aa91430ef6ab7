/*
 * Wraps HALCON operators for image loading, display, segmentation, shape matching, OCR, variation
 * models, calibration and bar codes. Most wrappers return an int status instead of throwing: 1
 * means success and 0 means a null input or an exception, and failed paths set their out values to
 * null. ReadImage also returns -1 for a missing file, while GetImageSize, WriteTuple and the first
 * Disp_message overload have no try block, so their exceptions reach the caller. Several methods
 * are meant to be used in order, such as create, train, prepare and compare for a variation model,
 * or create, configure, find and clear for a bar code model.
 */
using HalconDotNet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace DrariRia
{
    /// <summary>
    /// Has no fields and keeps no state between calls; every HALCON handle or object it creates is
    /// handed back through out parameters, and the caller owns it from then on.
    /// </summary>
    public class Vision
    {
        /// <summary>
        /// Returns -1 when the path does not exist, 0 when HALCON fails to read an existing file,
        /// and 1 on success, so callers can tell a missing file from an unreadable one.
        /// </summary>
        public int ReadImage(HTuple FileName, out HObject Himage)
        {
            try
            {
                // The HTuple path is converted to a string for the check, so an empty or
                // non-string tuple leads to the -1 result instead of a HALCON error.
                if (!File.Exists(FileName))
                {
                    Himage = null;
                    return -1;
                }
                HOperatorSet.ReadImage(out Himage, FileName);
                return 1;
            }
            catch  
            {
                Himage = null;
                return 0;
            }
        }

        /// <summary>
        /// Sets the window's visible image part so the whole image fits the control without
        /// distortion, padding the shorter side equally on both ends; any exception, including one
        /// from a null image, is swallowed and the part stays as it was.
        /// </summary>
        public void HwImageAdaptive(HWindowControl hWindowControl, HObject hObject)
        {
            try
            {
                HTuple hv_Row1, hv_Column1, hv_Row2, hv_Column2;
                HOperatorSet.GetImageSize(hObject, out HTuple hv_IW, out HTuple hv_IH);
                double ImageProportion = (double)hv_IW / hWindowControl.Width;
                double ImageProportionH = (double)hv_IH / hWindowControl.Height;
                // Whichever side has the larger image-to-window ratio decides the scale. Example:
                // a 1000x500 image in a 500x500 control gives ratios 2 and 1, so the first branch
                // runs, Row1 = -(500*2-500)/2 = -250 and Row2 = 750, with columns 0 to 1000, and
                // the image is centred vertically. Equal ratios take the else branch with a zero
                // offset.
                if (ImageProportion > ImageProportionH)
                {
                    //上宽下窄
                    //窗口等比例显示的各个像素间隔
                    hv_Row1 = ((-1) * ((hWindowControl.Height * ImageProportion) - hv_IH) / 2);
                    hv_Column1 = 0;
                    //高度动态调整
                    hv_Row2 = hv_Row1 + (hWindowControl.Height * ImageProportion);
                    //宽度不变
                    hv_Column2 = hv_Column1 + (hWindowControl.Width * ImageProportion);
                }
                else
                {
                    hv_Row1 = 0;
                    // Mirror case for a tall image. Example: a 500x1000 image in a 500x500 control
                    // gives ratios 1 and 2, so Column1 = -(500*2-500)/2 = -250 and Column2 = 750,
                    // with rows 0 to 1000, and the image is centred horizontally.
                    hv_Column1 = ((-1) * ((hWindowControl.Width * ImageProportionH) - hv_IW) / 2);
                    hv_Row2 = hv_Row1 + (hWindowControl.Height * ImageProportionH);
                    //宽度不变
                    hv_Column2 = hv_Column1 + (hWindowControl.Width * ImageProportionH);
                }
                //窗口等比例显示
                HOperatorSet.SetPart(hWindowControl.HalconWindow, hv_Row1, hv_Column1, hv_Row2, hv_Column2);
            }
            catch { }
        }
        /// <summary>
        /// Does the same fit as the overload above, but from a width and height that are already
        /// known instead of reading them from an image, so a part can be set before any image
        /// exists.
        /// </summary>
        public void HwImageAdaptive(HWindowControl hWindowControl, HTuple hv_Width, HTuple hv_Height)
        {
            try
            {
                HTuple hv_Row1, hv_Column1, hv_Row2, hv_Column2;
                double ImageProportion = (double)hv_Width / hWindowControl.Width;
                double ImageProportionH = (double)hv_Height / hWindowControl.Height;
                if (ImageProportion > ImageProportionH)
                {
                    //上宽下窄
                    //窗口等比例显示的各个像素间隔
                    hv_Row1 = ((-1) * ((hWindowControl.Height * ImageProportion) - hv_Height) / 2);
                    hv_Column1 = 0;
                    //高度动态调整
                    hv_Row2 = hv_Row1 + (hWindowControl.Height * ImageProportion);
                    //宽度不变
                    hv_Column2 = hv_Column1 + (hWindowControl.Width * ImageProportion);
                }
                else
                {
                    hv_Row1 = 0;
                    hv_Column1 = ((-1) * ((hWindowControl.Width * ImageProportionH) - hv_Width) / 2);
                    hv_Row2 = hv_Row1 + (hWindowControl.Height * ImageProportionH);
                    //宽度不变
                    hv_Column2 = hv_Column1 + (hWindowControl.Width * ImageProportionH);
                }
                //窗口等比例显示
                HOperatorSet.SetPart(hWindowControl.HalconWindow, hv_Row1, hv_Column1, hv_Row2, hv_Column2);
            }
            catch { }
        }
        /// <summary>
        /// Draws a list of objects in one window in list order, so later entries are painted over
        /// earlier ones. The first entry is treated as the image that sets the view when
        /// AllowScreen is true.
        /// </summary>
        public void HWindowsShow(HWindowControl hWindowControl, List<HObject> hObjects, Boolean AllowScreen)
        {
            try
            {

                // The null and empty checks return before the window is cleared, so an empty list
                // leaves the previous content visible.
                if (hWindowControl == null)
                    return;

                if (hObjects == null)
                    return;

                if (hObjects.Count == 0)
                    return;

                hWindowControl.HalconWindow.ClearWindow();

                if (AllowScreen)
                {
                    // If the first entry is null, HwImageAdaptive swallows the failure and the
                    // current view is kept, while the remaining objects are still drawn.
                    HwImageAdaptive(hWindowControl, hObjects[0]);
                }
                for (int i = 0; i < hObjects.Count; i++)
                {
                    // Null entries are skipped, so a list may hold optional overlays without
                    // breaking the loop.
                    if (hObjects[i] != null)
                    {
                        HOperatorSet.DispObj(hObjects[i], hWindowControl.HalconWindow);
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Unlike the list overload, the window is cleared before the object is checked, so passing
        /// a null object blanks the window.
        /// </summary>
        public void HWindowsShow(HWindowControl hWindowControl, HObject hObjects, Boolean AllowScreen)
        {
            if (hWindowControl == null)
                return;

            hWindowControl.HalconWindow.ClearWindow();
            try
            {
                if (hObjects == null)
                    return;

                if (AllowScreen)
                {
                    HwImageAdaptive(hWindowControl, hObjects);
                }
                HOperatorSet.DispObj(hObjects, hWindowControl.HalconWindow);
            }
            catch { }

        }
        /// <summary>
        /// Returns 0 with null outputs for a null image. There is no try block, so a HALCON error
        /// on a non-null object is thrown to the caller.
        /// </summary>
        public int GetImageSize(HObject HImage, out HTuple width, out HTuple height)
        {
            if (HImage == null)
            {
                width = null;
                height = null;
                return 0;
            }
            HOperatorSet.GetImageSize(HImage, out width, out height);
            return 1;
        }
        /// <summary>
        /// Writes text through DispText after turning the Box, Color and CoordSystem inputs into
        /// the generic parameter form that DispText takes.
        /// </summary>
        public void Disp_message(HTuple hv_WindowHandle, HTuple hv_String, HTuple hv_CoordSystem,
              HTuple hv_Row, HTuple hv_Column, HTuple hv_Color, HTuple hv_Box)
        {
            // The inputs that are reassigned below are cloned first, so the defaults applied here
            // never change the tuples the caller passed in.
            HTuple hv_Color_COPY_INP_TMP = hv_Color.Clone();
            HTuple hv_Column_COPY_INP_TMP = hv_Column.Clone();
            HTuple hv_CoordSystem_COPY_INP_TMP = hv_CoordSystem.Clone();
            HTuple hv_Row_COPY_INP_TMP = hv_Row.Clone();

            //This procedure displays text in a graphics window.
            //
            //Input parameters:
            //WindowHandle: The WindowHandle of the graphics window, where
            //   the text should be displayed
            //String: A tuple with strings containing the text that should
            //  be displayed
            //CoordSystem: If set to 'window', the text position is given
            //  with respect to the window coordinate system.
            //  If set to 'image', image coordinates are used.
            //  (This may be useful in zoomed images.)
            //Row: The row coordinate of the desired text position
            //  If set to -1, a default value of 12 is used.
            //Column: The column coordinate of the desired text position
            //  If set to -1, a default value of 12 is used.
            //Color: defines the color of the text as string.
            //   If set to [], '' or 'auto' the currently set color is used.
            //   If a tuple of strings is passed, the colors are used cyclically
            //   for each new textline.
            //Box: If set to 'true', the text is written within an orange box.
            //     If set to' false', no box is displayed.
            //     If set to a color string (e.g. 'white', '#FF00CC', etc.),
            //       the text is written in a box of that color.
            //     If Box[1] is set to 'false', no shadow is displayed;
            //       if it is set to a color string, the shadow has that color.

            //Nothing is displayed if Row or Column is empty.
            if ((int)(new HTuple((new HTuple(hv_Row_COPY_INP_TMP.TupleEqual(new HTuple())
                )).TupleOr(new HTuple(hv_Column_COPY_INP_TMP.TupleEqual(new HTuple()))))) != 0)
            {
                return;
            }
            // TupleEqual compares the whole tuple, so only a single -1 value triggers the default;
            // a multi-element Row is passed through unchanged.
            if ((int)(new HTuple(hv_Row_COPY_INP_TMP.TupleEqual(-1))) != 0)
            {
                hv_Row_COPY_INP_TMP = 12;
            }
            if ((int)(new HTuple(hv_Column_COPY_INP_TMP.TupleEqual(-1))) != 0)
            {
                hv_Column_COPY_INP_TMP = 12;
            }
            //
            //Convert the parameter Box to generic parameters.
            HTuple hv_Box_GenParamName = new HTuple();
            HTuple hv_Box_GenParamValue = new HTuple();
            // An empty Box tuple adds no parameters, which leaves DispText's own defaults in
            // force.
            if ((int)(new HTuple((new HTuple(hv_Box.TupleLength())).TupleGreater(
                0))) != 0)
            {
                // Box[0] maps three ways: "false" adds box=false, "true" adds nothing and keeps
                // the default box, and any other string is taken as a box colour. Example: Box =
                // ["white","false"] yields names ["box_color","shadow"] and values
                // ["white","false"].
                if ((int)(new HTuple(((hv_Box.TupleSelect(0))).TupleEqual("false"))) != 0)
                {
                    //Display no box
                    hv_Box_GenParamName = hv_Box_GenParamName.TupleConcat("box");
                    hv_Box_GenParamValue = hv_Box_GenParamValue.TupleConcat("false");
                }
                else if ((int)(new HTuple(((hv_Box.TupleSelect(0))).TupleNotEqual(
                    "true"))) != 0)
                {
                    //Set a color other than the default.
                    hv_Box_GenParamName = hv_Box_GenParamName.TupleConcat("box_color");
                    hv_Box_GenParamValue = hv_Box_GenParamValue.TupleConcat(hv_Box.TupleSelect(
                        0));
                }
            }
            // Box[1] follows the same three-way rule for the shadow, and it is read only when the
            // tuple has at least two elements.
            if ((int)(new HTuple((new HTuple(hv_Box.TupleLength())).TupleGreater(
                1))) != 0)
            {
                if ((int)(new HTuple(((hv_Box.TupleSelect(1))).TupleEqual("false"))) != 0)
                {
                    //Display no shadow.
                    hv_Box_GenParamName = hv_Box_GenParamName.TupleConcat("shadow");
                    hv_Box_GenParamValue = hv_Box_GenParamValue.TupleConcat("false");
                }
                else if ((int)(new HTuple(((hv_Box.TupleSelect(1))).TupleNotEqual(
                    "true"))) != 0)
                {
                    //Set a shadow color other than the default.
                    hv_Box_GenParamName = hv_Box_GenParamName.TupleConcat("shadow_color");
                    hv_Box_GenParamValue = hv_Box_GenParamValue.TupleConcat(hv_Box.TupleSelect(
                        1));
                }
            }
            //Restore default CoordSystem behavior.
            if ((int)(new HTuple(hv_CoordSystem_COPY_INP_TMP.TupleNotEqual(
                "window"))) != 0)
            {
                // Any value other than "window", including a misspelled one, falls back to image
                // coordinates.
                hv_CoordSystem_COPY_INP_TMP = "image";
            }
            //
            if ((int)(new HTuple(hv_Color_COPY_INP_TMP.TupleEqual(""))) != 0)
            {
                //disp_text does not accept an empty string for Color.
                hv_Color_COPY_INP_TMP = new HTuple();
            }
            //


            HOperatorSet.DispText(hv_WindowHandle, hv_String, hv_CoordSystem_COPY_INP_TMP,
                hv_Row_COPY_INP_TMP, hv_Column_COPY_INP_TMP, hv_Color_COPY_INP_TMP, hv_Box_GenParamName,
                hv_Box_GenParamValue);

            return;
        }
        /// <summary>
        /// Writes a single string at a window position with a fixed font, running on the control's
        /// UI thread so it can be called from worker threads.
        /// </summary>
        public void Disp_message(HWindowControl win, int Row, int Column, string color, string text)
        {
            // Control.Invoke blocks the calling thread until the delegate has finished on the UI
            // thread. Exceptions inside the delegate are swallowed, but Invoke itself can still
            // throw, for example when the control has no window handle.
            win.Invoke(new Action(() =>
            {
                try
                {
                    win.HalconWindow.SetColor(color);

                    // The font is set again on every call, which overrides any font set on this
                    // window elsewhere.
                    win.HalconWindow.SetFont("新宋体-24");
                    win.HalconWindow.SetTposition(Row, Column);
                    win.HalconWindow.WriteString(text);
                }
                catch { }
            }));

        }
        /// <summary>
        /// No try block: a HALCON write error goes straight to the caller, unlike most methods
        /// here.
        /// </summary>
        public void WriteTuple(HTuple tuple, HTuple fileName)
        {
            HOperatorSet.WriteTuple(tuple, fileName);
        }

        /// <summary>
        /// Always writes in the "bmp" format with fill value 0, whatever the file name suggests;
        /// returns 1 on success and 0 on any exception.
        /// </summary>
        public int WriteImage(HObject image, HTuple fileName)
        {
            try
            {
                HOperatorSet.WriteImage(image, "bmp", 0, fileName);
                return 1;
            }
            catch { return 0; }
        }

        /// <summary>
        /// Captures the window's rendered content, overlays included, with DumpWindowImage and
        /// saves it in the "png" format; the captured object is disposed once it has been written.
        /// </summary>
        public int WriteJPGImage(HTuple windowHandle, HTuple fileName)
        {
            try
            {
                HObject hObject;
                HOperatorSet.DumpWindowImage(out hObject, windowHandle);
                HOperatorSet.WriteImage(hObject, "png", 0, fileName);
                hObject.Dispose();
                return 1;
            }
            catch { return 0; }
        }

        /// <summary>
        /// Segments the pixels whose gray values lie between minGray and maxGray into a region.
        /// Null image or bounds give 0 without calling HALCON.
        /// </summary>
        public int Threshold(HObject image, out HObject region, HTuple minGray, HTuple maxGray)
        {
            try
            {
                if (image == null || minGray == null || maxGray == null)
                {
                    region = null;
                    return 0;
                }
                HOperatorSet.Threshold(image, out region, minGray, maxGray);
                return 1;
            }
            catch
            {
                region = null;
                return 0;
            }
        }
        /// <summary>
        /// Lets HALCON choose the threshold automatically with the given method and light/dark
        /// choice, and returns the value it used in usedThreshold.
        /// </summary>
        public int BinaryThreshold(HObject image, out HObject region, HTuple method, HTuple lightDark, out HTuple usedThreshold)
        {

            try
            {
                if (image == null || method == null || lightDark == null)
                {
                    region = null;
                    usedThreshold = null;
                    return 0;
                }
                HOperatorSet.BinaryThreshold(image, out region, method, lightDark, out usedThreshold);
                return 1;
            }
            catch
            {
                region = null;
                usedThreshold = null;
                return 0;
            }

        }
        /// <summary>
        /// Limits the image's domain to the region so later operators only process those pixels;
        /// the image data is kept.
        /// </summary>
        public int ReduceDomain(HObject image, HObject region, out HObject imageReduced)
        {
            try
            {
                if (image == null || region == null)
                {
                    imageReduced = null;
                    return 0;
                }
                HOperatorSet.ReduceDomain(image, region, out imageReduced);
                return 1;
            }
            catch
            {
                imageReduced = null;
                return 0;
            }
        }
        /// <summary>
        /// Merges all regions of a tuple into one region.
        /// </summary>
        public int Union1(HObject region, out HObject regionUnion)
        {
            try
            {
                if (region == null)
                {
                    regionUnion = null;
                    return 0;
                }
                HOperatorSet.Union1(region, out regionUnion);
                return 1;
            }
            catch
            {
                regionUnion = null;
                return 0;
            }
        }
        /// <summary>
        /// Scales the image by separate width and height factors; only a null image is rejected up
        /// front, and bad factors surface as a caught exception with result 0.
        /// </summary>
        public int ZoomImageFactor(HObject image, out HObject imageZoomed, HTuple scaleWidth, HTuple scaleHeight, HTuple interpolation)
        {
            try
            {
                if (image == null)
                {
                    imageZoomed = null;
                    return 0;
                }
                HOperatorSet.ZoomImageFactor(image, out imageZoomed, scaleWidth, scaleHeight, interpolation);
                return 1;
            }
            catch
            {
                imageZoomed = null;
                return 0;
            }
        }
        /// <summary>
        /// Sharpens contrast with the given mask size and factor; a null image returns 0 before
        /// HALCON is called.
        /// </summary>
        public int Emphasize(HObject image, out HObject imageEmphasize, HTuple maskWidth, HTuple maskHeight, HTuple factor)
        {
            try
            {
                if (image == null)
                {
                    imageEmphasize = null;
                    return 0;
                }
                HOperatorSet.Emphasize(image, out imageEmphasize, maskWidth, maskHeight, factor);
                return 1;
            }
            catch
            {
                imageEmphasize = null;
                return 0;
            }
        }
        /// <summary>
        /// Smooths with a mean filter of the given mask size; a null image returns 0 before HALCON
        /// is called.
        /// </summary>
        public int MeanImage(HObject image, out HObject imageMean, HTuple maskWidth, HTuple maskHeight)
        {
            try
            {
                if (image == null)
                {
                    imageMean = null;
                    return 0;
                }
                HOperatorSet.MeanImage(image, out imageMean, maskWidth, maskHeight);
                return 1;
            }
            catch
            {
                imageMean = null;
                return 0;
            }
        }

        /// <summary>
        /// Treats a null region as an empty operand so unions can be built up from a null start
        /// value.
        /// </summary>
        public int Union2(HObject region1, HObject region2, out HObject regionUnion)
        {
            try
            {
                // When one input is null the other is returned as the same reference, not a copy.
                // If both are null, the result is null and the status is still 1.
                if (region1 == null)
                {
                    regionUnion = region2;
                    return 1;
                }
                if (region2 == null)
                {
                    regionUnion = region1;
                    return 1;
                }
                HOperatorSet.Union2(region1, region2, out regionUnion);
                return 1;
            }
            catch
            {
                regionUnion = null;
                return 0;
            }
        }
        /// <summary>
        /// Splits a region into its connected components, giving one region per component.
        /// </summary>
        public int Connection(HObject region, out HObject connectedRegions)
        {
            try
            {
                if (region == null)
                {
                    connectedRegions = null;
                    return 0;
                }
                HOperatorSet.Connection(region, out connectedRegions);
                return 1;
            }
            catch
            {
                connectedRegions = null;
                return 0;
            }
        }
        /// <summary>
        /// Keeps the regions whose feature values fall within min and max, combined by operation
        /// when several features are given.
        /// </summary>
        public int SelectShape(HObject regions, out HObject selectedRegions, HTuple features, HTuple operation, HTuple min, HTuple max)
        {

            try
            {
                if (regions == null)
                {
                    selectedRegions = null;
                    return 0;
                }
                HOperatorSet.SelectShape(regions, out selectedRegions, features, operation, min, max);
                return 1;
            }
            catch
            {
                selectedRegions = null;
                return 0;
            }

        }
        /// <summary>
        /// Replaces each region by the shape named in type, such as a convex hull or bounding
        /// shape, as HALCON defines for shape_trans.
        /// </summary>
        public int ShapeTrans(HObject region, out HObject regionTrans, HTuple type)
        {
            try
            {
                if (region == null)
                {
                    regionTrans = null;
                    return 0;
                }
                HOperatorSet.ShapeTrans(region, out regionTrans, type);
                return 1;
            }
            catch
            {
                regionTrans = null;
                return 0;
            }
        }
        /// <summary>
        /// Fills the holes inside each region.
        /// </summary>
        public int FillUp(HObject region, out HObject regionFillUp)
        {
            try
            {
                if (region == null)
                {
                    regionFillUp = null;
                    return 0;
                }
                HOperatorSet.FillUp(region, out regionFillUp);
                return 1;
            }
            catch { regionFillUp = null; return 0; }
        }
        /// <summary>
        /// Stretches the gray values to the full range of the image type.
        /// </summary>
        public int ScaleImageMax(HObject image, out HObject imageScaleMax)
        {

            try
            {
                if (image == null)
                {
                    imageScaleMax = null;
                    return 0;
                }
                HOperatorSet.ScaleImageMax(image, out imageScaleMax);
                return 1;
            }
            catch
            {
                imageScaleMax = null;
                return 0;
            }
        }
        /// <summary>
        /// Opens the region with a circle of the given radius, removing parts smaller than the
        /// circle.
        /// </summary>
        public int OpeningCircle(HObject region, out HObject regionOpening, HTuple radius)
        {
            try
            {
                if (region == null)
                {
                    regionOpening = null;
                    return 0;
                }
                HOperatorSet.OpeningCircle(region, out regionOpening, radius);
                return 1;
            }
            catch
            {
                regionOpening = null;
                return 0;
            }
        }
        /// <summary>
        /// Closes the region with a circle of the given radius. The out parameter keeps the name
        /// regionOpening, but it holds the closing result.
        /// </summary>
        public int ClosingCircle(HObject region, out HObject regionOpening, HTuple radius)
        {
            try
            {
                if (region == null)
                {
                    regionOpening = null;
                    return 0;
                }
                HOperatorSet.ClosingCircle(region, out regionOpening,radius);
                return 1;
            }
            catch
            {
                regionOpening = null;
                return 0;
            }
        }
        /// <summary>
        /// Opens the region with an axis-parallel rectangle of the given width and height.
        /// </summary>
        public int OpeningRectangle1(HObject region, out HObject regionOpening, HTuple width, HTuple height)
        {
            try
            {
                if (region == null)
                {
                    regionOpening = null;
                    return 0;
                }
                HOperatorSet.OpeningRectangle1(region, out regionOpening, width, height);
                return 1;
            }
            catch
            {
                regionOpening = null;
                return 0;
            }
        }
        /// <summary>
        /// Closes the region with an axis-parallel rectangle; the result is returned through
        /// regionOpening.
        /// </summary>
        public int ClosingRectangle1(HObject region, out HObject regionOpening, HTuple width, HTuple height)
        {
            try
            {
                if (region == null)
                {
                    regionOpening = null;
                    return 0;
                }
                HOperatorSet.ClosingRectangle1(region, out regionOpening, width, height);
                return 1;
            }
            catch
            {
                regionOpening = null;
                return 0;
            }
        }
        /// <summary>
        /// Cuts the region into rectangles of the given width and height; null size tuples are
        /// rejected as well as a null region.
        /// </summary>
        public int PartitionRectangle(HObject region, out HObject partitioned, HTuple width, HTuple height)
        {
            try
            {
                if (region == null || width == null || height == null)
                {
                    partitioned = null;
                    return 0;
                }
                HOperatorSet.PartitionRectangle(region, out partitioned, width, height);
                return 1;
            }
            catch
            {
                partitioned = null;
                return 0;
            }
        }
        /// <summary>
        /// Builds the rigid transform that moves point (row1, column1) at angle1 onto (row2,
        /// column2) at angle2; angles are passed through unchanged, so they must already be in
        /// radians.
        /// </summary>
        public int VectorAngleToRigid(HTuple row1, HTuple column1, HTuple angle1, HTuple row2, HTuple column2, HTuple angle2, out HTuple homMat2D)
        {
            homMat2D = null;
            try
            {
                HOperatorSet.VectorAngleToRigid(row1, column1, angle1, row2, column2, angle2, out homMat2D);
                return 1;
            }
            catch { return 0; }
        }
        /// <summary>
        /// Applies a 2D transform matrix to an image. The output is preset to null so it is defined
        /// on the failure path.
        /// </summary>
        public int AffineTransImage(HObject image, out HObject imageAffineTrans, HTuple homMat2D,
                                                     HTuple interpolation, HTuple adaptImageSize)
        {
            imageAffineTrans = null;
            try
            {
                HOperatorSet.AffineTransImage(image, out imageAffineTrans, homMat2D, interpolation,
                                                     adaptImageSize);
                return 1;
            }
            catch { return 0; }
        }

        /// <summary>
        /// Gives the area and centre of each input region; the outputs stay null if HALCON throws.
        /// </summary>
        public int AreaCenter(HObject regions, out HTuple area, out HTuple row, out HTuple column)
        {
            area = null;
            row = null;
            column = null;
            try
            {
                HOperatorSet.AreaCenter(regions, out area, out row, out column);
                return 1;
            }
            catch { return 0; }
        }
        /// <summary>
        /// Sorts the regions by sortMode and order, using row or column as the main key.
        /// </summary>
        public int SortRegion(HObject regions, out HObject sortedRegions, HTuple sortMode, HTuple order,
                           HTuple rowOrCol)
        {
            sortedRegions = null;
            try
            {
                HOperatorSet.SortRegion(regions, out sortedRegions, sortMode, order,
                  rowOrCol);
                return 1;
            }
            catch { return 0; }
        }
        /// <summary>
        /// Picks one object from a tuple by index; HALCON indices start at 1.
        /// </summary>
        public int SelectObj(HObject objects, out HObject objectSelected, HTuple index)
        {
            objectSelected = null;
            try
            {
                HOperatorSet.SelectObj(objects, out objectSelected, index);
                return 1;
            }
            catch { return 0; }
        }
        /// <summary>
        /// Counts the objects in a tuple; the count stays null on failure.
        /// </summary>
        public int CountObj(HObject objects, out HTuple number)
        {
            number = null;
            try
            {
                HOperatorSet.CountObj(objects, out number);
                return 1;
            }
            catch { return 0; }
        }
        /// <summary>
        /// Returns the region of pixels that differ from a variation model. The model must already
        /// have been prepared with PrepareVariationModel.
        /// </summary>
        public int CompareVariationModel(HObject image, out HObject region, HTuple modelID)
        {
            region = null;
            try
            {
                HOperatorSet.CompareVariationModel(image, out region, modelID);
                return 1;
            }
            catch { return 0; }
        }
        /// <summary>
        /// Gives the axis-parallel bounding box of each region as top-left and bottom-right
        /// corners.
        /// </summary>
        public int SmallestRectangle1(HObject regions, out HTuple row1, out HTuple column1, out HTuple row2, out HTuple column2)
        {
            row1 = null;
            column1 = null;
            row2 = null;
            column2 = null;
            try
            {
                HOperatorSet.SmallestRectangle1(regions, out row1, out column1, out row2, out column2);
                return 1;
            }
            catch { return 0; }
        }
        /// <summary>
        /// Creates an XLD cross contour at each given point, with the given size and angle.
        /// </summary>
        public int GenCrossContourXld(out HObject cross, HTuple row, HTuple col, HTuple size,HTuple angle)
        {
            cross = null;
            try
            {
                HOperatorSet.GenCrossContourXld(out cross, row, col, size, angle);
                return 1;
            }
            catch { return 0; }
        }
        /// <summary>
        /// The null check sits before the try, but the outputs are already null, so a null image
        /// and a failed split both give three null images and 0.
        /// </summary>
        public int Decompose3(HObject multiChannelImage, out HObject image1, out HObject image2, out HObject image3)
        {
            image1 = null;
            image2 = null;
            image3 = null;
            if (multiChannelImage == null)
                return 0;
            try
            {
                HOperatorSet.Decompose3(multiChannelImage, out image1, out image2, out image3);
                return 1;
            }
            catch { return 0; }
        }
        /// 读取OCR模型
        public int ReadOcrClassMlp(HTuple fileName, out HTuple OCRHandle)
        {
            // The existence check adds ".omc" to fileName, so callers pass the name without that
            // extension; a missing file gives 0 without calling HALCON.
            try
            {
                if (!File.Exists(fileName + ".omc"))
                {
                    OCRHandle = null;
                    return 0;
                }
                HOperatorSet.ReadOcrClassMlp(fileName, out OCRHandle);
                return 1;
            }
            catch { OCRHandle = null; return 0; }
        }
        /// <summary>
        /// Appends the samples to the training file, builds an OCR classifier for every class now
        /// listed there, trains it, writes it to hv_OMCfileNames and frees it. Repeated calls add
        /// to the same training file, so each call retrains on all samples gathered so far.
        /// </summary>
        public int CreateOcrClassMlp(HObject character, HObject image, HTuple classVal, HTuple hv_OMCfileNames, HTuple hv_TrainingfileNames)
        {
            // Starts as an empty tuple so the catch block can tell whether a classifier handle was
            // ever created.
            HTuple hv_OCRHandle = new HTuple();
            try
            {
                if (character == null || image == null) return 0;
         
                //设定各个训练图片对应的readstring
                HOperatorSet.AppendOcrTrainf(character, image, classVal, hv_TrainingfileNames);
                // The class count is read back from the training file after appending, so it
                // includes any class that the current sample adds.
                HOperatorSet.ReadOcrTrainfNames(hv_TrainingfileNames, out HTuple hv_NumClasses, out HTuple hv_CharacterNames);
                //创建属性的OCR模型
                HOperatorSet.CreateOcrClassMlp(8, 10, "constant", "default", hv_NumClasses,
                   10, "none", 10, 42, out hv_OCRHandle);
                //创建训练样本属性
                HOperatorSet.TrainfOcrClassMlp(hv_OCRHandle, hv_TrainingfileNames, 200, 1, 0.01, out hv_CharacterNames, out HTuple hv_Error);
                // The classifier is written before its handle is freed; after this line the handle
                // is invalid, and only the file on disk keeps the model.
                HOperatorSet.WriteOcrClassMlp(hv_OCRHandle, hv_OMCfileNames);
                HOperatorSet.ClearOcrClassMlp(hv_OCRHandle);//清除训练模型
                return 1;
            }
            catch
            {
                // An empty tuple means the failure happened before the classifier was created, so
                // there is nothing to free.
                if (hv_OCRHandle.Length > 0)
                    HOperatorSet.ClearOcrClassMlp(hv_OCRHandle);//清除训练模型
                return 0;
            }
        }
        /// 识别OCR
        public int DoOcrSingleClassMlp(HObject character, HObject image, HTuple OCRHandle, HTuple num, out HTuple classVal, out HTuple confidence)
        {
            // Classifies one character region with an OCR handle read earlier by ReadOcrClassMlp,
            // returning num best classes with their confidences.
            try
            {
                if (character == null || image == null) {
                    classVal = null;
                    confidence = null;
                    return 0; 
                }
                HOperatorSet.DoOcrSingleClassMlp(character, image, OCRHandle,num,out classVal, out confidence);
                return 1;
            }
            catch { classVal = null;confidence = null; return 0; }
        }
        //创建HRegion的模板匹配模型
        public int CreateShapeModel(HObject HImageReduced, HTuple angleStart, HTuple angleEnd, out HObject HModelImages, out HObject HModelRegions, out HTuple HModelID)
        {
            // InspectShapeModel runs first and only yields images and contour regions for display;
            // the model itself comes from the next call, on the same reduced image.
            try
            {

                //生成轮廓和模型图片
                HOperatorSet.InspectShapeModel(HImageReduced, out HModelImages, out HModelRegions, 4, 30);
                //创建HRegion模板匹配模型创建匹配模型
                HOperatorSet.CreateShapeModel(HImageReduced, "auto", angleStart.TupleRad(), angleEnd.TupleRad(), 0,
                        "auto", "use_polarity", "auto", 3, out HModelID);
                return 1;
            }
            catch
            {
                HModelImages = null;
                HModelRegions = null;
                HModelID = null;
                return 0;
            }
        }

        //创建变异模板模型方式，主要用于发现图片中的一些细微的差异
        public int CreateVariationModel(HTuple width, HTuple height, HTuple type, HTuple mode, out HTuple VariationModelID)
        {
            // Creates an empty variation model for images of the given size and type. It must then
            // be trained, and prepared before it can be compared with images.
            VariationModelID = null;
            try
            {
                if (width == null || height == null || type == null || mode == null)
                    return 0;
                HOperatorSet.CreateVariationModel(width, height, type, mode, out VariationModelID);
                return 1;

            }
            catch
            {
                return 0;
            }
        }
        //通过模板匹配的方式获匹配到的区域
        public int FindShapeModel(HObject image, HTuple modelID, HTuple angleStart, HTuple angleExtent, HTuple minScore, HTuple numMatches, HTuple maxOverlap, HTuple subPixel, HTuple numLevels, HTuple greediness, out HTuple row, out HTuple column, out HTuple angle, out HTuple score, out List<HObject> NregionAffineTrans)
        {
            // Finds the model in the image and, for each match, moves the model contours onto it
            // and returns them in NregionAffineTrans; the angle arguments are given in degrees and
            // converted to radians.
            try
            {
                row = null;
                column = null;
                angle = null;
                score = null;

                // The list is created before the null check, so early returns give an empty list
                // and never null, while only the catch path returns null.
                NregionAffineTrans = new List<HObject>();
                if (image == null || modelID == null) return 0;

                HOperatorSet.FindShapeModel(image, modelID,
                angleStart.TupleRad(), angleExtent.TupleRad(), minScore, numMatches, maxOverlap,
                subPixel, numLevels, greediness, out row,
                out column, out angle, out score);

                // No match still returns 1 with an empty list, because HALCON returns empty tuples
                // when nothing is found.
                if (row == null) return 0;
                for (int i = 0; i < row.Length; i++)
                {
                    HTuple matchAngle = angle[i];
                    // Get the model contours


                    HOperatorSet.GetShapeModelContours(out HObject modelContours, modelID, 1);
                    // Get affine transformation based on  model pose

                    HOperatorSet.HomMat2dIdentity(out HTuple homMat2DIdentity);


                    // Translating to the match and then rotating about that same point is the same
                    // as rotating the contours about their origin and then moving them to (row,
                    // column).
                    HOperatorSet.HomMat2dTranslate(homMat2DIdentity, (row[i]), (column[i]), out HTuple homMat2DTranslate);

                    HOperatorSet.HomMat2dRotate(homMat2DTranslate, matchAngle, row[i], column[i], out HTuple homMat2DRotate);

                    // Affinely transform the model contours
                    HOperatorSet.AffineTransContourXld(modelContours, out HObject hXldAffineTrans, homMat2DRotate);
                    // One contour object is added per match, so list index i belongs to match i.
                    NregionAffineTrans.Add(hXldAffineTrans);
                }

                return 1;
            }
            catch
            {
                row = null;
                column = null;
                angle = null;
                score = null;
                NregionAffineTrans = null;
                return 0;
            }

        }
        /// <summary>
        /// Like the contour-only overload, but also moves HRegion to each match using HRegion1's
        /// centre as the reference point. The list holds two entries per match: the contours at
        /// index 2i and the moved HRegion at index 2i+1.
        /// </summary>
        public int FindShapeModel(HObject image, HObject HRegion, HObject HRegion1, Boolean AA, HTuple modelID, HTuple angleStart, HTuple angleExtent, HTuple minScore, HTuple numMatches, HTuple maxOverlap, HTuple subPixel, HTuple numLevels, HTuple greediness, out HTuple row, out HTuple column, out HTuple angle, out HTuple score, out List<HObject> NregionAffineTrans)
        {
            try
            {
                row = null;
                column = null;
                angle = null;
                score = null;

                NregionAffineTrans = new List<HObject>();
                if (image == null || modelID == null) return 0;

                HOperatorSet.FindShapeModel(image, modelID,
                angleStart.TupleRad(), angleExtent.TupleRad(), minScore, numMatches, maxOverlap,
                subPixel, numLevels, greediness, out row,
                out column, out angle, out score);

                if (row == null) return 0;
                for (int i = 0; i < row.Length; i++)
                {
                    HTuple matchAngle = angle[i];
                    // Get the model contours



                    HOperatorSet.GetShapeModelContours(out HObject modelContours, modelID, 1);
                    // Get affine transformation based on  model pose

                    HOperatorSet.HomMat2dIdentity(out HTuple homMat2DIdentity);
                    HOperatorSet.HomMat2dTranslate(homMat2DIdentity, row[i], column[i], out HTuple homMat2DTranslate);
                    HOperatorSet.HomMat2dRotate(homMat2DTranslate, matchAngle, row[i], column[i], out HTuple homMat2DRotate);

                    // Affinely transform the model contours
                    HOperatorSet.AffineTransContourXld(modelContours, out HObject hXldAffineTrans, homMat2DRotate);
                    NregionAffineTrans.Add(hXldAffineTrans);

                    // HRegion1's centre is recomputed on every match although it does not change.
                    HOperatorSet.AreaCenter(HRegion1, out HTuple areaRegion, out HTuple m1CenterRow, out HTuple m1CenterColumn);
                    // The shift is the match position minus the reference centre. Example: centre
                    // (100, 200) and a match at (150, 260) give a shift of (50, 60), and the
                    // rotation then turns the region about the match point by the match angle.
                    HTuple patTranY = row[i] - m1CenterRow;
                    HTuple patTranX = column[i] - m1CenterColumn;
                    HOperatorSet.HomMat2dIdentity(out HTuple hv_MovementOfObject_2Result);
                    HOperatorSet.HomMat2dTranslate(hv_MovementOfObject_2Result, patTranY, patTranX, out HTuple homMat2DTranslate1);
                    HOperatorSet.HomMat2dRotate(homMat2DTranslate1, matchAngle, row[i], column[i], out HTuple homMat2DRotate1);

                    // Nearest-neighbour mode keeps the moved region made of whole pixels.
                    HOperatorSet.AffineTransRegion(HRegion, out HObject hRegionAffineTrans, homMat2DRotate1, "nearest_neighbor");
                    NregionAffineTrans.Add(hRegionAffineTrans);
                }
                return 1;
            }
            catch
            {
                row = null;
                column = null;
                angle = null;
                score = null;
                NregionAffineTrans = null;
                return 0;
            }

        }
        /// <summary>
        /// Same as the overload above, except that HRegion is both the reference whose centre
        /// defines the shift and the region that is moved. Entries still alternate in the list:
        /// contours at 2i, moved region at 2i+1.
        /// </summary>
        public int FindShapeModel(HObject image, HObject HRegion, HTuple modelID, HTuple angleStart, HTuple angleExtent, HTuple minScore, HTuple numMatches, HTuple maxOverlap, HTuple subPixel, HTuple numLevels, HTuple greediness, out HTuple row, out HTuple column, out HTuple angle, out HTuple score, out List<HObject> NregionAffineTrans)
        {
            try
            {
                row = null;
                column = null;
                angle = null;
                score = null;

                NregionAffineTrans = new List<HObject>();
                if (image == null || modelID == null) return 0;

                HOperatorSet.FindShapeModel(image, modelID,
                angleStart.TupleRad(), angleExtent.TupleRad(), minScore, numMatches, maxOverlap,
                subPixel, numLevels, greediness, out row,
                out column, out angle, out score);

                if (row == null) return 0;
                for (int i = 0; i < row.Length; i++)
                {
                    HTuple matchAngle = angle[i];
                    // Get the model contours


                    HOperatorSet.GetShapeModelContours(out HObject modelContours, modelID, 1);
                    // Get affine transformation based on  model pose

                    HOperatorSet.HomMat2dIdentity(out HTuple homMat2DIdentity);
                    HOperatorSet.HomMat2dTranslate(homMat2DIdentity, row[i], column[i], out HTuple homMat2DTranslate);
                    HOperatorSet.HomMat2dRotate(homMat2DTranslate, matchAngle, row[i], column[i], out HTuple homMat2DRotate);

                    // Affinely transform the model contours
                    HOperatorSet.AffineTransContourXld(modelContours, out HObject hXldAffineTrans, homMat2DRotate);
                    NregionAffineTrans.Add(hXldAffineTrans);
                    // The reference centre comes from HRegion itself, so the moved region's centre
                    // lands on the match point before the rotation about that point.
                    HOperatorSet.AreaCenter(HRegion, out HTuple areaRegion, out HTuple m1CenterRow, out HTuple m1CenterColumn);
                    HTuple patTranY = row[i] - m1CenterRow;
                    HTuple patTranX = column[i] - m1CenterColumn;
                    HOperatorSet.HomMat2dIdentity(out HTuple hv_MovementOfObject_2Result);
                    HOperatorSet.HomMat2dTranslate(hv_MovementOfObject_2Result, patTranY, patTranX, out HTuple homMat2DTranslate1);
                    HOperatorSet.HomMat2dRotate(homMat2DTranslate1, matchAngle, row[i], column[i], out HTuple homMat2DRotate1);

                    HOperatorSet.AffineTransRegion(HRegion, out HObject hRegionAffineTrans, homMat2DRotate1, "nearest_neighbor");
                    NregionAffineTrans.Add(hRegionAffineTrans);
                }
                return 1;
            }
            catch
            {
                row = null;
                column = null;
                angle = null;
                score = null;
                NregionAffineTrans = null;
                return 0;
            }

        }
        /// <summary>
        /// Returns the matched contours and the moved regions in two separate lists, each with one
        /// entry per match, so both lists share the same index. HRegion gives the reference centre,
        /// and HRegion1 is the region that is moved.
        /// </summary>
        public int FindShapeModel(HObject image, HObject HRegion, HObject HRegion1, HTuple modelID, HTuple angleStart, HTuple angleExtent, HTuple minScore, HTuple numMatches, HTuple maxOverlap, HTuple subPixel, HTuple numLevels, HTuple greediness, out HTuple row, out HTuple column, out HTuple angle, out HTuple score, out List<HObject> NregionAffineTrans, out List<HObject> NregionAffineTrans1)
        {
            try
            {
                row = null;
                column = null;
                angle = null;
                score = null;

                // Both lists exist before the null check, so early returns give two empty lists
                // instead of null.
                NregionAffineTrans = new List<HObject>();
                NregionAffineTrans1 = new List<HObject>();
                if (image == null || modelID == null) return 0;

                HOperatorSet.FindShapeModel(image, modelID,
                angleStart.TupleRad(), angleExtent.TupleRad(), minScore, numMatches, maxOverlap,
                subPixel, numLevels, greediness, out row,
                out column, out angle, out score);

                if (row == null) return 0;
                for (int i = 0; i < row.Length; i++)
                {
                    HTuple matchAngle = angle[i];
                    // Get the model contours


                    HOperatorSet.GetShapeModelContours(out HObject modelContours, modelID, 1);
                    // Get affine transformation based on  model pose

                    HOperatorSet.HomMat2dIdentity(out HTuple homMat2DIdentity);
                    HOperatorSet.HomMat2dTranslate(homMat2DIdentity, row[i], column[i], out HTuple homMat2DTranslate);
                    HOperatorSet.HomMat2dRotate(homMat2DTranslate, matchAngle, row[i], column[i], out HTuple homMat2DRotate);

                    // Affinely transform the model contours
                    HOperatorSet.AffineTransContourXld(modelContours, out HObject hXldAffineTrans, homMat2DRotate);
                    NregionAffineTrans.Add(hXldAffineTrans);
                    HOperatorSet.AreaCenter(HRegion, out HTuple areaRegion, out HTuple m1CenterRow, out HTuple m1CenterColumn);
                    HTuple patTranY = row[i] - m1CenterRow;
                    HTuple patTranX = column[i] - m1CenterColumn;
                    HOperatorSet.HomMat2dIdentity(out HTuple hv_MovementOfObject_2Result);
                    HOperatorSet.HomMat2dTranslate(hv_MovementOfObject_2Result, patTranY, patTranX, out HTuple homMat2DTranslate1);
                    HOperatorSet.HomMat2dRotate(homMat2DTranslate1, matchAngle, row[i], column[i], out HTuple homMat2DRotate1);

                    // HRegion1 is moved by the shift taken from HRegion's centre. Keep the two
                    // inputs in this order, or the offset would be measured from the wrong region.
                    HOperatorSet.AffineTransRegion(HRegion1, out HObject hRegionAffineTrans, homMat2DRotate1, "nearest_neighbor");
                    NregionAffineTrans1.Add(hRegionAffineTrans);
                }
                return 1;
            }
            catch
            {
                row = null;
                column = null;
                angle = null;
                score = null;
                NregionAffineTrans = null;
                NregionAffineTrans1 = null;
                return 0;
            }

        }

        //训练变异模板模型
        public int TrainVariationModel(HObject images, HTuple VariationModelID)
        {
            // Adds the training images to the model's statistics; it can be called several times
            // before PrepareVariationModel.
            try
            {
                HOperatorSet.TrainVariationModel(images, VariationModelID);
                return 1;
            }
            catch { return 0; }
        }
        /// <summary>
        /// Returns the model's mean image and variation image, which are available after training.
        /// </summary>
        public int GetVariationModel(out HObject image, out HObject varImage, HTuple VariationModelID)
        {
            image = null;
            varImage = null;
            try
            {
                if (VariationModelID == null)
                    return 0;
                HOperatorSet.GetVariationModel(out image, out varImage, VariationModelID);
                return 1;
            }
            catch { return 0; }
        }
        /// <summary>
        /// Turns the trained statistics into the tolerance images used by CompareVariationModel,
        /// with the absolute and variation thresholds given here.
        /// </summary>
        public int PrepareVariationModel(HTuple modelID,HTuple absThreshold,HTuple varThreshold)
        {
            try
            {
                HOperatorSet.PrepareVariationModel(modelID, absThreshold, varThreshold);
                return 1;
            }
            catch { return 0; }
        }
        /// <summary>
        /// Frees the model's training data. It is usually called after preparing, since the
        /// prepared model no longer needs it for comparison.
        /// </summary>
        public int ClearTrainDataVariationModel(HTuple modelID)
        {
            try
            {
                HOperatorSet.ClearTrainDataVariationModel(modelID);
                return 1;
            }
            catch { return 0; }
        }
        //保存为本地的模板匹配模型
        public int WriteShapeModel(HTuple modelID, HTuple fileName)
        {
            // Saves the shape model handle to a file; the handle stays valid and is still owned by
            // the caller.
            try
            {
                HOperatorSet.WriteShapeModel(modelID, fileName);
                return 1;
            }
            catch { return 0; }
        }
        //保存为本地的变异模板模型
        public int WriteVariationModel(HTuple modelID, HTuple fileName)
        {
            // Saves the variation model to a file; the status only shows whether HALCON accepted
            // the write.
            try
            {
                HOperatorSet.WriteVariationModel(modelID, fileName);
                return 1;
            }
            catch { return 0; }
        }
        //读取本地的变异模板模型
        public int ReadVariationModel(HTuple fileName,out HTuple modelID)
        {
            // Reads a saved variation model; modelID is null when the status is 0.
            modelID = null;
            try
            {
                HOperatorSet.ReadVariationModel(fileName,out modelID);
                return 1;
            }
            catch { return 0; }
        }
        //读取本地的模板匹配模型
        public int ReadShapeModel(HTuple fileName, out HTuple modelID)
        {
            // Loads a shape model file for use with FindShapeModel; modelID is null on failure.
            try
            {
                HOperatorSet.ReadShapeModel(fileName, out modelID);
                return 1;
            }
            catch { modelID = null; return 0; }
        }
        //读取本地的元组变量
        public int ReadTuple(HTuple fileName, out HTuple Homemodel2D)
        {
            // Reads a tuple written by WriteTuple or SaveCalibrat, such as a stored transform
            // matrix.
            try
            {
                HOperatorSet.ReadTuple(fileName, out Homemodel2D);
                return 1;
            }
            catch { Homemodel2D = null; return 0; }
        }
        /// <summary>
        /// Computes a 2D affine transform from matching point lists (px, py) and (qx, qy) and
        /// writes it to path. A null list returns 0 before any file is touched, and if the write
        /// fails after the fit, the returned matrix is dropped and set to null.
        /// </summary>
        public int SaveCalibrat(HTuple Hvpx, HTuple Hvpy, HTuple HvQx, HTuple HvQy, out HTuple hvHomMat2D, string path)
        {
            try
            {
                if (Hvpx == null || Hvpy == null || HvQx == null || HvQy == null)
                {
                    hvHomMat2D = null;
                    return 0;

                }
                // If the fit fails, nothing is written, so a calibration file already at path is
                // kept.
                HOperatorSet.VectorToHomMat2d(Hvpx, Hvpy, HvQx, HvQy, out hvHomMat2D);
                HOperatorSet.WriteTuple(hvHomMat2D, path);
                return 1;
            }
            catch { hvHomMat2D = null; return 0; }
        }

        /// <summary>
        /// Maps points through a transform, for example one loaded with ReadTuple after
        /// SaveCalibrat.
        /// </summary>
        public int AffineTransPoint2d(HTuple homMat2D, HTuple px, HTuple py, out HTuple qx, out HTuple qy)
        {
           
            try
            {
                if (px == null || homMat2D == null || py == null)
                {
                    qx = null;
                    qy = null;
                    return 0;

                }
                HOperatorSet.AffineTransPoint2d(homMat2D,px,py, out qx,out qy);
                return 1;
            }
            catch { qx = null;qy = null; return 0; }
        }


        /// <summary>
        /// Decodes bar codes only inside the given rotated rectangle, using a handle from
        /// CreateBarCodeModel.
        /// </summary>
        public int DecodeBarCodeRectangle2(HObject image, HTuple barCodeHandle, HTuple codeType, HTuple row, HTuple column,
                                            HTuple phi, HTuple length1, HTuple length2, out HTuple decodedDataStrings)
        {
            try
            {
                if (image == null || barCodeHandle == null)
                {
                    decodedDataStrings = null;
                    return 0;
                }
                HOperatorSet.DecodeBarCodeRectangle2(image, barCodeHandle, codeType, row, column, phi,
                                                   length1, length2, out decodedDataStrings);
                return 1;
            }
            catch { decodedDataStrings = null; return 0; }
        }
        /// <summary>
        /// Returns 0 without calling HALCON when any argument is null; otherwise it sets the named
        /// parameters on the bar code model.
        /// </summary>
        public int SetBarCodeParam(HTuple barCodeHandle, HTuple genParamName, HTuple genParamValue) {
            try
            {
                if (barCodeHandle == null || genParamName == null || genParamValue == null)
                {
                 
                    return 0;
                }
                HOperatorSet.SetBarCodeParam(barCodeHandle, genParamName, genParamValue);
                return 1;
            } catch { return 0; } }
        /// <summary>
        /// Gets a named object, such as a symbol region, from the last search made with this
        /// handle, so it must follow FindBarCode or DecodeBarCodeRectangle2.
        /// </summary>
        public int GetBarCodeObject(out HObject barCodeObjects, HTuple barCodeHandle, HTuple candidateHandle, HTuple objectName)
        {
            barCodeObjects = null;
            try
            {
                if(barCodeHandle == null)
                    return 0;
                HOperatorSet.GetBarCodeObject(out barCodeObjects, barCodeHandle,candidateHandle,objectName);
                return 1;
            } catch { return 0; }
        }
        /// <summary>
        /// Searches the whole image and returns the symbol regions and decoded strings; both
        /// outputs are preset to null so every failure path gives null.
        /// </summary>
        public int FindBarCode(HObject image, out HObject symbolRegions,  HTuple barCodeHandle, HTuple codeType,out HTuple decodedDataStrings)
        {
            decodedDataStrings = null;
            symbolRegions = null;
            try
            {
                if (barCodeHandle == null || image == null)
                    return 0;
                HOperatorSet.FindBarCode(image, out symbolRegions, barCodeHandle, codeType, out decodedDataStrings);
                return 1;
            }
            catch { return 0; }
        }
        /// <summary>
        /// Creates the bar code handle used by the other bar code methods. It must be released with
        /// ClearBarCodeModel.
        /// </summary>
        public int CreateBarCodeModel(HTuple genParamName, HTuple genParamValue, out HTuple barCodeHandle)
        {
            barCodeHandle = null;
            try
            {
                HOperatorSet.CreateBarCodeModel(genParamName, genParamValue, out barCodeHandle);
                return 1;
            }
            catch { return 0; }
        }
        /// <summary>
        /// Frees the bar code handle; the handle must not be used by any method after this call.
        /// </summary>
        public int ClearBarCodeModel(HTuple barCodeHandle)
        {
            try
            {
                HOperatorSet.ClearBarCodeModel(barCodeHandle);
                return 1;
            }
            catch { return 0; }
        }
    }
}
