/*
 * Carries the HALCON image handed to CameraClass.CameraImageEvent subscribers for a single frame.
 */
using HalconDotNet;
namespace HM_CameraSDK
{
    /// <summary>
    ///  相机采集图片的返回
    /// </summary>
    //定义返回一帧图像的事件
    public class ImageEventArgs
    {
        public HObject image;
        public ImageEventArgs(HObject img)
        {
            image = img;
        }
    }

}
