/*
 * Bridges to an Android-side class, found by the app identifier plus ".AdsManager", through static
 * JNI calls for banner, interstitial and reward-video ads. Awake decides once whether that class
 * is loaded. Every public method then returns silently when it is not, so callers need no platform
 * checks of their own. On platforms other than Android, or within a day of the first launch, every
 * ad call does nothing.
 */
using System;
using UnityEngine;

namespace DigitalColoring
{
    public class AdsManager : BaseManager
    {
        private AndroidJavaObject currentActivityObject;
        private AndroidJavaClass curJc;
        /// <summary>
        /// Read through GlobalControl.IsFirstDay. It stays false off Android, because Awake sets it
        /// only on that platform.
        /// </summary>
        public bool isFirstDay;
        public AdsManager(GlobalControl globalControl):base(globalControl)
        {
        }
        public override void Awake()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                // The first-launch timestamp is written once and never updated, so every later
                // launch measures its age from that moment.
                if (!PlayerPrefs.HasKey("DayAction"))
                    PlayerPrefs.SetString("DayAction", DateTime.Now.ToString());
                DateTime now = Convert.ToDateTime(PlayerPrefs.GetString("DayAction"));
                TimeSpan midtime = DateTime.Now - now;
                // Under one full day since the stored time (for example 23h59m, which gives Days
                // 0), Awake returns before the bridge class is created. That leaves curJc null,
                // and every ad call becomes a no-op.
                if (midtime.Days < 1)
                {
                    isFirstDay = true;
                    return;
                }
                else
                {
                    isFirstDay = false;
                }
                // A failed class lookup leaves curJc null instead of propagating the exception, so
                // ad calls quietly do nothing.
                try
                {
                    curJc = new AndroidJavaClass(Application.identifier + ".AdsManager");
                }
                catch (Exception)
                {
                    curJc = null;
                }
            }
        }

        public override void Start()
        {
        }

        public override void Update()
        {
        }
        public void AddBannerAds()
        {
            if (curJc == null)
            {
                return;
            }
            curJc.CallStatic("AddBannerAds");
        }
        public void RemoveBannerAds()
        {
            if (curJc == null)
            {
                return;
            }
            curJc.CallStatic("RemoveBannerAds");
        }
        public void InitIntAds()
        {
            if (curJc == null)
            {
                return;
            }
            curJc.CallStatic("InitIntAds");
        }
        public void ShowInt(int type)
        {
            if (curJc == null)
            {
                return;
            }
            curJc.CallStatic("ShowInt",type);
        }
        public void InitRewardVideo()
        {
            if (curJc == null)
            {
                return;
            }
            curJc.CallStatic("InitRewardVideo");
        }
        public void ShowRewardVideo()
        {
            if (curJc == null)
            {
                return;
            }
            curJc.CallStatic("ShowRewardVideo");
        }
    }
}
