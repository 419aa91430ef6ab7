/*
 * Discovers cameras through the ThridLibray enumerator, pairs each found device name with a
 * CameraClass object, tries to open it, and keeps only the ones whose Open returns 1. The
 * surviving names stay in CameraName and their objects in the CameraList dictionary, keyed by
 * name.
 */
using System;
using System.Collections.Generic;
using ThridLibray;
using System.Windows.Forms;
using HalconDotNet;
namespace HM_CameraSDK
{
    public class HM_DahuaSDK
    {
        public static HM_DahuaSDK DahuaSDK = new HM_DahuaSDK();
        public List<string> CameraName = new List<string>();
        public Dictionary<string, CameraClass> CameraList = new Dictionary<string, CameraClass>();
        public Boolean Colorcamera = false;
        /// <summary>
        /// Each new instance replaces the static DahuaSDK, so the static always points at the most
        /// recently constructed object.
        /// </summary>
        public HM_DahuaSDK()
        {
            DahuaSDK = this;
        }
        /// <summary>
        /// 大华SDK初始化
        /// </summary>
        /// <returns></returns>
        public int HM_DahuaSDKInit()
        {
            // Five objects are made up front, and the padding loop below adds more so that
            // cameralist[i] exists for every enumerated index.
            List<CameraClass> cameralist = new List<CameraClass>();
            cameralist.Add(new CameraClass());
            cameralist.Add(new CameraClass());
            cameralist.Add(new CameraClass());
            cameralist.Add(new CameraClass());
            cameralist.Add(new CameraClass());

            List<IDeviceInfo> devices = Enumerator.EnumerateDevices();
            CameraName = new List<string>();
            foreach (var dev in devices)
            {
                CameraName.Add(dev.Name.ToString());
            }
            while (cameralist.Count < CameraName.Count)
            {
                cameralist.Add(new CameraClass());
            }
            if (CameraName.Count == 0)
            {
                MessageBox.Show("DahuaSDK:未检测到相机");
                return 0;
            }
            else
            {
                // The loop walks backwards, so removing the failed entry at index i cannot shift
                // any index still to be visited.
                for (int i = CameraName.Count - 1; i >= 0; i--)
                {
                    SetHObjectLibraryValue(CameraName[i], cameralist[i]);
                    //打开相机



                    if (CameraList[CameraName[i]].Open(i, CameraName[i]) != 1)
                    {
                        // A failed camera is dropped from both collections, so the name list and
                        // the dictionary keys stay in step.
                        CameraList.Remove(CameraName[i]);
                        CameraName.Remove(CameraName[i]);
                    }

                }
                return 1;
            }//else end
        }
        /// <summary>
        /// Replaces the object stored under Key, or adds a new entry. The dictionary is never
        /// cleared, so entries from earlier init calls remain.
        /// </summary>
        public void SetHObjectLibraryValue(string Key, CameraClass camera)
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
        /// 获取相机名称列表
        /// </summary>
        /// <returns></returns>
        public List<string> ReturnCameraName()
        {
            return CameraName;
        }
    }
}
