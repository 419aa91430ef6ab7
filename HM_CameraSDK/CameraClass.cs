/*
 * Wraps one SDK camera device. Open picks the device by index, hooks its connection and image
 * callbacks, selects Line1 triggering and starts a grab loop. CamOp then gates the trigger and
 * mode methods. Each grabbed frame is cloned into a mutex-guarded list; the newest one is turned
 * into a GDI+ bitmap and then a HALCON image and raised through CameraImageEvent, while status
 * text goes out through CameraMessageEvent. SetValue maps ParameterName ordinals to device feature
 * names and types, and the trigger helpers combine those settings to switch between line, software
 * and free-running acquisition.
 */
using HalconDotNet;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using ThridLibray;

namespace HM_CameraSDK
{
    /// <summary>
    /// 相机类
    /// </summary>
    public class CameraClass
    {
        /// <summary>
        /// Set by Open and set to null by OnConnectLoss, so any member using it after a lost
        /// connection must check for null.
        /// </summary>
        public IDevice Camera_dev;
        public string CameraName;
        [DllImport("kernel32.dll")]
        public static extern void CopyMemory(Int32 Destination, Int32 add, int Length);
        /// <summary>
        /// Filled by OnImageGrabbed with cloned frames and emptied there again; every access is
        /// wrapped in m_mutex because the callback can overlap with itself.
        /// </summary>
        public List<IGrabbedRawData> m_frameList = new List<IGrabbedRawData>();
        public Mutex m_mutex = new Mutex();
        /// <summary>
        /// Becomes true only after both the device open and the grab loop start succeed, and
        /// OnConnectLoss clears it; the trigger and mode methods return immediately while it is
        /// false.
        /// </summary>
        public bool CamOp = false;
        // 相机信息
        public bool ColorCamera = false;
        /// <summary>
        /// 相机类构造函数
        /// </summary>
        public CameraClass()
        {

        }

        /// <summary>
        /// 查找并打开相机
        /// </summary>
        /// <returns></returns>
        public int Open(int Index, string Name)
        {
            try
            {
                // Index -1 returns 0 before CameraName or Camera_dev is touched, so an earlier
                // device stays in place.
                if (Index == -1) return 0;//-1时表示没相机
                CameraName = Name;
                //通过枚举，获取已连接设备
                Camera_dev = Enumerator.GetDeviceByIndex(Index);
                //注册相机操作相关回调函数
                Camera_dev.CameraOpened += OnCameraOpen;
                // The handlers are attached before Open is tried, so they stay attached and
                // Camera_dev stays set even when this method later returns 0.
                Camera_dev.ConnectionLost += OnConnectLoss;
                Camera_dev.CameraClosed += OnCameraClose;
                // 打开设备
                if (!Camera_dev.Open())
                {
                    return 0;
                }

                // Line1 triggering is selected before grabbing starts, so the grab loop begins in
                // line-trigger mode until another trigger method changes it.
                Camera_dev.TriggerSet.Open(TriggerSourceEnum.Line1);
                // Eight SDK buffers are allocated for the stream before the image callback is
                // hooked and grabbing begins.
                Camera_dev.StreamGrabber.SetBufferCount(8);
                //注册回调函数
                Camera_dev.StreamGrabber.ImageGrabbed += OnImageGrabbed;
                // 开始采集
                if (!Camera_dev.GrabUsingGrabLoopThread())
                {
                    return 0;
                }
                // Reaching this line means open and grab both succeeded; this is the only place
                // that returns 1.
                CamOp = true;
                OutCameraMessageEvent(string.Format("Info: {0}-相机连接成功!", CameraName));
                return 1;
            }
            catch (Exception ex)
            {
                // Any exception becomes a message event and a 0 return; nothing is rethrown to the
                // caller.
                OutCameraMessageEvent(string.Format("Error: {0}-相机连接失败：", CameraName) + ex.ToString());
                return 0;
            }
        }
        /// <summary>
        /// 关闭相机
        /// </summary>
        public void Close()
        {
            try
            {
                // After OnConnectLoss has run, the device is null, so Close only reports an
                // invalid device and does nothing else.
                if (Camera_dev == null)
                {
                    OutCameraMessageEvent(string.Format("Error: {0}-Device is invalid!", CameraName));
                    return;
                }
                OutCameraMessageEvent(string.Format("Info: {0}-相机关闭!", CameraName));
                //注销相机回调函数
                if (CamOp)
                {
                    Camera_dev.StreamGrabber.ImageGrabbed -= OnImageGrabbed;
                    Camera_dev.ShutdownGrab();
                }

                // Trigger mode is set to Off before the device is released.
                using (IEnumParameter enumPram = (Camera_dev.ParameterCollection[ParametrizeNameSet.TriggerMode]))
                {
                    enumPram.SetValue("Off");
                }

                // These steps run whether or not CamOp was set. An exception at any step is
                // swallowed by the empty catch, which silently skips the steps after it.
                Camera_dev.StreamGrabber.ImageGrabbed -= OnImageGrabbed;
                Camera_dev.ShutdownGrab();
                Camera_dev.Dispose();
                Camera_dev.Close();
            }
            catch
            {

            }
        }
        /// <summary>
        /// 相机常开回调函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCameraOpen(Object sender, EventArgs e)
        {
        }
        /// <summary>
        /// 相机关闭回调函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCameraClose(Object sender, EventArgs e)
        {

        }
        /// <summary>
        /// 断开相机回调函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnConnectLoss(Object sender, EventArgs e)
        {
            // Called by the SDK when the link drops. It stops grabbing, releases the device and
            // clears both Camera_dev and CamOp, so later calls return early.
            Camera_dev.ShutdownGrab();
            Camera_dev.Dispose();
            Camera_dev = null;
            CamOp = false;
        }
        /// <summary>
        /// 图像采集回调函数 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void OnImageGrabbed(Object sender, GrabbedEventArgs e)
        {
            // The SDK result is cloned under the mutex because it is only used after the callback
            // has moved on.
            m_mutex.WaitOne();
            m_frameList.Add(e.GrabResult.Clone());
            m_mutex.ReleaseMutex();
            if (m_frameList.Count == 0)
            {
                Thread.Sleep(10);
            }
            else
            {
                m_mutex.WaitOne();
                // Only the newest frame is converted and the list is cleared. If three frames had
                // queued up (indices 0 to 2), only index 2 is processed and the other two are
                // dropped.
                IGrabbedRawData frame = m_frameList.ElementAt(m_frameList.Count - 1);
                m_frameList.Clear();
                m_mutex.ReleaseMutex();
                GC.Collect();
                try
                {
                    // Frames whose pixel format equals this code take the 24-bit colour path;
                    // every other format is handled as an 8-bit single-channel image.
                    if ((int)frame.PixelFmt == 35127316) //==RGB8Packed
                    {
                        Bitmap mybitmap1 = frame.ToBitmap(true);
                        Rectangle rect1 = new Rectangle(0, 0, mybitmap1.Width, mybitmap1.Height);
                        // Scan0 stays valid only while the bits are locked, so UnlockBits must
                        // stay after every HALCON use of the pointer.
                        BitmapData srcBmpData1 = mybitmap1.LockBits(rect1, ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                        HObject image1;
                        // The "bgr" order matches GDI+ 24bpp memory, which stores blue, green and
                        // red in that order for each pixel.
                        HOperatorSet.GenImageInterleaved(out image1, srcBmpData1.Scan0, "bgr", mybitmap1.Width, mybitmap1.Height, 0, "byte", 0, 0, 0, 0, -1, 0);
                        HImage hv_Image1 = new HImage();
                        HTuple pointerRed, pointerGreen, pointerBlue, type, width, height;
                        // The interleaved image is split into three channel pointers and rebuilt
                        // as a three-channel HImage, and that image is what subscribers receive.
                        HOperatorSet.GetImagePointer3(image1, out pointerRed, out pointerGreen, out pointerBlue, out type, out width, out height);
                        hv_Image1.GenImage3(type, width, height, pointerRed, pointerGreen, pointerBlue);
                        // The image is disposed as soon as the event returns, so handlers that
                        // keep it must copy it during the call.
                        OutCameraImageEvent(hv_Image1);//将单张图像传递出去
                        hv_Image1.Dispose();
                        image1.Dispose();
                        mybitmap1.UnlockBits(srcBmpData1);
                        mybitmap1.Dispose();
                    }
                    else
                    {
                        Bitmap mybitmap = frame.ToBitmap(false);
                        Rectangle rect = new Rectangle(0, 0, mybitmap.Width, mybitmap.Height);
                        // The bitmap is locked as 8-bit indexed and its buffer is passed to
                        // GenImage1 as a byte image of the bitmap's width and height.
                        BitmapData srcBmpData = mybitmap.LockBits(rect, ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
                        HObject image;
                        HOperatorSet.GenImage1(out image, "byte", mybitmap.Width, mybitmap.Height, srcBmpData.Scan0);
                        // Subscribers get this object only for the duration of the call; it is
                        // disposed immediately afterwards.
                        OutCameraImageEvent(image);//将单张图像传递出去
                        image.Dispose();
                        mybitmap.UnlockBits(srcBmpData);
                        mybitmap.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    // Conversion errors are reported as text and the frame is dropped; the
                    // callback itself never throws.
                    OutCameraMessageEvent(string.Format("Error: {0}-图像转换失败：", CameraName) + ex.ToString());
                }
            }


        }

        // 输出一帧图像部分

        /// <summary>
        /// 定义相机图像采集事件（外部监视）
        /// </summary>
        // 定义单张图像采集相关的事件
        public delegate void ImageEventHandler(object sender, ImageEventArgs e);
        /// <summary>
        /// Raised synchronously inside OnImageGrabbed, so handlers run on the SDK's grab callback,
        /// and the next steps of that callback wait until they return.
        /// </summary>
        public event ImageEventHandler CameraImageEvent;
        /// <summary>
        /// 图像采集事件
        /// </summary>
        /// <param name="image8Grey"></param>
        protected void OutCameraImageEvent(HObject image8Grey)
        {
            // With no subscribers, the null-conditional invoke does nothing and the image is
            // simply disposed by the caller.
            ImageEventArgs myArg = new ImageEventArgs(image8Grey);
            CameraImageEvent?.Invoke(this, myArg);
        }
        /// <summary>
        /// 定义相机提示信息事件（外部监视）
        /// </summary>
        // 定义提示信息
        public delegate void CameraMessageHandler(object sender, CameraMessageEventArgs e);
        public event CameraMessageHandler CameraMessageEvent;
        /// <summary>
        /// 提示信息事件
        /// </summary>
        /// <param name="info"></param>
        protected void OutCameraMessageEvent(string info)
        {
            CameraMessageEventArgs myArg = new CameraMessageEventArgs(info);
            CameraMessageEvent?.Invoke(this, myArg);
        }

        // 相机参数部分

        // 定义相机参数名称枚举
        public enum ParameterName { ExposureTimeAbs, GainRaw, TriggerDelay, AcquisitionMode, TriggerMode, TriggerSource, LineSelector, LineMode, LineInverter };

        /// <summary>
        /// 设置相机参数
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetValue(int key, string value)
        {
            // Starts as true, so a key outside ParameterName hits the default branch and reports
            // success; for example, key 99 returns true without touching the device.
            bool result = true;
            // Each ParameterName ordinal is mapped to its device feature name and to the type
            // string that SetPrmValue expects.
            switch (key)
            {

                case (int)ParameterName.ExposureTimeAbs:
                    result = SetPrmValue("ExposureTimeAbs", value, "Float");
                    break;
                case (int)ParameterName.GainRaw:
                    result = SetPrmValue("GainRaw", value, "Float");
                    break;
                case (int)ParameterName.TriggerDelay:
                    result = SetPrmValue("TriggerDelay", value, "Float");
                    break;
                case (int)ParameterName.AcquisitionMode:
                    result = SetPrmValue("AcquisitionMode", value, "Enumeration");
                    break;
                case (int)ParameterName.TriggerMode:
                    result = SetPrmValue("TriggerMode", value, "Enumeration");
                    break;
                case (int)ParameterName.TriggerSource:
                    result = SetPrmValue("TriggerSource", value, "Enumeration");
                    break;
                case (int)ParameterName.LineSelector:
                    result = SetPrmValue("LineSelector", value, "Enumeration");
                    break;
                case (int)ParameterName.LineMode:
                    result = SetPrmValue("LineMode", value, "Enumeration");

                    break;
                case (int)ParameterName.LineInverter:
                    result = SetPrmValue("LineInverter", value, "Bool");
                    break;
                default:
                    break;
            }
            return result;
        }
        /// <summary>
        /// The type string is compared exactly and case-sensitively ("string", "Enumeration",
        /// "Integer", "Float", "Bool"), and an unmatched type falls through to false. Parse errors,
        /// such as "abc" for Float, and a null Camera_dev both throw inside the try and become
        /// false.
        /// </summary>
        public bool SetPrmValue(string key, string value, string type)
        {
            try
            {
                if ("string" == type)
                {
                    using (IStringParameter StrPrm = Camera_dev.ParameterCollection[new StringName(key)])
                    {
                        return StrPrm.SetValue(value);
                    }
                }
                else if ("Enumeration" == type)
                {
                    using (IEnumParameter EnumPrm = Camera_dev.ParameterCollection[new EnumName(key)])
                    {
                        return EnumPrm.SetValue(value);
                    }
                }
                else if ("Integer" == type)
                {
                    using (IIntegraParameter IntPrm = Camera_dev.ParameterCollection[new IntegerName(key)])
                    {
                        return IntPrm.SetValue(int.Parse(value));
                    }
                }
                else if ("Float" == type)
                {
                    using (IFloatParameter FloatPrm = Camera_dev.ParameterCollection[new FloatName(key)])
                    {
                        return FloatPrm.SetValue(float.Parse(value));
                    }
                }
                else if ("Bool" == type)
                {
                    using (IBooleanParameter BoolPrm = Camera_dev.ParameterCollection[new BooleanName(key)])
                    {
                        return BoolPrm.SetValue(bool.Parse(value));
                    }
                }
            }
            catch (Exception)
            {

            }

            return false;
        }
        // 设置线触发
        public void LineTriggerSet()
        {
            // Source, acquisition mode and trigger mode are set in that order before the trigger
            // set is started; their bool results are ignored.
            if (!CamOp) return;
            SetValue((int)ParameterName.TriggerSource, "Line1");
            SetValue((int)ParameterName.AcquisitionMode, "Continuous");
            SetValue((int)ParameterName.TriggerMode, "On");
            //连续采集模式
            Camera_dev.TriggerSet.Start();
        }
        // 软触发
        public void SoftwareTrigger()
        {
            if (!CamOp) return;
            if (Camera_dev == null)
            {
                return;
            }

            try
            {
                // Each call switches the trigger source to software, so line triggering stays off
                // afterwards until LineTriggerSet runs again.
                Camera_dev.TriggerSet.Open(TriggerSourceEnum.Software);
                //设置软触发参数
                SetValue((int)ParameterName.TriggerMode, "On");
                //执行软触发
                Camera_dev.ExecuteSoftwareTrigger();
            }
            catch
            {

            }
        }
        /// <summary>
        /// 连续采集图像
        /// </summary>
        public void OpenConsecutive()
        {
            if (!CamOp) return;
            if (Camera_dev == null)
            {
                return;
            }
            else if (Camera_dev.IsOpen == false)
            {
                return;
            }
            // Trigger mode Off with continuous acquisition makes the camera deliver frames without
            // any trigger.
            SetValue((int)ParameterName.AcquisitionMode, "Continuous");
            SetValue((int)ParameterName.TriggerMode, "Off");
            //连续采集模式
            Camera_dev.TriggerSet.Start();

        }
        /// <summary>
        /// 关闭连续采集
        /// </summary>
        public void CloseConsecutive()
        {
            if (!CamOp) return;
            // Only CamOp guards this call, so it relies on OnConnectLoss having cleared CamOp
            // whenever Camera_dev is null.
            Camera_dev.TriggerSet.Close();
        }

    }
}
