using UnityEngine;

namespace GeneralCtrller.SpaceMouseCtrller
{
    /// <summary>
    /// Builds an off-axis projection so the view matches a physical screen given by four corner
    /// transforms, then offsets it per eye. All four corners must be assigned.
    /// </summary>
    public class StereoEyes : MonoBehaviour {
        public Transform corner_TL, corner_TR, corner_BL, corner_BR;
        public bool drawNearCone = false, drawFrustum = false;

        Camera theCam;


        void Start () {
            theCam = GetComponent<Camera>();
        }


        /// <summary>
        /// LateUpdate uses this frame's final corner and camera poses; convergence is forced to 3
        /// every frame.
        /// </summary>
        void LateUpdate()
        {
            theCam.stereoConvergence = 3;
            CalProjectionMatrix();
        }

        private void CalProjectionMatrix()
        {
            Vector3 va = corner_BL.position;	// bottom left
            Vector3 vb = corner_BR.position;	// bottom right
            Vector3 vc = corner_TL.position;	// top left
            Vector3 vd = corner_TR.position;	// top right
            Vector3 vPos = theCam.transform.position;

            // Axes come from BL, BR and TL only, so the corners must form a rectangle; TR feeds
            // only the debug rays.
            Vector3 vr = (vb - va).normalized;  // right axis of screen
            Vector3 vu = (vc - va).normalized;  // up axis of screen
            Vector3 vn = Vector3.Cross(vr, vu).normalized;  // viewing direction


            Vector3 va1 = va - vPos;  // from viewer to corner 1
            Vector3 vb1 = vb - vPos;  // from viewer to corner 2
            Vector3 vc1 = vc - vPos;  // from viewer to corner 3
            Vector3 vd1 = vd - vPos;  // from viewer to corner 4


            float near = 0.01f;                                // near clipping distance
            float far = theCam.farClipPlane;                   // far clipping distance
            // d is zero when the camera lies in the screen plane, which divides by zero below.
            // Example: near 0.01, d 2, left-edge offset -1 gives l = -0.005.
            float d = Vector3.Dot(va1, vn);                 // distance from eye to screen
            float l = Vector3.Dot(vr, va1) * near / d;      // distance to left screen edge
            float r = Vector3.Dot(vr, vb1) * near / d;      // distance to right screen edge
            float b = Vector3.Dot(vu, va1) * near / d;      // distance to bottom screen edge
            float t = Vector3.Dot(vu, vc1) * near / d;      // distance to top screen edge

            // new Matrix4x4() is all zeros, so only the entries set here are non-zero.
            Matrix4x4 p = new Matrix4x4();						// create projection matrix
            p[0, 0] = 2 * near / (r - l);
            p[0, 2] = (r + l) / (r - l);
            p[1, 1] = 2 * near / (t - b);
            p[1, 2] = (t + b) / (t - b);
            p[2, 2] = (far + near) / (near - far);
            p[2, 3] = 2 * far * near / (near - far);
            p[3, 2] = -1;


            // Matrix4x4 is a struct, so lp and rp are independent copies of p.
            Matrix4x4 lp = p;
            Matrix4x4 rp = p;

            // Index 12 is m03, so 0.033 is added to clip x before the perspective divide; the
            // image shift is 0.033 over view depth, e.g. 0.0165 NDC at depth 2, opposite for each
            // eye.
            lp[12] += 0.033f;
            rp[12] -= 0.033f;

            theCam.SetStereoProjectionMatrix(Camera.StereoscopicEye.Left, lp);
            theCam.SetStereoProjectionMatrix(Camera.StereoscopicEye.Right, rp);

            if (drawNearCone)
            {
                Debug.DrawRay(theCam.transform.position, va1, Color.blue);
                Debug.DrawRay(theCam.transform.position, vb1, Color.blue);
                Debug.DrawRay(theCam.transform.position, vc1, Color.blue);
                Debug.DrawRay(theCam.transform.position, vd1, Color.blue);
            }

            if (drawFrustum)
            {
                DrawFrustum(theCam);
            }
        }

        /// <summary>
        /// Solves three planes n·x + distance = 0; the denominator is zero when two planes are
        /// parallel or all three share a line.
        /// </summary>
        Vector3 ThreePlaneIntersection(Plane p1, Plane p2, Plane p3)
        {
            return ((-p1.distance * Vector3.Cross(p2.normal, p3.normal)) +
                    (-p2.distance * Vector3.Cross(p3.normal, p1.normal)) +
                    (-p3.distance * Vector3.Cross(p1.normal, p2.normal))) /
                (Vector3.Dot(p1.normal, Vector3.Cross(p2.normal, p3.normal)));
        }

        void DrawFrustum(Camera cam)
        {
            Vector3[] nearCorners = new Vector3[4]; //Approx'd nearplane corners
            Vector3[] farCorners = new Vector3[4]; //Approx'd farplane corners
            Plane[] camPlanes = GeometryUtility.CalculateFrustumPlanes(cam); //get planes from matrix

            // CalculateFrustumPlanes returns left, right, bottom, top, near, far; after the swap
            // planes i and (i+1)%4 are neighbours meeting at one corner.
            Plane temp = camPlanes[1]; camPlanes[1] = camPlanes[2]; camPlanes[2] = temp; //swap [1] and [2] so the order is better for the loop

            for (int i = 0; i < 4; i++)
            {
                nearCorners[i] = ThreePlaneIntersection(camPlanes[4], camPlanes[i], camPlanes[(i + 1) % 4]); //near corners on the created projection matrix
                farCorners[i] = ThreePlaneIntersection(camPlanes[5], camPlanes[i], camPlanes[(i + 1) % 4]); //far corners on the created projection matrix
            }

            for (int i = 0; i < 4; i++)
            {
                // Lines last Time.deltaTime, so redrawing each frame keeps them visible without
                // piling up.
                Debug.DrawLine(nearCorners[i], nearCorners[(i + 1) % 4], Color.red, Time.deltaTime, false); //near corners on the created projection matrix
                Debug.DrawLine(farCorners[i], farCorners[(i + 1) % 4], Color.red, Time.deltaTime, false); //far corners on the created projection matrix
                Debug.DrawLine(nearCorners[i], farCorners[i], Color.red, Time.deltaTime, false); //sides of the created projection matrix
            }
        }
    }
}
