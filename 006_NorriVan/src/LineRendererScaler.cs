/*
 * Scales a LineRenderer's width with the object's world X scale, using the scale and width read in
 * Awake as the baseline.
 */
using UnityEngine;

namespace NorriVan
{
    public class LineRendererScaler : MonoBehaviour
    {
        LineRenderer lineRenderer;
        Vector3 oriLossyScale;
        float oriWidth;

        void Awake()
        {
            lineRenderer = GetComponent<LineRenderer>();
            oriLossyScale = transform.lossyScale;
            oriWidth = lineRenderer.widthMultiplier;
            Debug.Log("oriStartWidth:" + oriWidth);
        }

        void Update()
        {
            if (Mathf.Abs(oriLossyScale.x - transform.lossyScale.x) > 0.01f)
            {
                // For example, a baseline X of 1 with width 0.1, and an X that is now 2, gives
                // 0.2.
                lineRenderer.widthMultiplier = transform.lossyScale.x / oriLossyScale.x * oriWidth;
            }  
        }
    }
}
