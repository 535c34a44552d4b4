/*
 * Starts Umeng analytics at Awake with an app key and a channel named after the device: the
 * lowercased Android brand, iPad or iPhone on iOS, and an empty string on other platforms.
 */
namespace DigitalColoring
{
    using UnityEngine;

    public class UMManger : BaseManager
    {
        public UMManger(GlobalControl globalControl) : base(globalControl)
        {
        }

        public override void Awake()
        {
            base.Awake();
            Umeng.Analytics.StartWithAppKeyAndChannelId("YOUR_UMENG_APP_KEY", GetChannel());
        }

        public override void Start()
        {
            base.Start();
        }

        public override void Update()
        {
            base.Update();
        }

        public string GetChannel()
        {
            if(Application.platform == RuntimePlatform.Android)
            {
                // Reads the static BRAND field of android.os.Build through the Java bridge.
                AndroidJavaClass jc = new AndroidJavaClass("android.os.Build");
                //获取厂商
                return jc.GetStatic<string>("BRAND").ToLower();
            }
            else if(Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // A height-to-width ratio below 1.5 counts as iPad: 2048 by 1536 gives 1.33, while
                // 2436 by 1125 gives 2.17, which counts as iPhone.
                if((float)Screen.height / Screen.width < 1.5)
                {
                    return "iPad";
                }
                else
                {
                    return "iPhone";
                }
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
