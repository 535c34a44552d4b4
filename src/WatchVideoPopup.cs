/*
 * Popup that asks the player to watch a reward video; it registers itself with GlobalControl in
 * Awake and passes its buttons on to GlobalControl or to the hide animation.
 */
using UnityEngine;
using UnityEngine.UI;
using DigitalColoring;

public class WatchVideoPopup : MonoBehaviour
{
    
    public RawImage image;
    public Animator animator;
    public bool isShowing=false;

    private void Awake()
    {   
        GlobalControl.Instance.SetWatchVideoPopup(this);
        if (animator == null)
        {
            animator = transform.GetComponent<Animator>();
        }
    }
    public void WatchVideo()
    {   
        GlobalControl.Instance.ShowRewardVideo();
    }

    public void CloseButtonClick()
    {
        animator.Play("WatchVedioPopup_hide");
        isShowing=false;
    }

}
