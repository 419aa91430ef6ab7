// Stand-in for Hikvision's MVS camera SDK (MvCamCtrl.NET, class MyCamera) and its cameras: no camera is driven.
// The cameras come from the environment variable MVS_CAMERAS, read at each enumeration:
// cameras separated by ';', each a list of name=value fields separated by ',':
//   name=Line1,tl=GigE,vendor=Basler,serial=21870001,model=acA1300-60gm,size=640x480,pixel=Mono8;name=Top,tl=USB,vendor=Hikrobot,fail
// (name is the user-defined name; tl GigE or USB, default GigE; vendor defaults to Basler; size to 640x480;
// pixel Mono8 or RGB8, default Mono8; "fail" makes OpenDevice fail). Device records are laid out by this
// file's own structs; parameters that are set are read back; frames carry bytes that depend on the frame number.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace MvCamCtrl.NET
{
    /// <summary>
    /// Enumeration parses the setting and keeps one Camera per user-defined name in a static table
    /// shared by all handles, so every handle created for that name shares its parameters, buffer
    /// ring and frame queue. A handle can be used only after create and open. Grabbing then fills
    /// frames, from a timer when trigger mode is 0, or from a software command or a line pulse when
    /// trigger mode is 1. The buffer of each taken frame must be freed before it can be filled
    /// again.
    /// </summary>
    public class MyCamera
    {
        public const int MV_OK = 0;
        private const int MV_E_HANDLE = unchecked((int)0x80000000);
        private const int MV_E_PARAMETER = unchecked((int)0x80000004);
        private const int MV_E_NODATA = unchecked((int)0x80000007);
        private const int MV_E_ACCESS_DENIED = unchecked((int)0x80000203);
        public const uint MV_GIGE_DEVICE = 0x00000001;
        public const uint MV_USB_DEVICE = 0x00000004;
        private const uint SoftwareSource = 7;

        public enum MvGvspPixelType
        {
            PixelType_Gvsp_Undefined = -1,
            PixelType_Gvsp_Mono8 = 0x01080001,
            PixelType_Gvsp_RGB8_Packed = 0x02180014,
        }

        public enum MV_CAM_ACQUISITION_MODE
        {
            MV_ACQ_MODE_CONTINUOUS = 2,
        }

        public enum MV_CAM_TRIGGER_MODE
        {
            MV_TRIGGER_MODE_ON = 1,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MV_CC_DEVICE_INFO_LIST
        {
            public uint nDeviceNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public IntPtr[] pDeviceInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MV_CC_DEVICE_INFO
        {
            public uint nTLayerType;
            public SPECIAL_INFO SpecialInfo;

            [StructLayout(LayoutKind.Sequential)]
            public struct SPECIAL_INFO
            {
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 540)]
                public byte[] stGigEInfo;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 540)]
                public byte[] stUsb3VInfo;
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MV_GIGE_DEVICE_INFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string chManufacturerName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string chModelName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string chSerialNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string chUserDefinedName;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MV_USB3_DEVICE_INFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string chManufacturerName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string chModelName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string chSerialNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string chUserDefinedName;
        }

        public struct MV_FRAME_OUT_INFO_EX
        {
            public ushort nWidth;
            public ushort nHeight;
            public MvGvspPixelType enPixelType;
            public uint nFrameNum;
            public uint nFrameLen;
        }

        public struct MV_FRAME_OUT
        {
            public IntPtr pBufAddr;
            public MV_FRAME_OUT_INFO_EX stFrameInfo;
        }

        public struct MV_DISPLAY_FRAME_INFO
        {
            public IntPtr pData;
            public uint nDataLen;
            public ushort nWidth;
            public ushort nHeight;
            public MvGvspPixelType enPixelType;
        }

        public struct MV_PIXEL_CONVERT_PARAM
        {
            public ushort nWidth;
            public ushort nHeight;
            public MvGvspPixelType enSrcPixelType;
            public IntPtr pSrcData;
            public uint nSrcDataLen;
            public MvGvspPixelType enDstPixelType;
            public IntPtr pDstBuffer;
            public uint nDstLen;
            public uint nDstBufferSize;
        }

        public struct MVCC_FLOATVALUE
        {
            public float fCurValue;
        }

        public struct MVCC_ENUMVALUE
        {
            public uint nCurValue;
        }

        // A camera of the setting, kept by its user-defined name across enumerations.
        private class Camera
        {
            /// <summary>
            /// Frames come every 40 ms while grabbing with trigger mode 0, whatever exposure is
            /// set, whereas a real camera's frame rate follows its settings.
            /// </summary>
            private const int Period = 40;
            private readonly ConcurrentQueue<IntPtr> freeBuffers = new ConcurrentQueue<IntPtr>();
            private readonly BlockingCollection<MV_FRAME_OUT> frames = new BlockingCollection<MV_FRAME_OUT>();
            private Timer continuous;
            private uint frameNumber;

            public Camera(Dictionary<string, string> fields)
            {
                string value;
                Name = fields["name"];
                Usb = fields.TryGetValue("tl", out value) && value == "USB";
                Vendor = fields.TryGetValue("vendor", out value) ? value : "Basler";
                Serial = fields.TryGetValue("serial", out value) ? value : "";
                Model = fields.TryGetValue("model", out value) ? value : "";
                FailToOpen = fields.ContainsKey("fail");
                int[] size = (fields.TryGetValue("size", out value) ? value : "640x480").Split('x').Select(int.Parse).ToArray();
                Width = (ushort)size[0];
                Height = (ushort)size[1];
                PixelType = fields.TryGetValue("pixel", out value) && value == "RGB8" ? MvGvspPixelType.PixelType_Gvsp_RGB8_Packed : MvGvspPixelType.PixelType_Gvsp_Mono8;
                FrameLength = (uint)(Width * Height * (PixelType == MvGvspPixelType.PixelType_Gvsp_Mono8 ? 1 : 3));
                for (int i = 0; i < 8; i++)
                    freeBuffers.Enqueue(Marshal.AllocHGlobal((int)FrameLength));
                Parameters["TriggerMode"] = 0u;
                Parameters["TriggerSource"] = SoftwareSource;
                Parameters["AcquisitionMode"] = (uint)MV_CAM_ACQUISITION_MODE.MV_ACQ_MODE_CONTINUOUS;
            }

            public string Name { get; private set; }
            public bool Usb { get; private set; }
            public string Vendor { get; private set; }
            public string Serial { get; private set; }
            public string Model { get; private set; }
            public bool FailToOpen { get; private set; }
            public ushort Width { get; private set; }
            public ushort Height { get; private set; }
            public MvGvspPixelType PixelType { get; private set; }
            public uint FrameLength { get; private set; }
            public bool IsOpen { get; set; }
            public bool Grabbing { get; private set; }
            public ConcurrentDictionary<string, object> Parameters { get; } = new ConcurrentDictionary<string, object>();

            public bool TriggerMode(uint mode)
            {
                return (uint)Parameters["TriggerMode"] == mode;
            }

            public void StartGrabbing()
            {
                Grabbing = true;
                continuous = continuous ?? new Timer(state =>
                {
                    if (Grabbing && TriggerMode(0))
                        Produce();
                }, null, Period, Period);
            }

            public void StopGrabbing()
            {
                Grabbing = false;
                continuous?.Dispose();
                continuous = null;
            }

            public bool Trigger(uint source)
            {
                return Grabbing && TriggerMode(1) && (uint)Parameters["TriggerSource"] == source && Produce();
            }

            // A frame goes into a free buffer of the ring; with none free it is dropped.
            private bool Produce()
            {
                IntPtr buffer;
                if (!freeBuffers.TryDequeue(out buffer))
                    return false;
                uint number = ++frameNumber;
                byte[] data = new byte[FrameLength];
                for (int i = 0; i < data.Length; i++)
                    data[i] = (byte)(number * 7 + i);
                Marshal.Copy(data, 0, buffer, data.Length);
                frames.Add(new MV_FRAME_OUT
                {
                    pBufAddr = buffer,
                    stFrameInfo = new MV_FRAME_OUT_INFO_EX { nWidth = Width, nHeight = Height, enPixelType = PixelType, nFrameNum = number, nFrameLen = FrameLength }
                });
                return true;
            }

            public bool TakeFrame(int timeout, out MV_FRAME_OUT frame)
            {
                return frames.TryTake(out frame, timeout);
            }

            public void FreeFrame(IntPtr buffer)
            {
                freeBuffers.Enqueue(buffer);
            }
        }

        private static readonly Dictionary<string, Camera> cameras = new Dictionary<string, Camera>();
        private static readonly List<IntPtr> deviceRecords = new List<IntPtr>();
        private Camera camera;

        private static Dictionary<string, string> Fields(string camera)
        {
            return camera.Split(',').Select(field => field.Split('='))
                .ToDictionary(pair => pair[0].Trim(), pair => pair.Length > 1 ? pair[1].Trim() : "");
        }

        private static byte[] StructToBytes(object record, int size)
        {
            IntPtr buffer = Marshal.AllocHGlobal(size);
            byte[] bytes = new byte[size];
            Marshal.Copy(bytes, 0, buffer, size);
            Marshal.StructureToPtr(record, buffer, false);
            Marshal.Copy(buffer, bytes, 0, size);
            Marshal.FreeHGlobal(buffer);
            return bytes;
        }

        public static object ByteToStruct(byte[] bytes, Type type)
        {
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure(handle.AddrOfPinnedObject(), type);
            }
            finally
            {
                handle.Free();
            }
        }

        public static int MV_CC_EnumDevices_NET(uint nTLayerType, ref MV_CC_DEVICE_INFO_LIST stDevList)
        {
            lock (cameras)
            {
                foreach (IntPtr record in deviceRecords)
                    Marshal.FreeHGlobal(record);
                deviceRecords.Clear();
                stDevList.pDeviceInfo = new IntPtr[256];
                stDevList.nDeviceNum = 0;
                string setting = Environment.GetEnvironmentVariable("MVS_CAMERAS") ?? "";
                foreach (string entry in setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    Dictionary<string, string> fields = Fields(entry);
                    Camera found;
                    if (!cameras.TryGetValue(fields["name"], out found))
                        cameras[fields["name"]] = found = new Camera(fields);
                    uint layer = found.Usb ? MV_USB_DEVICE : MV_GIGE_DEVICE;
                    if ((nTLayerType & layer) == 0)
                        continue;
                    MV_CC_DEVICE_INFO device = new MV_CC_DEVICE_INFO { nTLayerType = layer };
                    device.SpecialInfo.stGigEInfo = found.Usb ? new byte[540] : StructToBytes(new MV_GIGE_DEVICE_INFO
                    {
                        chManufacturerName = found.Vendor,
                        chModelName = found.Model,
                        chSerialNumber = found.Serial,
                        chUserDefinedName = found.Name
                    }, 540);
                    device.SpecialInfo.stUsb3VInfo = !found.Usb ? new byte[540] : StructToBytes(new MV_USB3_DEVICE_INFO
                    {
                        chManufacturerName = found.Vendor,
                        chModelName = found.Model,
                        chSerialNumber = found.Serial,
                        chUserDefinedName = found.Name
                    }, 540);
                    IntPtr record = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MV_CC_DEVICE_INFO)));
                    Marshal.StructureToPtr(device, record, false);
                    deviceRecords.Add(record);
                    stDevList.pDeviceInfo[stDevList.nDeviceNum++] = record;
                }
                return MV_OK;
            }
        }

        // For tests: a pulse on an input line of the named camera; true when it triggered a frame.
        public static bool FireLinePulse(string userDefinedName, uint line)
        {
            lock (cameras)
                return cameras[userDefinedName].Trigger(line);
        }

        public int MV_CC_CreateDevice_NET(ref MV_CC_DEVICE_INFO stDevInfo)
        {
            string name = stDevInfo.nTLayerType == MV_USB_DEVICE
                ? ((MV_USB3_DEVICE_INFO)ByteToStruct(stDevInfo.SpecialInfo.stUsb3VInfo, typeof(MV_USB3_DEVICE_INFO))).chUserDefinedName
                : ((MV_GIGE_DEVICE_INFO)ByteToStruct(stDevInfo.SpecialInfo.stGigEInfo, typeof(MV_GIGE_DEVICE_INFO))).chUserDefinedName;
            lock (cameras)
                return cameras.TryGetValue(name, out camera) ? MV_OK : MV_E_PARAMETER;
        }

        /// <summary>
        /// Only drops this handle's link to the camera: the camera is not closed and keeps
        /// grabbing, with its parameters and queued frames, for the next handle created for that
        /// name; the SDK instead releases the handle's device.
        /// </summary>
        public int MV_CC_DestroyDevice_NET()
        {
            camera = null;
            return MV_OK;
        }

        /// <summary>
        /// Another handle may open the same camera again and share its state, whereas the SDK's
        /// default exclusive access refuses a second open of a device.
        /// </summary>
        public int MV_CC_OpenDevice_NET()
        {
            if (camera == null)
                return MV_E_HANDLE;
            if (camera.FailToOpen)
                return MV_E_ACCESS_DENIED;
            camera.IsOpen = true;
            return MV_OK;
        }

        public int MV_CC_CloseDevice_NET()
        {
            if (camera == null)
                return MV_E_HANDLE;
            camera.StopGrabbing();
            camera.IsOpen = false;
            return MV_OK;
        }

        private bool Ready
        {
            get { return camera != null && camera.IsOpen; }
        }

        public int MV_CC_GetOptimalPacketSize_NET()
        {
            // A fixed 1500 for an open GigE camera, whereas the SDK measures the packet size that
            // the network path allows; a USB or unopened camera gives the handle error.
            return Ready && !camera.Usb ? 1500 : MV_E_HANDLE;
        }

        public int MV_CC_StartGrabbing_NET()
        {
            if (!Ready)
                return MV_E_HANDLE;
            camera.StartGrabbing();
            return MV_OK;
        }

        /// <summary>
        /// Any key is stored as given. Unlike the SDK, it does not check that the camera has such a
        /// node or that the value is within the node's range.
        /// </summary>
        private int Set(string key, object value)
        {
            if (!Ready)
                return MV_E_HANDLE;
            camera.Parameters[key] = value;
            return MV_OK;
        }

        /// <summary>
        /// A key that was never set still gives MV_OK with the default passed in (0 or false),
        /// where the SDK reports an error for a node the camera lacks.
        /// </summary>
        private int Get<T>(string key, T otherwise, out T value)
        {
            object stored;
            value = otherwise;
            if (!Ready)
                return MV_E_HANDLE;
            if (camera.Parameters.TryGetValue(key, out stored))
                value = (T)stored;
            return MV_OK;
        }

        public int MV_CC_SetIntValue_NET(string strKey, uint nValue) { return Set(strKey, nValue); }
        public int MV_CC_SetEnumValue_NET(string strKey, uint nValue) { return Set(strKey, nValue); }
        public int MV_CC_SetBoolValue_NET(string strKey, bool bValue) { return Set(strKey, bValue); }
        public int MV_CC_SetExposureTime_NET(float fValue) { return Set("ExposureTime", fValue); }
        public int MV_CC_SetGain_NET(float fValue) { return Set("Gain", fValue); }
        public int MV_CC_SetTriggerDelay_NET(float fValue) { return Set("TriggerDelay", fValue); }
        public int MV_CC_SetAcquisitionMode_NET(uint nValue) { return Set("AcquisitionMode", nValue); }
        public int MV_CC_SetTriggerMode_NET(uint nValue) { return Set("TriggerMode", nValue); }
        public int MV_CC_SetTriggerSource_NET(uint nValue) { return Set("TriggerSource", nValue); }

        public int MV_CC_GetEnumValue_NET(string strKey, ref MVCC_ENUMVALUE pstValue) { return Get(strKey, 0u, out pstValue.nCurValue); }
        public int MV_CC_GetBoolValue_NET(string strKey, ref bool pbValue) { return Get(strKey, false, out pbValue); }
        public int MV_CC_GetExposureTime_NET(ref MVCC_FLOATVALUE pstValue) { return Get("ExposureTime", 0f, out pstValue.fCurValue); }
        public int MV_CC_GetGain_NET(ref MVCC_FLOATVALUE pstValue) { return Get("Gain", 0f, out pstValue.fCurValue); }
        public int MV_CC_GetTriggerDelay_NET(ref MVCC_FLOATVALUE pstValue) { return Get("TriggerDelay", 0f, out pstValue.fCurValue); }
        public int MV_CC_GetAcquisitionMode_NET(ref MVCC_ENUMVALUE pstValue) { return Get("AcquisitionMode", 0u, out pstValue.nCurValue); }
        public int MV_CC_GetTriggerMode_NET(ref MVCC_ENUMVALUE pstValue) { return Get("TriggerMode", 0u, out pstValue.nCurValue); }
        public int MV_CC_GetTriggerSource_NET(ref MVCC_ENUMVALUE pstValue) { return Get("TriggerSource", 0u, out pstValue.nCurValue); }

        /// <summary>
        /// Only TriggerSoftware is accepted, whereas the SDK executes any command node of the
        /// camera. It gives MV_OK even when no frame results because grabbing is off, trigger mode
        /// or source do not match, or no buffer is free.
        /// </summary>
        public int MV_CC_SetCommandValue_NET(string strKey)
        {
            if (!Ready || strKey != "TriggerSoftware")
                return MV_E_PARAMETER;
            camera.Trigger(SoftwareSource);
            return MV_OK;
        }

        public int MV_CC_GetImageBuffer_NET(ref MV_FRAME_OUT pFrame, int nMsec)
        {
            if (!Ready)
                return MV_E_HANDLE;
            return camera.TakeFrame(nMsec, out pFrame) ? MV_OK : MV_E_NODATA;
        }

        // The buffer goes back to the ring: it stays readable until a later frame is written into it.
        public int MV_CC_FreeImageBuffer_NET(ref MV_FRAME_OUT pFrame)
        {
            if (camera == null)
                return MV_E_HANDLE;
            camera.FreeFrame(pFrame.pBufAddr);
            return MV_OK;
        }

        // Nothing is shown: there is no display here.
        public int MV_CC_DisplayOneFrame_NET(ref MV_DISPLAY_FRAME_INFO pDisplayInfo)
        {
            return Ready ? MV_OK : MV_E_HANDLE;
        }

        // Mono8 or RGB8 into RGB8.
        public int MV_CC_ConvertPixelType_NET(ref MV_PIXEL_CONVERT_PARAM pstCvtParam)
        {
            int pixels = pstCvtParam.nWidth * pstCvtParam.nHeight;
            bool mono = pstCvtParam.enSrcPixelType == MvGvspPixelType.PixelType_Gvsp_Mono8;
            if (pstCvtParam.enDstPixelType != MvGvspPixelType.PixelType_Gvsp_RGB8_Packed || pstCvtParam.nDstBufferSize < pixels * 3
                || (!mono && pstCvtParam.enSrcPixelType != MvGvspPixelType.PixelType_Gvsp_RGB8_Packed))
                return MV_E_PARAMETER;
            byte[] source = new byte[mono ? pixels : pixels * 3];
            Marshal.Copy(pstCvtParam.pSrcData, source, 0, source.Length);
            byte[] rgb = mono ? source.SelectMany(v => new[] { v, v, v }).ToArray() : source;
            Marshal.Copy(rgb, 0, pstCvtParam.pDstBuffer, rgb.Length);
            pstCvtParam.nDstLen = (uint)rgb.Length;
            return MV_OK;
        }
    }
}
