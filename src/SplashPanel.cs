/*
 * Shows the splash screen and, once accumulated frame time passes one second, pushes the selection
 * panel a single time.
 */
using UnityEngine;

namespace DigitalColoring
{
        public class SplashPanel : BasePanel
        {
                private float timer = 0;
                /// <summary>
                /// Set once the selection panel has been pushed; from then on Update returns early.
                /// </summary>
                private bool isPush = false;

                public override void Awake()
                {
                        base.Awake();
                        timer = 0;
                }

                public override void Start()
                {
                        base.Start();
                }

                public override void Update()
                {
                        base.Update();
                        if (isPush)
                        {
                                return;
                        }

                        // Uses scaled frame time, so a zero time scale would hold the splash.
                        timer += Time.deltaTime;
                        // Example: at about 60 frames per second the push happens on frame 61,
                        // when the timer first exceeds 1.
                        if (timer > 1)
                        {
                                isPush = true;
                                uIManager.PushPanel(PanelType.SelectionPanel);
                        }
                }

                public override void OnEnter()
                {
                        base.OnEnter();
                }

                public override void OnPause()
                {
                        base.OnPause();
                }

                public override void OnResume()
                {
                        base.OnResume();
                }

                public override void OnExit()
                {
                        base.OnExit();
                }

                public override void GoBack()
                {
                        base.GoBack();
                }

                public override void RecyclingResources()
                {
                        base.RecyclingResources();
                }
        }
}
