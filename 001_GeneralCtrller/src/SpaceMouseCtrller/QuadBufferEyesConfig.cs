/*
 * Drives one camera's built-in stereo convergence and separation for quad-buffer output. Start
 * caches the Camera before the base start runs, and the base-class hooks OnSetSeparation and
 * OnSetConvergence push configured values onto it. When useDynamicSeparationConvergence is on,
 * Update recomputes convergence every frame from the head or camera pose, overwriting whatever the
 * hook last set.
 */
using UnityEngine;

namespace GeneralCtrller.SpaceMouseCtrller
{
    /// <summary>
    /// Guarantees that GetComponent&lt;Camera&gt; in Start finds a camera.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class QuadBufferEyesConfig : StereoEyesConfig {
        private Camera stereoCamera;

        protected override void Start()
        {
            // Cached before base.Start so the camera is set if the base start calls the overriding
            // hooks.
            stereoCamera = GetComponent<Camera>();

            base.Start();
        }

        protected void Update() {
            if (useDynamicSeparationConvergence) {
                float convValue = 1;
                if (CtrllerManager.instance.myCtrller.head.headRootTran != null)
                {
                    if (CtrllerManager.instance.myCtrller.IsFirstPerson)
                    {
                        RaycastHit theRch;
                        // The mask ~1028 clears bits 2 and 10, so colliders on those two layers
                        // are ignored, and the range of 3 caps the hit distance.
                        if (Physics.Raycast(new Ray(CtrllerManager.instance.myCtrller.head.headRootTran.position, CtrllerManager.instance.myCtrller.head.headRootTran.forward), out theRch, 3, ~1028))
                        {
                            convValue = theRch.distance;
                        }
                        else
                        {
                            // Nothing within 3 units, so convergence sits at the ray limit and
                            // stays at most 3.
                            convValue = 3;
                        }
                    }
                    else
                    {
                        // In third person, convergence uses the head root's distance along its
                        // local z: localPosition.z = -2.5 gives 2.5.
                        convValue = Mathf.Abs(CtrllerManager.instance.myCtrller.head.headRootTran.localPosition.z);
                    }
                }
                else
                {
                    // Without a head root, the same rules are measured from this camera instead.
                    if (CtrllerManager.instance.myCtrller.IsFirstPerson)
                    {
                        RaycastHit theRch;
                        if (Physics.Raycast(new Ray(stereoCamera.transform.position, stereoCamera.transform.forward), out theRch, 3, ~1028))
                        {
                            convValue = theRch.distance;
                        }
                        else
                        {
                            convValue = 3;
                        }
                    }
                    else
                    {
                        convValue = Mathf.Abs(stereoCamera.transform.localPosition.z);
                    }
                }

                stereoCamera.stereoConvergence = convValue;
                // A negative separation swaps the eyes when leftIsLeft is false.
                stereoCamera.stereoSeparation = leftIsLeft ? stereoSeparation : -stereoSeparation;
            }
        }

        protected override void OnSetSeparation() {
            stereoCamera.stereoSeparation = leftIsLeft ? stereoSeparation : -stereoSeparation;
        }

        protected override void OnSetConvergence() {
            stereoCamera.stereoConvergence = stereoConvergence;
        }
    }
}
