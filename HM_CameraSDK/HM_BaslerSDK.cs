/*
 * Exposes a shared instance whose init call only forwards to the HIVKVision camera connection
 * routine.
 */
using System.Windows.Forms;

namespace HM_CameraSDK
{
    public class HM_BaslerSDK
    {
        public static HM_BaslerSDK BaslerSDK= new HM_BaslerSDK();
        public void HM_BaslerSDKInit()
        {
            HM_HIVKVisionSDK.HivkVisionSDK.HM_HIVKVisionSDKInit();
        }
    }
}
