// Stand-in for the Dahua/Huaray camera SDK (ThridLibray) and its cameras: no camera is driven.
// The cameras come from the environment variable DAHUA_CAMERAS, read at each enumeration:
// cameras separated by ';', each a list of name=value fields separated by ',':
//   name=Top,size=640x480,pixel=Mono8;name=Side,size=320x240,pixel=RGB8,fail
// (size defaults to 640x480, pixel to Mono8; "fail" makes Open fail). A camera keeps its open,
// grab, trigger and parameter state; frames carry bytes that depend on the frame number.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace ThridLibray
{
    public enum TriggerSourceEnum
    {
        Software,
        Line1,
    }

    public enum GvspPixelFormatType
    {
        Gvsp_Pix_Mono8 = 0x01080001,
        Gvsp_Pix_RGB8_Packed = 0x02180014,
    }

    public interface IDeviceInfo
    {
        string Name { get; }
    }

    public interface IGrabbedRawData
    {
        GvspPixelFormatType PixelFmt { get; }
        IGrabbedRawData Clone();
        Bitmap ToBitmap(bool color);
    }

    public class GrabbedEventArgs : EventArgs
    {
        public GrabbedEventArgs(IGrabbedRawData grabResult)
        {
            GrabResult = grabResult;
        }

        public IGrabbedRawData GrabResult { get; private set; }
    }

    public interface IStreamGrabber
    {
        event EventHandler<GrabbedEventArgs> ImageGrabbed;
        bool SetBufferCount(int count);
    }

    public interface ITriggerSet
    {
        bool Open(TriggerSourceEnum source);
        bool Start();
        bool Close();
    }

    public class ParameterName
    {
        public ParameterName(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class StringName : ParameterName
    {
        public StringName(string name) : base(name)
        {
        }
    }

    public class EnumName : ParameterName
    {
        public EnumName(string name) : base(name)
        {
        }
    }

    public class IntegerName : ParameterName
    {
        public IntegerName(string name) : base(name)
        {
        }
    }

    public class FloatName : ParameterName
    {
        public FloatName(string name) : base(name)
        {
        }
    }

    public class BooleanName : ParameterName
    {
        public BooleanName(string name) : base(name)
        {
        }
    }

    public static class ParametrizeNameSet
    {
        public static readonly EnumName TriggerMode = new EnumName("TriggerMode");
    }

    public interface IStringParameter : IDisposable
    {
        bool SetValue(string value);
        string GetValue();
    }

    public interface IEnumParameter : IDisposable
    {
        bool SetValue(string value);
        string GetValue();
    }

    public interface IIntegraParameter : IDisposable
    {
        bool SetValue(long value);
        long GetValue();
    }

    public interface IFloatParameter : IDisposable
    {
        bool SetValue(double value);
        double GetValue();
    }

    public interface IBooleanParameter : IDisposable
    {
        bool SetValue(bool value);
        bool GetValue();
    }

    internal class Parameter : IStringParameter, IEnumParameter, IIntegraParameter, IFloatParameter, IBooleanParameter
    {
        private readonly ConcurrentDictionary<string, object> values;
        private readonly string name;

        public Parameter(ConcurrentDictionary<string, object> values, string name)
        {
            this.values = values;
            this.name = name;
        }

        private T Get<T>(T otherwise)
        {
            object value;
            return values.TryGetValue(name, out value) ? (T)Convert.ChangeType(value, typeof(T)) : otherwise;
        }

        /// <summary>
        /// Any parameter name is accepted, stored in the dictionary shared with this camera's
        /// ParameterCollection, and reported as a success; no value is written to a camera, unlike
        /// the SDK, which sends it to the device.
        /// </summary>
        private bool Set(object value)
        {
            values[name] = value;
            return true;
        }

        public bool SetValue(string value) { return Set(value); }
        public bool SetValue(long value) { return Set(value); }
        public bool SetValue(double value) { return Set(value); }
        public bool SetValue(bool value) { return Set(value); }
        string IStringParameter.GetValue() { return Get(""); }
        string IEnumParameter.GetValue() { return Get(""); }
        long IIntegraParameter.GetValue() { return Get(0L); }
        double IFloatParameter.GetValue() { return Get(0.0); }
        bool IBooleanParameter.GetValue() { return Get(false); }

        public void Dispose()
        {
        }
    }

    public class ParameterCollection
    {
        private readonly ConcurrentDictionary<string, object> values = new ConcurrentDictionary<string, object>();

        internal string this[string name]
        {
            get
            {
                object value;
                return values.TryGetValue(name, out value) ? value.ToString() : "";
            }
            set { values[name] = value; }
        }

        public IStringParameter this[StringName name] { get { return new Parameter(values, name.Name); } }
        public IEnumParameter this[EnumName name] { get { return new Parameter(values, name.Name); } }
        public IIntegraParameter this[IntegerName name] { get { return new Parameter(values, name.Name); } }
        public IFloatParameter this[FloatName name] { get { return new Parameter(values, name.Name); } }
        public IBooleanParameter this[BooleanName name] { get { return new Parameter(values, name.Name); } }
    }

    internal class GrabbedRawData : IGrabbedRawData
    {
        private readonly int width;
        private readonly int height;
        private readonly byte[] data;

        public GrabbedRawData(int width, int height, GvspPixelFormatType pixelFmt, long frameNumber)
        {
            this.width = width;
            this.height = height;
            PixelFmt = pixelFmt;
            data = new byte[width * height * (pixelFmt == GvspPixelFormatType.Gvsp_Pix_Mono8 ? 1 : 3)];
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)(frameNumber * 7 + i);
        }

        private GrabbedRawData(GrabbedRawData other)
        {
            width = other.width;
            height = other.height;
            PixelFmt = other.PixelFmt;
            data = (byte[])other.data.Clone();
        }

        public GvspPixelFormatType PixelFmt { get; private set; }

        public IGrabbedRawData Clone()
        {
            return new GrabbedRawData(this);
        }

        // color: a 24-bit BGR bitmap; else an 8-bit gray bitmap (the mean of the colour channels)
        public Bitmap ToBitmap(bool color)
        {
            bool mono = PixelFmt == GvspPixelFormatType.Gvsp_Pix_Mono8;
            Bitmap bitmap = new Bitmap(width, height, color ? PixelFormat.Format24bppRgb : PixelFormat.Format8bppIndexed);
            if (!color)
            {
                ColorPalette palette = bitmap.Palette;
                for (int i = 0; i < 256; i++)
                    palette.Entries[i] = Color.FromArgb(i, i, i);
                bitmap.Palette = palette;
            }
            BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
            byte[] row = new byte[bits.Stride];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int p = y * width + x;
                    byte r = mono ? data[p] : data[p * 3], g = mono ? data[p] : data[p * 3 + 1], b = mono ? data[p] : data[p * 3 + 2];
                    if (color)
                    {
                        row[x * 3] = b;
                        row[x * 3 + 1] = g;
                        row[x * 3 + 2] = r;
                    }
                    else
                        row[x] = (byte)((r + g + b) / 3);
                }
                Marshal.Copy(row, 0, bits.Scan0 + y * bits.Stride, row.Length);
            }
            bitmap.UnlockBits(bits);
            return bitmap;
        }
    }

    public interface IDevice : IDisposable
    {
        event EventHandler CameraOpened;
        event EventHandler ConnectionLost;
        event EventHandler CameraClosed;
        bool IsOpen { get; }
        ITriggerSet TriggerSet { get; }
        IStreamGrabber StreamGrabber { get; }
        ParameterCollection ParameterCollection { get; }
        bool Open();
        bool Close();
        bool GrabUsingGrabLoopThread();
        bool ShutdownGrab();
        bool ExecuteSoftwareTrigger();
    }

    internal class Device : IDevice, IDeviceInfo, IStreamGrabber, ITriggerSet
    {
        private const int Period = 40;
        private readonly bool failToOpen;
        private readonly int width;
        private readonly int height;
        private readonly GvspPixelFormatType pixelFmt;
        private BlockingCollection<bool> frameRequests;
        private Timer continuous;
        private bool acquiring;
        private long frameNumber;

        public Device(Dictionary<string, string> fields)
        {
            string size, pixel;
            Name = fields["name"];
            failToOpen = fields.ContainsKey("fail");
            int[] dimensions = (fields.TryGetValue("size", out size) ? size : "640x480").Split('x').Select(int.Parse).ToArray();
            width = dimensions[0];
            height = dimensions[1];
            pixelFmt = fields.TryGetValue("pixel", out pixel) && pixel == "RGB8" ? GvspPixelFormatType.Gvsp_Pix_RGB8_Packed : GvspPixelFormatType.Gvsp_Pix_Mono8;
            ParameterCollection["TriggerMode"] = "Off";
            ParameterCollection["TriggerSource"] = "Software";
        }

        public string Name { get; private set; }
        public bool IsOpen { get; private set; }
        public ITriggerSet TriggerSet { get { return this; } }
        public IStreamGrabber StreamGrabber { get { return this; } }
        public ParameterCollection ParameterCollection { get; } = new ParameterCollection();

        public event EventHandler CameraOpened;
        public event EventHandler CameraClosed;
        public event EventHandler<GrabbedEventArgs> ImageGrabbed;

        // No connection is ever lost here.
        public event EventHandler ConnectionLost
        {
            add { }
            remove { }
        }

        public bool Open()
        {
            if (failToOpen)
                return false;
            IsOpen = true;
            CameraOpened?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public bool Close()
        {
            ShutdownGrab();
            IsOpen = false;
            CameraClosed?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public void Dispose()
        {
            ShutdownGrab();
        }

        /// <summary>
        /// The count is ignored and no buffers are set up; the result is only whether the camera is
        /// open, whereas the SDK uses this call to set how many stream buffers the driver grabs
        /// frames into.
        /// </summary>
        public bool SetBufferCount(int count)
        {
            return IsOpen;
        }

        // The grab loop thread raises ImageGrabbed for each frame asked for.
        public bool GrabUsingGrabLoopThread()
        {
            if (!IsOpen || frameRequests != null)
                return false;
            BlockingCollection<bool> requests = new BlockingCollection<bool>();
            frameRequests = requests;
            new Thread(() =>
            {
                foreach (bool request in requests.GetConsumingEnumerable())
                    ImageGrabbed?.Invoke(this, new GrabbedEventArgs(new GrabbedRawData(width, height, pixelFmt, Interlocked.Increment(ref frameNumber))));
            }) { IsBackground = true }.Start();
            continuous = new Timer(state =>
            {
                if (acquiring && ParameterCollection["TriggerMode"] == "Off")
                    Request();
            }, null, Period, Period);
            return true;
        }

        public bool ShutdownGrab()
        {
            continuous?.Dispose();
            continuous = null;
            frameRequests?.CompleteAdding();
            frameRequests = null;
            return true;
        }

        private bool Request()
        {
            BlockingCollection<bool> requests = frameRequests;
            try
            {
                return requests != null && requests.TryAdd(true);
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        private bool Trigger(string source)
        {
            return ParameterCollection["TriggerMode"] == "On" && ParameterCollection["TriggerSource"] == source && Request();
        }

        public bool ExecuteSoftwareTrigger()
        {
            return Trigger("Software");
        }

        internal bool FireLine1Pulse()
        {
            return Trigger("Line1");
        }

        bool ITriggerSet.Open(TriggerSourceEnum source)
        {
            ParameterCollection["TriggerSource"] = source.ToString();
            ParameterCollection["TriggerMode"] = "On";
            return IsOpen;
        }

        bool ITriggerSet.Start()
        {
            acquiring = true;
            return IsOpen;
        }

        bool ITriggerSet.Close()
        {
            acquiring = false;
            return IsOpen;
        }
    }

    public static class Enumerator
    {
        private static List<Device> devices = new List<Device>();

        public static List<IDeviceInfo> EnumerateDevices()
        {
            string setting = Environment.GetEnvironmentVariable("DAHUA_CAMERAS") ?? "";
            devices = setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(camera => new Device(camera.Split(',').Select(field => field.Split('='))
                    .ToDictionary(pair => pair[0].Trim(), pair => pair.Length > 1 ? pair[1].Trim() : "")))
                .ToList();
            return devices.Cast<IDeviceInfo>().ToList();
        }

        public static IDevice GetDeviceByIndex(int index)
        {
            return devices[index];
        }

        // For tests: a pulse on input line 1 of the named camera; true when it triggered a frame.
        public static bool FireLine1Pulse(string name)
        {
            return devices.Single(d => d.Name == name).FireLine1Pulse();
        }
    }
}
