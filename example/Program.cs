// Example: reads the trigger wait from an XML settings file (written first when it is missing),
// opens the Dahua cameras, software-triggers each one, logs every image (camera name and size)
// to a CSV file, and waits for the images with a named timer.
// Usage: Example.exe [folder]   (the folder it writes to; example-output by default)
using System;
using System.IO;
using System.Threading;
using DrariRia;
using HalconDotNet;
using HM_CameraSDK;
using HM_TimerTask;

namespace Example
{
    public class Program
    {
        public static void Main(string[] args)
        {
            string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "example-output");
            string settings = Path.Combine(folder, "settings.xml");
            string log = Path.Combine(folder, "images.csv");
            Directory.CreateDirectory(folder);
            if (!File.Exists(settings))
            {
                CXmlOperater.CreateNewXmlFile(settings);
                CXmlOperater.WriteItemToXml(settings, "RootNode", "Camera", "TriggerWaitMs", "500");
            }
            int wait = int.Parse(CXmlOperater.ReadItemFromXml(settings, "RootNode", "Camera", "TriggerWaitMs"));
            Console.WriteLine("Trigger wait from {0}: {1} ms", settings, wait);

            CSVOperater.Csvoperater.CreateCSV(log, "Camera,Width,Height");
            HM_DahuaSDK.DahuaSDK.HM_DahuaSDKInit();
            foreach (string name in HM_DahuaSDK.DahuaSDK.ReturnCameraName())
            {
                CameraClass camera = HM_DahuaSDK.DahuaSDK.CameraList[name];
                camera.CameraImageEvent += (sender, e) =>
                {
                    HOperatorSet.GetImageSize(e.image, out HTuple width, out HTuple height);
                    lock (log)
                    {
                        CSVOperater.Csvoperater.WriteCSV(log, string.Format("{0},{1},{2}", name, width, height));
                        Console.WriteLine("{0}: image {1}x{2}", name, width, height);
                    }
                };
                camera.SoftwareTrigger();
            }

            TimerTask.SetHObjectLibraryValue("TriggerWait");
            TimerTask.GetHObjectLibraryValue("TriggerWait", out TTimer timer);
            timer.LAD_SetTimeCell(wait);
            while (timer.LAD_CheckTimeCell() == 0)
                Thread.Sleep(10);
            foreach (CameraClass camera in HM_DahuaSDK.DahuaSDK.CameraList.Values)
                camera.Close();
            Console.WriteLine("Images logged in {0}", log);
        }
    }
}
