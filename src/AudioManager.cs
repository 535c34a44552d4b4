/*
 * Plays looping background music on a single AudioSource that it creates itself, and keeps an
 * on/off switch persisted in PlayerPrefs as 1 or 0. Muting sets the volume to zero rather than
 * stopping playback, so the clip keeps running and becomes audible again when the switch turns
 * back on.
 */
using System;
using UnityEngine;
namespace DigitalColoring
{
    public class AudioManager : BaseManager
    {
        private AudioSource audioSource_Bg;
        private bool isAudioOn;
        public AudioManager(GlobalControl globalControl):base(globalControl)
        {
        }
        public override void Awake()
        {
            GameObject audioGo = new GameObject("AudioSourceGameObject");
            audioSource_Bg = audioGo.AddComponent<AudioSource>();
            // A missing key means audio is on. Any stored value other than 1 means off.
            isAudioOn = PlayerPrefs.HasKey("IsAudioOn") ? PlayerPrefs.GetInt("IsAudioOn").Equals(1) : true;
        }

        public override void Start()
        {
        }

        public override void Update()
        {
        }
        /// <summary>
        /// 播放指定名称背景音频
        /// </summary>
        public void PlayBackgroundSound(string clipName)
        {
            AudioClip audioClip = Resources.Load<AudioClip>(clipName);
            PlaySound(audioSource_Bg, audioClip, 1, true);
        }
        private void PlaySound(AudioSource audioSource, AudioClip audioClip, float volume, bool isLoop = false)
        {
            audioSource.clip = audioClip;
            audioSource.loop = isLoop;
            // When audio is off, the clip still starts at volume 0, so a later SetAudioSwitch can
            // unmute it without restarting it.
            audioSource.volume = isAudioOn ? volume : 0;
            audioSource.Play();
        }
        public void SetAudioSwitch()
        {
            if (isAudioOn)
            {
                audioSource_Bg.volume = 0;
                PlayerPrefs.SetInt("IsAudioOn", 0);
                isAudioOn = false;
            }
            else
            {
                // Turning audio on always restores volume 1, the same volume PlayBackgroundSound
                // uses.
                audioSource_Bg.volume = 1;
                PlayerPrefs.SetInt("IsAudioOn", 1);
                isAudioOn = true;
            }
        }
        public bool GetIsAudioOn()
        {
            return isAudioOn;
        }
    }
}
