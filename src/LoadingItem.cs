/*
 * Spinner overlay. Showing it activates the object and turns the child img_Loading by one degree
 * about z each frame; hiding it stops the rotation and deactivates both.
 */
namespace DigitalColoring
{
    using System.Collections;
    using UnityEngine;

    public class LoadingItem : MonoBehaviour
    {
        private Transform img_Loading;
        Coroutine showLoadingCoroutine;

        private void Awake()
        {
            // Awake runs when the object first becomes active, so the SetActive call in
            // ShowLoading sets this field before it is used.
            img_Loading = transform.Find("img_Loading");
        }

        /// <summary>
        /// 显示加载框
        /// </summary>
        public void ShowLoading()
        {
            // Activation must come before StartCoroutine, which fails on an inactive object.
            gameObject.SetActive(true);
            img_Loading.gameObject.SetActive(true);
            // The handle is kept so HideLoading can stop this loop; a loop still running is stopped first.
            if (null != showLoadingCoroutine) StopCoroutine(showLoadingCoroutine);
            showLoadingCoroutine = StartCoroutine(ShowLoadingIEnumerator());
        }

        /// <summary>
        /// 显示加载框
        /// </summary>
        /// <returns></returns>
        private IEnumerator ShowLoadingIEnumerator()
        {
            while (true)
            {
                img_Loading.Rotate(-Vector3.forward);
                // One degree per frame, about 60 degrees a second at 60 frames per second.
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// 隐藏加载框
        /// </summary>
        public void HideLoading()
        {
            if(null != showLoadingCoroutine)
            {
                StopCoroutine(showLoadingCoroutine);
                showLoadingCoroutine = null;
            }

            img_Loading.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }
    }
}
