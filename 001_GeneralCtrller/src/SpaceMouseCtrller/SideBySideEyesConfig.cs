/*
 * Places two eye transforms symmetrically about their parent for side-by-side stereo.
 * OnSetSeparation moves the eyes, Start only logs missing references, and convergence is not
 * applied.
 */
using UnityEngine;

namespace GeneralCtrller.SpaceMouseCtrller
{
    public class SideBySideEyesConfig : StereoEyesConfig
    {
        public Transform leftEyeRootTran, rightEyeRootTran;
    
        protected override void Start()
        {
            base.Start();
            if (leftEyeRootTran == null)
            {
                Debug.LogError("leftEyeRootTran == null");
            }
            if (rightEyeRootTran == null)
            {
                Debug.LogError("rightEyeRootTran == null");
            }
        }

        // Update is called once per frame
        protected void Update()
        {
        }

        protected override void OnSetSeparation()
        {
            if (leftEyeRootTran != null)
            {
                // Each eye sits half the separation from centre: a separation of 0.06 puts the
                // left eye at x = -0.03 and the right at 0.03, and leftIsLeft false mirrors them.
                leftEyeRootTran.localPosition = new Vector3((leftIsLeft ? -stereoSeparation/2 : stereoSeparation/2), 0, 0);
            }

            if (rightEyeRootTran != null)
            {
                rightEyeRootTran.localPosition = new Vector3((leftIsLeft ?  stereoSeparation/2 : -stereoSeparation/2), 0, 0);
            }
        }

        protected override void OnSetConvergence()
        {
        }
    }
}
