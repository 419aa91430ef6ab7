/*
 * Drives the two camera wrappers, CameraClass (with HM_DahuaSDK) and HIVKVisionSDK (with
 * HM_HIVKVisionSDK), on cameras listed in the environment variables DAHUA_CAMERAS and MVS_CAMERAS,
 * which each test sets before it builds anything. CameraEvents subscribes to the image and message
 * events of every camera in a test. It queues each image as a "width x height x channels" string
 * and each message as its text, so the test thread can wait for them in the order the cameras
 * raise them. The Init tests check which cameras the SDK classes keep and under which names. The
 * camera tests run a trigger, grab, parameter and close sequence, and each step expects the queue
 * to hold only what that step produced.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using HalconDotNet;
using HM_CameraSDK;
using Xunit;

namespace HM.Tests
{
    // Image events and messages of a camera class, collected for the tests.
    class CameraEvents
    {
        /// <summary>
        /// The camera event threads fill these queues and the test thread empties them;
        /// BlockingCollection lets NextImage wait with a timeout.
        /// </summary>
        public readonly BlockingCollection<string> Images = new BlockingCollection<string>();
        public readonly BlockingCollection<string> Messages = new BlockingCollection<string>();

        // Width x height x channels; GetImagePointer3 takes only a three-channel image.
        public void OnImage(object sender, ImageEventArgs e)
        {
            // The size is read first, so width and height hold it even when GetImagePointer3
            // throws for a one-channel image.
            HOperatorSet.GetImageSize(e.image, out HTuple width, out HTuple height);
            int channels = 3;
            try
            {
                HOperatorSet.GetImagePointer3(e.image, out HTuple red, out HTuple green, out HTuple blue, out HTuple type, out width, out height);
            }
            catch (HOperatorException)
            {
                // A one-channel image makes GetImagePointer3 raise HOperatorException, which is
                // how a single channel is detected; for example, the mono camera Top at 64x48
                // gives "64x48x1".
                channels = 1;
            }
            Images.Add((int)width + "x" + (int)height + "x" + channels);
        }

        public void OnMessage(object sender, CameraMessageEventArgs e)
        {
            Messages.Add(e.Info);
        }

        public string NextImage()
        {
            // Waits up to 5000 ms for the next queued image and fails the test if none comes.
            // Images are taken in the order they arrive, so a test that triggers two cameras waits
            // for the first image before it triggers the second camera.
            Assert.True(Images.TryTake(out string size, 5000), "no image within 5 s");
            return size;
        }

        public void NoMoreImages()
        {
            // Sleeps 300 ms so that images already on their way reach the queue, drops them, then
            // waits 400 ms more and fails if any image still arrives.
            Thread.Sleep(300);
            while (Images.TryTake(out string stale)) { }
            Assert.False(Images.TryTake(out string late, 400), "an image came after the camera stopped");
        }
    }

    // Dahua cameras through the ThridLibray stand-in (cameras from DAHUA_CAMERAS).
    public class HMDahuaSDKTests
    {
        [Fact]
        public void Init_OpensEveryCameraAndSkipsOneThatFailsToOpen()
        {
            // Top is a 64x48 camera with the default pixel format and Side is a 32x24 RGB8 camera;
            // the variable is set before Init so that Init's enumeration finds these two.
            Environment.SetEnvironmentVariable("DAHUA_CAMERAS", "name=Top,size=64x48;name=Side,size=32x24,pixel=RGB8");
            HM_DahuaSDK sdk = new HM_DahuaSDK();
            Assert.Equal(1, sdk.HM_DahuaSDKInit());
            // ReturnCameraName keeps the enumeration order, while CameraList is a dictionary whose
            // key order is not relied on, so its keys are sorted before the comparison.
            Assert.Equal(new[] { "Top", "Side" }, sdk.ReturnCameraName());
            Assert.Equal(new[] { "Side", "Top" }, sdk.CameraList.Keys.OrderBy(name => name));
            Assert.True(sdk.CameraList["Top"].CamOp && sdk.CameraList["Side"].CamOp);
            // After Init, the static DahuaSDK is this same object, which is why Program.cs can
            // reach the cameras through it.
            Assert.Same(sdk, HM_DahuaSDK.DahuaSDK);
            foreach (CameraClass camera in sdk.CameraList.Values)
                camera.Close();

            Environment.SetEnvironmentVariable("DAHUA_CAMERAS", "name=C1;name=C2;name=C3;name=C4;name=C5;name=C6");
            sdk = new HM_DahuaSDK();
            Assert.Equal(1, sdk.HM_DahuaSDKInit());
            // Distinct would catch one CameraClass stored under two names, so a count of 6 proves
            // six separate open cameras.
            Assert.Equal(6, sdk.CameraList.Values.Distinct().Count(camera => camera.CamOp));
            foreach (CameraClass camera in sdk.CameraList.Values)
                camera.Close();

            // The first camera fails to open: Init still returns 1 and leaves it out of CameraName
            // and CameraList, and each remaining camera keeps its own name.
            Environment.SetEnvironmentVariable("DAHUA_CAMERAS", "name=Broken,fail;name=Top;name=Side");
            sdk = new HM_DahuaSDK();
            Assert.Equal(1, sdk.HM_DahuaSDKInit());
            Assert.Equal(new[] { "Top", "Side" }, sdk.CameraName);
            Assert.Equal(new[] { "Side", "Top" }, sdk.CameraList.Keys.OrderBy(name => name));
            Assert.Equal("Top", sdk.CameraList["Top"].CameraName);
            Assert.Equal("Side", sdk.CameraList["Side"].CameraName);
            foreach (CameraClass camera in sdk.CameraList.Values)
                camera.Close();
        }

        [Fact]
        public void Camera_GivesFramesOnSoftwareTriggerLinePulseAndContinuousGrab()
        {
            Environment.SetEnvironmentVariable("DAHUA_CAMERAS", "name=Top,size=64x48;name=Side,size=32x24,pixel=RGB8");
            // Enumerated here because this test builds CameraClass objects without HM_DahuaSDK;
            // Open then takes the device's index in the enumeration order and a name.
            ThridLibray.Enumerator.EnumerateDevices();
            CameraEvents events = new CameraEvents();
            CameraClass top = new CameraClass();
            CameraClass side = new CameraClass();
            foreach (CameraClass camera in new[] { top, side })
            {
                camera.CameraImageEvent += events.OnImage;
                camera.CameraMessageEvent += events.OnMessage;
            }
            Assert.Equal(1, top.Open(0, "Top"));
            Assert.Equal(1, side.Open(1, "Side"));
            // Open reports success through CameraMessageEvent, and these messages are taken in
            // order, Top's first.
            Assert.Equal("Info: Top-相机连接成功!", events.Messages.Take());
            Assert.Equal("Info: Side-相机连接成功!", events.Messages.Take());

            top.SoftwareTrigger();
            Assert.Equal("64x48x1", events.NextImage());
            side.SoftwareTrigger();
            Assert.Equal("32x24x3", events.NextImage());
            Assert.False(ThridLibray.Enumerator.FireLine1Pulse("Top"));

            top.LineTriggerSet();
            // After LineTriggerSet, the same pulse is accepted and gives one frame.
            Assert.True(ThridLibray.Enumerator.FireLine1Pulse("Top"));
            Assert.Equal("64x48x1", events.NextImage());

            top.OpenConsecutive();
            // Two frames show that continuous grabbing repeats; after CloseConsecutive,
            // NoMoreImages checks that the stream has stopped.
            Assert.Equal("64x48x1", events.NextImage());
            Assert.Equal("64x48x1", events.NextImage());
            top.CloseConsecutive();
            events.NoMoreImages();

            // SetValue takes a ParameterName cast to int and the value as text; the asserts below
            // read the device's own parameters back as typed values, 3500.0 as a float and true as
            // a bool.
            top.SetValue((int)CameraClass.ParameterName.ExposureTimeAbs, "3500");
            top.SetValue((int)CameraClass.ParameterName.LineInverter, "true");
            Assert.True(top.SetPrmValue("Width", "64", "Integer"));
            // SetPrmValue returns false when the text does not parse as the named type, here
            // "wide" as an Integer.
            Assert.False(top.SetPrmValue("Width", "wide", "Integer"));
            Assert.Equal(3500.0, top.Camera_dev.ParameterCollection[new ThridLibray.FloatName("ExposureTimeAbs")].GetValue());
            Assert.True(top.Camera_dev.ParameterCollection[new ThridLibray.BooleanName("LineInverter")].GetValue());

            top.Close();
            Assert.Equal("Info: Top-相机关闭!", events.Messages.Take());
            Assert.False(top.Camera_dev.IsOpen);
            // A software trigger on a closed camera must neither throw nor give an image.
            top.SoftwareTrigger();
            events.NoMoreImages();
            side.Close();
        }
    }

    // Basler cameras through the MvCamCtrl.NET stand-in (cameras from MVS_CAMERAS).
    public class HMHIVKVisionSDKTests
    {
        /// <summary>
        /// Line2 is on USB with RGB8 pixels; Bench has the vendor Hikrobot, and it is the one
        /// camera that Init leaves out.
        /// </summary>
        private const string Cameras =
            "name=Line1,serial=21870001,model=acA1300-60gm,size=64x48;"
            + "name=Line2,tl=USB,serial=21870002,model=acA1920-40uc,size=32x24,pixel=RGB8;"
            + "name=Bench,vendor=Hikrobot,serial=K0001,model=MV-CA013";

        [Fact]
        public void Init_KeepsTheBaslerCamerasThatOpen()
        {
            Environment.SetEnvironmentVariable("MVS_CAMERAS", Cameras);
            HM_HIVKVisionSDK sdk = new HM_HIVKVisionSDK();
            Assert.Equal(1, sdk.HM_HIVKVisionSDKInit());
            Assert.Equal(new[] { "Line1", "Line2" }, sdk.ReturnCameraName());
            Assert.Equal(new[] { "Line1", "Line2" }, sdk.CameraList.Keys);
            // HM_HIVKVisionSDKSerial lists the serial and then the model of every enumerated
            // device, Bench included, so three cameras give six strings.
            Assert.Equal(new[] { "21870001", "acA1300-60gm", "21870002", "acA1920-40uc", "K0001", "MV-CA013" }, sdk.HM_HIVKVisionSDKSerial());
            foreach (HIVKVisionSDK camera in sdk.CameraList.Values)
                Assert.Equal(1, camera.CameraClose());

            // A camera that fails to open at the head of the list is skipped, and the cameras
            // after it keep their names.
            Environment.SetEnvironmentVariable("MVS_CAMERAS", "name=Jammed,fail;" + Cameras);
            sdk = new HM_HIVKVisionSDK();
            Assert.Equal(1, sdk.HM_HIVKVisionSDKInit());
            Assert.Equal(new[] { "Line1", "Line2" }, sdk.CameraName);
            Assert.Equal(new[] { "Line1", "Line2" }, sdk.CameraList.Keys);
            foreach (HIVKVisionSDK camera in sdk.CameraList.Values)
                camera.CameraClose();

            // HM_BaslerSDKInit fills the static HivkVisionSDK instance, so its Basler cameras are
            // reached through HM_HIVKVisionSDK.
            HM_BaslerSDK.BaslerSDK.HM_BaslerSDKInit();
            Assert.Equal(new[] { "Line1", "Line2" }, HM_HIVKVisionSDK.HivkVisionSDK.CameraList.Keys);
            foreach (HIVKVisionSDK camera in HM_HIVKVisionSDK.HivkVisionSDK.CameraList.Values)
                camera.CameraClose();

            Environment.SetEnvironmentVariable("MVS_CAMERAS", "name=C1;name=C2;name=C3;name=C4;name=C5;name=C6");
            sdk = new HM_HIVKVisionSDK();
            Assert.Equal(1, sdk.HM_HIVKVisionSDKInit());
            // All six open, and here the keys are compared without sorting, in enumeration order.
            Assert.Equal(new[] { "C1", "C2", "C3", "C4", "C5", "C6" }, sdk.CameraList.Keys);
            foreach (HIVKVisionSDK camera in sdk.CameraList.Values)
                Assert.Equal(1, camera.CameraClose());
        }

        [Fact]
        public void CameraConnect_OfACameraThatIsNotThere_ReturnsZero()
        {
            Environment.SetEnvironmentVariable("MVS_CAMERAS", Cameras);
            CameraEvents events = new CameraEvents();
            HIVKVisionSDK camera = new HIVKVisionSDK();
            camera.CameraMessageEvent += events.OnMessage;

            // An unknown name gives 0 and an Error message that names it, and it does not throw.
            Assert.Equal(0, camera.CameraConnect("Line9"));
            Assert.Equal("Error: Line9-Device query fail!", events.Messages.Take());
        }

        [Fact]
        public void Camera_GivesFramesOnTriggerAndWhileGrabbingAndKeepsItsParameters()
        {
            Environment.SetEnvironmentVariable("MVS_CAMERAS", Cameras);
            CameraEvents events = new CameraEvents();
            HIVKVisionSDK mono = new HIVKVisionSDK();
            HIVKVisionSDK color = new HIVKVisionSDK();
            foreach (HIVKVisionSDK camera in new[] { mono, color })
            {
                camera.CameraImageEvent += events.OnImage;
                camera.CameraMessageEvent += events.OnMessage;
            }
            Assert.Equal(1, mono.CameraConnect("Line1"));
            Assert.Equal(1, color.CameraConnect("Line2"));
            // Only Line1's message is taken here; Line2's message stays queued until the queue is
            // emptied after both cameras close.
            Assert.Equal("Info: Line1-Device connect OK!", events.Messages.Take());

            mono.TriggerSoftware();
            // HIVKVisionSDK hands over three-channel images even for Line1, which has no pixel
            // format given, so its size reads 64x48x3.
            Assert.Equal("64x48x3", events.NextImage());
            color.TriggerSoftware();
            Assert.Equal("32x24x3", events.NextImage());

            mono.ExternalTrigger();
            Assert.True(MvCamCtrl.NET.MyCamera.FireLinePulse("Line1", 3));
            Assert.Equal("64x48x3", events.NextImage());
            Assert.False(MvCamCtrl.NET.MyCamera.FireLinePulse("Line1", 1));

            mono.StartGrabbing_NET();
            Assert.Equal("64x48x3", events.NextImage());
            Assert.Equal("64x48x3", events.NextImage());
            mono.StopGrabbing_NET();
            events.NoMoreImages();

            // Values go in as numbers or as text and always come back as text: floats with one
            // decimal (3500.0, 6.0), the line mode as its number and the boolean as "True".
            mono.SetParameter((int)HIVKVisionSDK.ParameterName.ExposureTime, 3500);
            mono.SetParameter((int)HIVKVisionSDK.ParameterName.Gain, 6);
            mono.SetParameter((int)HIVKVisionSDK.ParameterName.LineMode, 1);
            mono.SetParameter((int)HIVKVisionSDK.ParameterName.LineInverter, "true");
            mono.GetParameter((int)HIVKVisionSDK.ParameterName.ExposureTime, out string value);
            Assert.Equal("3500.0", value);
            mono.GetParameter((int)HIVKVisionSDK.ParameterName.Gain, out value);
            Assert.Equal("6.0", value);
            mono.GetParameter((int)HIVKVisionSDK.ParameterName.LineMode, out value);
            Assert.Equal("1", value);
            mono.GetParameter((int)HIVKVisionSDK.ParameterName.TriggerSource, out value);
            Assert.Equal("7", value);
            mono.GetParameter((int)HIVKVisionSDK.ParameterName.LineInverter, out value);
            Assert.Equal("True", value);
            Assert.False(mono.GetLine2Status());

            Assert.Equal(1, mono.CameraClose());
            Assert.Equal(1, color.CameraClose());
            // Empties the queue of connect and close messages, so that the trigger failure is the
            // message that is looked for.
            while (events.Messages.TryTake(out string message)) { }
            mono.TriggerSoftware();
            // A software trigger on a closed camera posts an Error message instead of throwing,
            // and it gives no image.
            Assert.Contains("Error: Line1-Trigger Software Fail!", events.Messages);
            events.NoMoreImages();

            // A closed camera can be connected again, and it then triggers as before.
            Assert.Equal(1, mono.CameraConnect("Line1"));
            mono.TriggerSoftware();
            Assert.Equal("64x48x3", events.NextImage());
            Assert.Equal(1, mono.CameraClose());
        }
    }
}
