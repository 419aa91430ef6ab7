/*
 * Manages several MvCamCtrl cameras, each matched and opened by its user-defined device name.
 * HM_HIVKVisionSDK asks a throwaway HIVKVisionSDK for the filtered device names. It then gives
 * each name its own HIVKVisionSDK, calls CameraConnect on it, and keeps only the ones that return
 * 1, stored in CameraList under their name. Each HIVKVisionSDK opens its device in continuous
 * acquisition with triggering on and starts the SDK stream. The start and trigger methods set
 * trigger mode and source, then make sure a background ReceiveThreadProcess is running; that
 * thread turns every frame into an RGB HImage and raises CameraImageEvent. Status text is sent
 * through CameraMessageEvent, and CameraConnect must succeed before any trigger or parameter call,
 * since those all use the opened handle.
 */
using System;
using System.Collections.Generic;

using MvCamCtrl.NET;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using HalconDotNet;

namespace HM_CameraSDK
{
    public class HM_HIVKVisionSDK
    {
        /// <summary>
        /// Holds the names that connected successfully after init; before init it may hold raw
        /// enumerated names filled in by ReturnCameraName.
        /// </summary>
        public List<string> CameraName = new List<string>();
        /// <summary>
        /// Serial numbers and model names from the last HM_HIVKVisionSDKSerial call, in alternating
        /// order.
        /// </summary>
        public List<string> SerialNum = new List<string>();
        /// <summary>
        /// Maps device user-defined name to its connected camera object; it is never cleared, so
        /// entries from earlier init calls persist unless overwritten.
        /// </summary>
        public Dictionary<string, HIVKVisionSDK> CameraList=new Dictionary<string, HIVKVisionSDK>();
        public static HM_HIVKVisionSDK HivkVisionSDK = new HM_HIVKVisionSDK();
        public HM_HIVKVisionSDK()
        {
            // Every construction overwrites the static HivkVisionSDK, so it refers to the most
            // recently created manager.
            HivkVisionSDK =this;
        }

        
        /// <summary>
        /// Returns 0 after showing a message box when no matching device is found. Otherwise it
        /// returns 1, even if every camera fails to connect and CameraName ends up empty.
        /// </summary>
        public int HM_HIVKVisionSDKInit()
        {
            // Five objects are prepared ahead of time, and the padding loop below adds more so
            // that cameralist[i] exists for every name index.
            List < HIVKVisionSDK > cameralist= new List<HIVKVisionSDK>();
            cameralist.Add(new HIVKVisionSDK());
            cameralist.Add(new HIVKVisionSDK());
            cameralist.Add(new HIVKVisionSDK());
            cameralist.Add(new HIVKVisionSDK());
            cameralist.Add(new HIVKVisionSDK());
            // A separate temporary instance only enumerates; its own handle is never opened, and
            // only names passing DeviceListAcq's filter come back.
            CameraName = new HIVKVisionSDK().DeviceListAcq();
            while (cameralist.Count < CameraName.Count)
            {
                cameralist.Add(new HIVKVisionSDK());
            }
            if (CameraName.Count == 0)
            {
                MessageBox.Show("HIVKVisionSDK未查找到设备");
                return 0;
            }
            else
            {
                // After a failed connect removes entry i, i-- makes the next name, which has slid
                // into slot i, get checked. Example: names A, B, C with B failing gives A, C, and
                // i returns to 1, so C is then tried with cameralist[1].
                for (int i = 0; i < CameraName.Count; i++)
                {
                    
                    SetHObjectLibraryValue(CameraName[i], cameralist[i]);
                    
                    // CameraConnect returns 1 only when a matching device was created, opened and
                    // started grabbing.
                    if (CameraList[CameraName[i]].CameraConnect(CameraName[i]) != 1)
                    {
                        CameraList.Remove(CameraName[i]);
                        CameraName.Remove(CameraName[i]);
                        i--;
                    }
                }
                return 1;
            }//else end

        }//HM_HIVKVisionSDKInit End
     
        /// <summary>
        /// Returns a flat list of pairs: for two cameras it gives [serial0, model0, serial1,
        /// model1]. Clear empties the old list object first, so a caller still holding the earlier
        /// reference sees it emptied before the field is replaced.
        /// </summary>
        public List<string> HM_HIVKVisionSDKSerial()
        {
            SerialNum.Clear();
            HIVKVisionSDK visionSDK = new HIVKVisionSDK();
            SerialNum = visionSDK.SerialNum();
            return SerialNum;
        }
        /// <summary>
        /// Writes the entry for Key, replacing an existing value or adding a new one. It returns
        /// right after the replacement, so the foreach never resumes over a dictionary that has
        /// just been written.
        /// </summary>
        private void SetHObjectLibraryValue(string Key, HIVKVisionSDK camera)
        {
            foreach (string key in CameraList.Keys)
            {
                if (key == Key)
                {
                    CameraList[Key] = camera;
                    return;
                }
            }
            CameraList.Add(Key, camera);
        }
        /// <summary>
        /// If nothing has been collected yet, it falls back to a fresh enumeration, which returns
        /// filtered device names whether or not they were ever connected.
        /// </summary>
        public List<string> ReturnCameraName()
        {
            if (CameraName.Count == 0)
            {
                CameraName = new HIVKVisionSDK().DeviceListAcq();
            }
            return CameraName;
        }
    }//class HM_HIVKVisionSDK end

    /// <summary>
    /// Wraps one camera handle: connection, triggering, parameters, and a receive thread that
    /// delivers frames as Halcon images.
    /// </summary>
    public class HIVKVisionSDK
    {
        /// <summary>
        /// Used by the receive thread to copy each frame from the SDK's buffer into m_BufForDriver.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CopyMemory")]
        public static extern void CopyMemory(IntPtr dest, IntPtr src, uint count);
        /// <summary>
        /// Overwritten by every enumeration call on this instance; pDeviceInfo entries are read up
        /// to nDeviceNum.
        /// </summary>
        private MyCamera.MV_CC_DEVICE_INFO_LIST m_stDeviceList = new MyCamera.MV_CC_DEVICE_INFO_LIST();
        /// <summary>
        /// Created with the instance; CameraConnect binds it to a device, and every later call goes
        /// through it.
        /// </summary>
        private MyCamera m_MyCamera = new MyCamera();
        /// <summary>
        /// Loop condition for ReceiveThreadProcess. The start and trigger methods set it true;
        /// CameraClose sets it false to end the loop.
        /// </summary>
        private Boolean m_bGrabbing = false;
        /// <summary>
        /// Capacity of m_BufForDriver in bytes. It only grows, to the largest frame seen so far.
        /// </summary>
        private UInt32 m_nBufSizeForDriver = 0;
        /// <summary>
        /// Unmanaged copy of the latest frame, allocated by the receive thread and freed by
        /// CameraClose.
        /// </summary>
        private IntPtr m_BufForDriver = IntPtr.Zero;
        /// <summary>
        /// Header of the most recently copied frame. Start and trigger calls reset its length to 0
        /// and its pixel type to undefined before grabbing.
        /// </summary>
        private MyCamera.MV_FRAME_OUT_INFO_EX m_stFrameInfo = new MyCamera.MV_FRAME_OUT_INFO_EX();
        /// <summary>
        /// At most one receive thread per instance: it is created only while this field is null,
        /// and CameraClose nulls it.
        /// </summary>
        public Thread m_hReceiveThread;
        /// <summary>
        /// Static, so the buffer copies of all camera instances share one lock and run one at a
        /// time.
        /// </summary>
        private static readonly object BufForDriverLock = new object();
        public String CameraName;
        /// <summary>
        /// StartTime is stamped when a frame arrives; StopTime and Timepoor (seconds between the
        /// two) are set only on the pixel-conversion path.
        /// </summary>
        public DateTime StartTime;
        public DateTime StopTime;
        public Double Timepoor;
        /// <summary>
        /// The numeric values are the int keys that SetParameter and GetParameter switch on.
        /// </summary>
        public enum ParameterName
        {
            ExposureTime = 0,
            Gain = 1,
            TriggerDelay = 2,
            AcquisitionMode = 3,
            TriggerMode = 4,
            TriggerSource = 5,
            LineSelector = 6,
            LineMode = 7,
            LineInverter = 8,
        }

        #region 连接管理
        /// <summary>
        /// 开启相机连接
        /// </summary>
        /// <returns></returns>
        public int CameraConnect(string cameraName)
        {
            CameraName = cameraName;
            GC.Collect();
            // m_stDeviceList is refreshed on each connect, so devices attached since the last
            // enumeration are visible.
            int nRet = MyCamera.MV_CC_EnumDevices_NET(MyCamera.MV_GIGE_DEVICE | MyCamera.MV_USB_DEVICE, ref m_stDeviceList);
            if (nRet != MyCamera.MV_OK)
            {
                OutCameraMessageEvent(string.Format("Error: {0}-Enumerate devices fail!", CameraName));
                return 0;
            }
            Boolean isHaveDevice = false;
            for (int i = 0; i < m_stDeviceList.nDeviceNum; i++)
            {
                string str = "";
                // Each pDeviceInfo entry is an unmanaged pointer that must be marshalled into the
                // managed struct before its transport type can be read.
                MyCamera.MV_CC_DEVICE_INFO device = (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(m_stDeviceList.pDeviceInfo[i], typeof(MyCamera.MV_CC_DEVICE_INFO));
                if (device.nTLayerType == MyCamera.MV_GIGE_DEVICE)
                {
                    MyCamera.MV_GIGE_DEVICE_INFO gigeInfo = (MyCamera.MV_GIGE_DEVICE_INFO)MyCamera.ByteToStruct(device.SpecialInfo.stGigEInfo, typeof(MyCamera.MV_GIGE_DEVICE_INFO));
                    str = gigeInfo.chUserDefinedName;
                }
                else if (device.nTLayerType == MyCamera.MV_USB_DEVICE)
                {
                    MyCamera.MV_USB3_DEVICE_INFO usbInfo = (MyCamera.MV_USB3_DEVICE_INFO)MyCamera.ByteToStruct(device.SpecialInfo.stUsb3VInfo, typeof(MyCamera.MV_USB3_DEVICE_INFO));
                    str = usbInfo.chUserDefinedName;
                }
                // Devices of any other transport type leave str at its initial value and are
                // compared using that.
                if (CameraName == str)
                {
                    isHaveDevice = true;
                    if (m_MyCamera == null)
                    {
                        m_MyCamera = new MyCamera();
                        if (m_MyCamera == null)
                        {
                            OutCameraMessageEvent(string.Format("Error: {0}-Create an cameraobject fail!", CameraName));
                            return 0;
                        }
                    }
                    // The handle must be created from the device info before it can be opened; if
                    // opening fails, the created handle is destroyed again.
                    nRet = m_MyCamera.MV_CC_CreateDevice_NET(ref device);
                    if (nRet != MyCamera.MV_OK)
                    {
                        OutCameraMessageEvent(string.Format("Error: {0}-Create an device fail!", CameraName));
                        return 0;
                    }

                    // ch:打开设备 | en:Open device
                    nRet = m_MyCamera.MV_CC_OpenDevice_NET();
                    if (nRet != MyCamera.MV_OK)
                    {
                        m_MyCamera.MV_CC_DestroyDevice_NET();
                        OutCameraMessageEvent(string.Format("Error: {0}-Device open fail!", CameraName));
                        return 0;
                    }

                    // ch:探测网络最佳包大小(只对GigE相机有效) | en:Detection network optimal package size(It only works for the GigE camera)
                    if (device.nTLayerType == MyCamera.MV_GIGE_DEVICE)
                    {
                        // Only for GigE devices: a positive optimal packet size is written to
                        // GevSCPSPacketSize. Failures here only send a warning and do not abort
                        // the connection.
                        int nPacketSize = m_MyCamera.MV_CC_GetOptimalPacketSize_NET();
                        if (nPacketSize > 0)
                        {
                            nRet = m_MyCamera.MV_CC_SetIntValue_NET("GevSCPSPacketSize", (uint)nPacketSize);
                            if (nRet != MyCamera.MV_OK)
                            {
                                OutCameraMessageEvent(string.Format("Warm: {0}-Set Packet Size failed!", CameraName));
                            }
                        }
                        else
                        {
                            OutCameraMessageEvent(string.Format("Warm: {0}-Get Packet Size failed!", CameraName));
                        }
                    }
                    // Return codes are ignored. With acquisition continuous and trigger mode on,
                    // the camera waits for a trigger after connecting, and StartGrabbing_NET later
                    // turns triggering off.
                    m_MyCamera.MV_CC_SetEnumValue_NET("AcquisitionMode", (uint)MyCamera.MV_CAM_ACQUISITION_MODE.MV_ACQ_MODE_CONTINUOUS);
                    m_MyCamera.MV_CC_SetEnumValue_NET("TriggerMode", (uint)MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON);

                    // ch:开始取流 | en:Start grab image
                    nRet = m_MyCamera.MV_CC_StartGrabbing_NET();
                    if (nRet != MyCamera.MV_OK)
                    {
                        // On failure the flag is cleared, any existing receive thread is joined,
                        // and the device is closed before being destroyed.
                        m_bGrabbing = false;
                        if (m_hReceiveThread != null)
                            m_hReceiveThread.Join();
                        m_MyCamera.MV_CC_CloseDevice_NET();
                        m_MyCamera.MV_CC_DestroyDevice_NET();
                        OutCameraMessageEvent(string.Format("Error: {0}-Start Grabbing Fail!", CameraName));
                        return 0;
                    }
                }
            }
            // Reached when no enumerated device carried the requested name.
            if (!isHaveDevice)
            {
                OutCameraMessageEvent(string.Format("Error: {0}-Device query fail!", CameraName));
                return 0;
            }
            OutCameraMessageEvent(string.Format("Info: {0}-Device connect OK!", CameraName));
            return 1;
        }
        /// <summary>
        /// 关闭相机
        /// </summary>
        /// <returns></returns>
        public int CameraClose()
        {
            // ch:取流标志位清零 | en:Reset flow flag bit
            if (m_bGrabbing)
            {
                // Clearing the flag ends the receive loop, at the latest after its current wait of
                // up to 1000 ms. Join blocks until the thread exits, so it no longer touches
                // m_BufForDriver when the buffer is freed below.
                m_bGrabbing = false;
                m_hReceiveThread.Join();
            }
            // ch:释放相关buffer | en:Release related buffer
            if (m_BufForDriver != IntPtr.Zero)
            {
                // The pointer is zeroed after freeing so a later close or a new receive thread
                // never frees or reuses released memory.
                Marshal.FreeHGlobal(m_BufForDriver);
                m_BufForDriver = IntPtr.Zero;
            }
            // Nulling the thread lets a later start or trigger call create a fresh receive thread.
            if (m_hReceiveThread != null)
            {
                m_hReceiveThread.Abort();
                m_hReceiveThread = null;
            }
            // Every path returns 1; the device is closed first and then destroyed, the reverse of
            // create-then-open.
            if (m_MyCamera == null)
                return 1;
            // ch:关闭设备 | en:Close device
            m_MyCamera.MV_CC_CloseDevice_NET();

            // ch:销毁设备 | en:Destroy device
            m_MyCamera.MV_CC_DestroyDevice_NET();
            OutCameraMessageEvent(string.Format("Info: {0}-Device destruction completed!", CameraName));
            return 1;
        }
        /// <summary>
        /// 开始图像获取
        /// </summary>
        /// <returns></returns>
        public int StartGrabbing_NET()
        {
            // Trigger mode 0 turns triggering off, so the continuous acquisition set at connect
            // streams frames freely.
            SetParameter((int)ParameterName.TriggerMode, 0);
            if (!m_bGrabbing)
            {
                m_bGrabbing = true;
            }
            // The frame header is reset only when a new thread is created; if a thread is already
            // running, it keeps receiving.
            if (m_hReceiveThread == null)
            {
                m_stFrameInfo.nFrameLen = 0;//取流之前先清除帧长度
                m_stFrameInfo.enPixelType = MyCamera.MvGvspPixelType.PixelType_Gvsp_Undefined;//图片拍一张清空格式
                m_hReceiveThread = new Thread(ReceiveThreadProcess);
                m_hReceiveThread.Start();
            }
            return 1;
        }
        /// <summary>
        /// 停止采集
        /// </summary>
        /// <returns></returns>
        public int StopGrabbing_NET()
        {
            // Puts the camera back into triggered mode, using the same source value that
            // TriggerSoftware sets before sending its command. Neither the receive thread nor
            // m_bGrabbing is changed, so the thread keeps polling for frames.
            SetParameter((int)ParameterName.TriggerMode, 1);
            SetParameter((int)ParameterName.TriggerSource, 7);
            return 1;
        }
        /// <summary>
        /// 软触发
        /// </summary>
        /// <returns></returns>
        public int TriggerSoftware()
        {
            // Each call reselects trigger mode and source before firing, so it works whether the
            // camera was streaming or waiting on another source.
            SetParameter((int)ParameterName.TriggerMode, 1);
            SetParameter((int)ParameterName.TriggerSource, 7);
            m_stFrameInfo.nFrameLen = 0;//取流之前先清除帧长度
            m_stFrameInfo.enPixelType = MyCamera.MvGvspPixelType.PixelType_Gvsp_Undefined;//图片拍一张清空格式
            if (!m_bGrabbing)
            {
                m_bGrabbing = true;
            }
            if (m_hReceiveThread == null)
            {
                m_hReceiveThread = new Thread(ReceiveThreadProcess);
                m_hReceiveThread.Start();
            }
            #region 软触发
            // One command produces at most one frame, which the receive thread picks up. A failure
            // is only reported as a message, and the method still returns 1.
            int nRet = m_MyCamera.MV_CC_SetCommandValue_NET("TriggerSoftware");
            if (nRet != MyCamera.MV_OK)
            {
                OutCameraMessageEvent(string.Format("Error: {0}-Trigger Software Fail!", CameraName));
            }
            #endregion
            return 1;
        }
        /// <summary>
        /// 开启外部触发
        /// </summary>
        /// <returns></returns>
        public int ExternalTrigger()
        {
            // Same as TriggerSoftware except for source 3 instead of 7, and no command is sent:
            // frames come when the camera's external trigger fires.
            SetParameter((int)ParameterName.TriggerMode, 1);
            SetParameter((int)ParameterName.TriggerSource, 3);
            if (!m_bGrabbing)
            {
                m_bGrabbing = true;
            }
            if (m_hReceiveThread == null)
            {
                m_stFrameInfo.nFrameLen = 0;//取流之前先清除帧长度
                m_stFrameInfo.enPixelType = MyCamera.MvGvspPixelType.PixelType_Gvsp_Undefined;//图片拍一张清空格式
                m_hReceiveThread = new Thread(ReceiveThreadProcess);
                m_hReceiveThread.Start();
            }
            return 1;
        }
        /// <summary>
        /// 查找相机
        /// </summary>
        /// <returns></returns>
        public List<string> DeviceListAcq()
        {
            List<string> deviceList = new List<string>();
            // ch:创建设备列表 | en:Create Device List
            GC.Collect();
            m_stDeviceList.nDeviceNum = 0;
            int nRet = MyCamera.MV_CC_EnumDevices_NET(MyCamera.MV_GIGE_DEVICE | MyCamera.MV_USB_DEVICE, ref m_stDeviceList);
            if (nRet != MyCamera.MV_OK)
            {
                OutCameraMessageEvent(string.Format("Error: {0}-Enumerate devices fail!", "Null"));
                return deviceList;
            }
            for (int i = 0; i < m_stDeviceList.nDeviceNum; i++)
            {
                MyCamera.MV_CC_DEVICE_INFO device = (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(m_stDeviceList.pDeviceInfo[i], typeof(MyCamera.MV_CC_DEVICE_INFO));

                if (device.nTLayerType == MyCamera.MV_GIGE_DEVICE)
                {
                    MyCamera.MV_GIGE_DEVICE_INFO gigeInfo = (MyCamera.MV_GIGE_DEVICE_INFO)MyCamera.ByteToStruct(device.SpecialInfo.stGigEInfo, typeof(MyCamera.MV_GIGE_DEVICE_INFO));

                    // A device is listed only if its user-defined name is non-empty and its
                    // manufacturer name equals the fixed string. Devices of other transport types
                    // are never listed.
                    if (gigeInfo.chUserDefinedName != ""&& gigeInfo.chManufacturerName== "Basler")
                    {
                        deviceList.Add(gigeInfo.chUserDefinedName);
                        
                    }

                }

                else if (device.nTLayerType == MyCamera.MV_USB_DEVICE)
                {
                    MyCamera.MV_USB3_DEVICE_INFO usbInfo = (MyCamera.MV_USB3_DEVICE_INFO)MyCamera.ByteToStruct(device.SpecialInfo.stUsb3VInfo, typeof(MyCamera.MV_USB3_DEVICE_INFO));
                    
                    if (usbInfo.chUserDefinedName != "" && usbInfo.chManufacturerName == "Basler")
                    {
                        deviceList.Add(usbInfo.chUserDefinedName);
                        
                    }
                }
            }
            return deviceList;
        }
        /// <summary>
        /// 获取序列号
        /// </summary>
        /// <returns></returns>
        public List<string> SerialNum()
        {
            List<string> ListSerialNum = new List<string>();
            GC.Collect();
            m_stDeviceList.nDeviceNum = 0;
            int nRet = MyCamera.MV_CC_EnumDevices_NET(MyCamera.MV_GIGE_DEVICE | MyCamera.MV_USB_DEVICE, ref m_stDeviceList);
            if (nRet != MyCamera.MV_OK)
            {
                OutCameraMessageEvent(string.Format("Error: {0}-Enumerate devices fail!", "Null"));
                return ListSerialNum;
            }



            for (int i = 0; i < m_stDeviceList.nDeviceNum; i++)
            {
                MyCamera.MV_CC_DEVICE_INFO device = (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(m_stDeviceList.pDeviceInfo[i], typeof(MyCamera.MV_CC_DEVICE_INFO));
                if (device.nTLayerType == MyCamera.MV_GIGE_DEVICE)
                {
                    MyCamera.MV_GIGE_DEVICE_INFO gigeInfo = (MyCamera.MV_GIGE_DEVICE_INFO)MyCamera.ByteToStruct(device.SpecialInfo.stGigEInfo, typeof(MyCamera.MV_GIGE_DEVICE_INFO));
                    // Skipping both values together keeps the list strictly in serial, model
                    // order.
                    if (gigeInfo.chSerialNumber != "")
                    {
                        ListSerialNum.Add(gigeInfo.chSerialNumber);
                        ListSerialNum.Add(gigeInfo.chModelName);
                    }

                }

                else if (device.nTLayerType == MyCamera.MV_USB_DEVICE)
                {
                    MyCamera.MV_USB3_DEVICE_INFO usbInfo = (MyCamera.MV_USB3_DEVICE_INFO)MyCamera.ByteToStruct(device.SpecialInfo.stUsb3VInfo, typeof(MyCamera.MV_USB3_DEVICE_INFO));
                    if (usbInfo.chSerialNumber != "")
                    {
                        ListSerialNum.Add(usbInfo.chSerialNumber);
                        ListSerialNum.Add(usbInfo.chModelName);
                    }
                }
            }
            return ListSerialNum;
        }
        #endregion

        #region 参数设置

        /// <summary>
        /// 设置参数
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetParameter(int key, object value)
        {
            int result;
            switch (key)
            {
                case (int)ParameterName.ExposureTime://曝光时间
                    // Int32.Parse rejects fractional text such as "1500.5", so exposure, gain and
                    // delay must be given as whole numbers.
                    result = m_MyCamera.MV_CC_SetExposureTime_NET(Int32.Parse(value.ToString()));
                    if (result != MyCamera.MV_OK)
                        OutCameraMessageEvent(string.Format("Error: {0}-Set Exposure Time Fail!", CameraName));
                    else
                        OutCameraMessageEvent(string.Format("Info: {0}-Set Exposure Time OK!", CameraName));
                    break;
                case (int)ParameterName.Gain://增益
                    result = m_MyCamera.MV_CC_SetGain_NET(Int32.Parse(value.ToString()));
                    if (result != MyCamera.MV_OK)
                        OutCameraMessageEvent(string.Format("Error: {0}-Set Gain Fail!", CameraName));
                    else
                        OutCameraMessageEvent(string.Format("Info: {0}-Set Gain OK!", CameraName));
                    break;
                case (int)ParameterName.TriggerDelay://外部触发延迟时间
                    result = m_MyCamera.MV_CC_SetTriggerDelay_NET(Int32.Parse(value.ToString()));
                    if (result != MyCamera.MV_OK)
                        OutCameraMessageEvent(string.Format("Error: {0}-Set TriggerDelay Fail!", CameraName));
                    else
                        OutCameraMessageEvent(string.Format("Info: {0}-Set TriggerDelay OK!", CameraName));
                    break;
                case (int)ParameterName.AcquisitionMode://采集模式
                    // UInt32.Parse is used for the enumeration-style settings, so negative text
                    // throws.
                    result = m_MyCamera.MV_CC_SetAcquisitionMode_NET(UInt32.Parse(value.ToString()));
                    if (result != MyCamera.MV_OK)
                        OutCameraMessageEvent(string.Format("Error: {0}-Set AcquisitionMode Fail!", CameraName));
                    else
                        OutCameraMessageEvent(string.Format("Info: {0}-Set AcquisitionMode OK!", CameraName));
                    break;
                case (int)ParameterName.TriggerMode://触发模式
                    result = m_MyCamera.MV_CC_SetTriggerMode_NET(UInt32.Parse(value.ToString()));
                    if (result != MyCamera.MV_OK)
                        OutCameraMessageEvent(string.Format("Error: {0}-Set TriggerMode Fail!", CameraName));
                    else
                        OutCameraMessageEvent(string.Format("Info: {0}-Set TriggerMode OK!", CameraName));
                    break;
                case (int)ParameterName.TriggerSource://触发源
                    result = m_MyCamera.MV_CC_SetTriggerSource_NET(UInt32.Parse(value.ToString()));
                    if (result != MyCamera.MV_OK)
                        OutCameraMessageEvent(string.Format("Error: {0}-Set TriggerSource Fail!", CameraName));
                    else
                        OutCameraMessageEvent(string.Format("Info: {0}-Set TriggerSource OK!", CameraName));
                    break;
                case (int)ParameterName.LineSelector://信号线路选择
                    result = m_MyCamera.MV_CC_SetEnumValue_NET("LineSelector", UInt32.Parse(value.ToString()));
                    if (result != MyCamera.MV_OK)
                        OutCameraMessageEvent(string.Format("Error: {0}-Set LineSelector Fail!", CameraName));
                    else
                        OutCameraMessageEvent(string.Format("Info: {0}-Set LineSelector OK!", CameraName));
                    break;
                case (int)ParameterName.LineMode://信号线路模式
                    result = m_MyCamera.MV_CC_SetEnumValue_NET("LineMode", UInt32.Parse(value.ToString()));
                    if (result != MyCamera.MV_OK)
                        OutCameraMessageEvent(string.Format("Error: {0}-Set LineMode Fail!", CameraName));
                    else
                        OutCameraMessageEvent(string.Format("Info: {0}-Set LineMode OK!", CameraName));
                    break;
                case (int)ParameterName.LineInverter://线路反转
                    // Any value whose text is "true" in any letter case enables inversion; every
                    // other value disables it.
                    result = m_MyCamera.MV_CC_SetBoolValue_NET("LineInverter", value.ToString().ToLower() == "true");
                    if (result != MyCamera.MV_OK)
                        OutCameraMessageEvent(string.Format("Error: {0}-Set LineInverter Fail!", CameraName));
                    else
                        OutCameraMessageEvent(string.Format("Info: {0}-Set LineInverter OK!", CameraName));
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void GetParameter(int key, out string value)
        {
            value = "";
            int result;
            MyCamera.MVCC_FLOATVALUE f = new MyCamera.MVCC_FLOATVALUE();
            MyCamera.MVCC_ENUMVALUE enumValue = new MyCamera.MVCC_ENUMVALUE();
            switch (key)
            {
                case (int)ParameterName.ExposureTime://曝光时间
                    result = m_MyCamera.MV_CC_GetExposureTime_NET(ref f);
                    if (result == MyCamera.MV_OK)
                    {
                        value = f.fCurValue.ToString("F1");
                        OutCameraMessageEvent(string.Format("Error: {0}-Set Exposure Time Fail!", CameraName));
                    }
                    else
                        OutCameraMessageEvent(string.Format("Info: {0}-Set Exposure Time OK!", CameraName));
                    break;
                case (int)ParameterName.Gain://增益
                    result = m_MyCamera.MV_CC_GetGain_NET(ref f);
                    if (result == MyCamera.MV_OK)
                    {
                        value = f.fCurValue.ToString("F1");
                        OutCameraMessageEvent(string.Format("Error: {0}-Set Gain Fail!", CameraName));
                    }
                    else
                        OutCameraMessageEvent(string.Format("Info: {0}-Set Gain OK!", CameraName));
                    break;
                case (int)ParameterName.TriggerDelay://外部触发延迟时间
                    result = m_MyCamera.MV_CC_GetTriggerDelay_NET(ref f);
                    if (result == MyCamera.MV_OK)
                    {
                        value = f.fCurValue.ToString("F1");
                        OutCameraMessageEvent(string.Format("Error: {0}-Set TriggerDelay Fail!", CameraName));
                    }
                    else
                        OutCameraMessageEvent(string.Format("Info: {0}-Set TriggerDelay OK!", CameraName));
                    break;
                case (int)ParameterName.AcquisitionMode://采集模式
                    result = m_MyCamera.MV_CC_GetAcquisitionMode_NET(ref enumValue);
                    if (result == MyCamera.MV_OK)
                    {
                        // Enum readings are integer current values, so a value of 3 comes back as
                        // "3".
                        value = enumValue.nCurValue.ToString("F0");
                        OutCameraMessageEvent(string.Format("Error: {0}-Set AcquisitionMode Fail!", CameraName));
                    }
                    else
                        OutCameraMessageEvent(string.Format("Info: {0}-Set AcquisitionMode OK!", CameraName));
                    break;
                case (int)ParameterName.TriggerMode://触发模式
                    result = m_MyCamera.MV_CC_GetTriggerMode_NET(ref enumValue);
                    if (result == MyCamera.MV_OK)
                    {
                        value = enumValue.nCurValue.ToString("F0");
                        OutCameraMessageEvent(string.Format("Error: {0}-Set TriggerMode Fail!", CameraName));
                    }
                    else
                        OutCameraMessageEvent(string.Format("Info: {0}-Set TriggerMode OK!", CameraName));
                    break;
                case (int)ParameterName.TriggerSource://触发源
                    result = m_MyCamera.MV_CC_GetTriggerSource_NET(ref enumValue);
                    if (result == MyCamera.MV_OK)
                    {
                        value = enumValue.nCurValue.ToString("F0");
                        OutCameraMessageEvent(string.Format("Error: {0}-Set TriggerSource Fail!", CameraName));
                    }
                    else
                        OutCameraMessageEvent(string.Format("Info: {0}-Set TriggerSource OK!", CameraName));
                    break;
                case (int)ParameterName.LineSelector://信号线路选择
                    result = m_MyCamera.MV_CC_GetEnumValue_NET("LineSelector", ref enumValue);
                    if (result == MyCamera.MV_OK)
                    {
                        value = enumValue.nCurValue.ToString("F0");
                        OutCameraMessageEvent(string.Format("Error: {0}-Set LineSelector Fail!", CameraName));
                    }
                    else
                        OutCameraMessageEvent(string.Format("Info: {0}-Set LineSelector OK!", CameraName));
                    break;
                case (int)ParameterName.LineMode://信号线路模式
                    result = m_MyCamera.MV_CC_GetEnumValue_NET("LineMode", ref enumValue);
                    if (result == MyCamera.MV_OK)
                    {
                        value = enumValue.nCurValue.ToString("F0");
                        OutCameraMessageEvent(string.Format("Error: {0}-Set LineMode Fail!", CameraName));
                    }
                    else
                        OutCameraMessageEvent(string.Format("Info: {0}-Set LineMode OK!", CameraName));
                    break;
                case (int)ParameterName.LineInverter://线路反转
                    bool blValue = true;
                    result = m_MyCamera.MV_CC_GetBoolValue_NET("LineInverter", ref blValue);
                    if (result == MyCamera.MV_OK)
                    {
                        // bool.ToString yields "True" or "False", which SetParameter's
                        // case-insensitive comparison accepts back.
                        value = blValue.ToString();
                        OutCameraMessageEvent(string.Format("Error: {0}-Set LineInverter Fail!", CameraName));
                    }
                    else
                        OutCameraMessageEvent(string.Format("Info: {0}-Set LineInverter OK!", CameraName));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Selects line selector entry 0, then reads its LineStatus. Both return codes are ignored,
        /// so a failed read returns the initial true.
        /// </summary>
        public bool GetLine2Status()
        {
            bool blValue = true;
            int result = m_MyCamera.MV_CC_SetEnumValue_NET("LineSelector", 0);
            result = m_MyCamera.MV_CC_GetBoolValue_NET("LineStatus", ref blValue);
            return blValue;
        }

        #endregion

        #region 消息事件处理

        public delegate void CameraMessageHandler(object sender, CameraMessageEventArgs e);
        public event CameraMessageHandler CameraMessageEvent;

        /// <summary>
        /// Handlers run on the calling thread; nothing is raised when no one has subscribed.
        /// </summary>
        protected void OutCameraMessageEvent(string info)
        {
            CameraMessageEventArgs messageEvent = new CameraMessageEventArgs(info);
            if (CameraMessageEvent != null)
                CameraMessageEvent(this, messageEvent);
        }

        #endregion
        #region 图像事件处理

        public delegate void ImageEventHandler(object sender, ImageEventArgs e);
        public event ImageEventHandler CameraImageEvent;

        /// <summary>
        /// Called from the receive thread, so image handlers run there and block the next frame
        /// until they return.
        /// </summary>
        protected void OutCameraImageEvent(HObject  image8Grey)
        {
            ImageEventArgs imageEvent = new ImageEventArgs(image8Grey);
            if (CameraImageEvent != null)
                CameraImageEvent(this, imageEvent);
        }

        #endregion
        #region 取图
        /// <summary>
        /// 接受图片数据
        /// </summary>
        public void ReceiveThreadProcess()
        {

            MyCamera.MV_FRAME_OUT stFrameOut = new MyCamera.MV_FRAME_OUT();
            MyCamera.MV_DISPLAY_FRAME_INFO stDisplayInfo = new MyCamera.MV_DISPLAY_FRAME_INFO();
            while (m_bGrabbing)
            {
                // Waits up to 1000 ms for a frame. On failure it sleeps 5 ms and tries again, so
                // clearing m_bGrabbing is noticed within about a second.
                int nRet = m_MyCamera.MV_CC_GetImageBuffer_NET(ref stFrameOut, 1000);
                if (nRet == MyCamera.MV_OK)
                {
                    StartTime = DateTime.Now;
                    lock (BufForDriverLock)
                    {
                        // The buffer grows only when a frame is larger. Example: after a
                        // 1,000,000-byte frame, a 5,000,000-byte frame frees it and allocates
                        // 5,000,000 bytes, and later smaller frames reuse it.
                        if (m_BufForDriver == IntPtr.Zero || stFrameOut.stFrameInfo.nFrameLen > m_nBufSizeForDriver)
                        {
                            if (m_BufForDriver != IntPtr.Zero)
                            {
                                Marshal.FreeHGlobal(m_BufForDriver);
                                m_BufForDriver = IntPtr.Zero;
                            }

                            m_BufForDriver = Marshal.AllocHGlobal((Int32)stFrameOut.stFrameInfo.nFrameLen);
                            if (m_BufForDriver == IntPtr.Zero)
                            {
                                return;
                            }
                            m_nBufSizeForDriver = stFrameOut.stFrameInfo.nFrameLen;
                        }
                        // The header and the bytes are updated together under the lock, so a
                        // reader holding the same lock sees a matching frame and length.
                        m_stFrameInfo = stFrameOut.stFrameInfo;
                        CopyMemory(m_BufForDriver, stFrameOut.pBufAddr, stFrameOut.stFrameInfo.nFrameLen);
                    }
                    // The display and image paths read the SDK's own frame buffer, not the copy,
                    // so they must finish before FreeImageBuffer releases it.
                    stDisplayInfo.pData = stFrameOut.pBufAddr;
                    stDisplayInfo.nDataLen = stFrameOut.stFrameInfo.nFrameLen;
                    stDisplayInfo.nWidth = stFrameOut.stFrameInfo.nWidth;
                    stDisplayInfo.nHeight = stFrameOut.stFrameInfo.nHeight;
                    stDisplayInfo.enPixelType = stFrameOut.stFrameInfo.enPixelType;
                    //ch:显示一帧图像 | en:Display one frame image
                    m_MyCamera.MV_CC_DisplayOneFrame_NET(ref stDisplayInfo);
                    HImage image = new HImage();
                    // A frame that is already packed RGB8 is wrapped directly. Any other pixel
                    // type is first converted into a temporary RGB8 buffer.
                    if (stFrameOut.stFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_RGB8_Packed)
                    {
                        image.GenImageInterleaved(stDisplayInfo.pData, "rgb", (int)stDisplayInfo.nWidth, (int)stDisplayInfo.nHeight, 0, "byte", (int)stDisplayInfo.nWidth, (int)stDisplayInfo.nHeight, 0, 0, -1, 0);
                        OutCameraImageEvent(image);
                    }
                    else
                    {
                        // Allocates three bytes per pixel plus 2048 spare bytes. For 1920x1080
                        // that is 2,073,600 × 3 + 2048 = 6,222,848 bytes, and the same size is
                        // passed as nDstBufferSize.
                        IntPtr conBuffer = Marshal.AllocHGlobal((Int32)(stDisplayInfo.nWidth * stDisplayInfo.nHeight * 3 + 2048));
                        //ch:转换图像格式为RGB8 | en:Convert Image tpye to RGB8
                        MyCamera.MV_PIXEL_CONVERT_PARAM stConverPixelParam = new MyCamera.MV_PIXEL_CONVERT_PARAM();
                        stConverPixelParam.nWidth = stDisplayInfo.nWidth;
                        stConverPixelParam.nHeight = stDisplayInfo.nHeight;
                        stConverPixelParam.pSrcData = stDisplayInfo.pData;
                        stConverPixelParam.nSrcDataLen = stFrameOut.stFrameInfo.nFrameLen;
                        stConverPixelParam.enSrcPixelType = stFrameOut.stFrameInfo.enPixelType;
                        stConverPixelParam.enDstPixelType = MyCamera.MvGvspPixelType.PixelType_Gvsp_RGB8_Packed;
                        stConverPixelParam.pDstBuffer = conBuffer;
                        stConverPixelParam.nDstBufferSize = (uint)(stDisplayInfo.nWidth * stDisplayInfo.nHeight * 3 + 2048);
                        // The conversion's return code is not checked; the image below is built
                        // from conBuffer either way.
                        m_MyCamera.MV_CC_ConvertPixelType_NET(ref stConverPixelParam);
                        
                        // GenImageInterleaved splits the interleaved bytes into separate channels
                        // of its own, so conBuffer can be freed once the handlers return.
                        image.GenImageInterleaved(conBuffer, "rgb", (int)stDisplayInfo.nWidth, (int)stDisplayInfo.nHeight, 0, "byte", (int)stDisplayInfo.nWidth, (int)stDisplayInfo.nHeight, 0, 0, -1, 0);
                        OutCameraImageEvent(image);
                        // Timepoor covers only this conversion path; frames that are already RGB8
                        // leave it at its previous value.
                        StopTime =DateTime.Now;
                        Timepoor=StopTime.Subtract(StartTime).TotalSeconds;
                        Marshal.FreeHGlobal(conBuffer);
                    }
                    // Runs on both paths after the image is built, handing the frame buffer back
                    // to the SDK for reuse.
                    m_MyCamera.MV_CC_FreeImageBuffer_NET(ref stFrameOut);
                }
                else
                {
                    Thread.Sleep(5);
                }
            }
        }
        #endregion

    }//class HIVKVisionSDK end

    /// <summary>
    /// Carries one status line from OutCameraMessageEvent to subscribers.
    /// </summary>
    public class CameraMessageEventArgs
    {
        public string Info;
        public CameraMessageEventArgs(string info)
        {
            Info = info;
        }
    }
}
