/*
 * Image-specific media controller that holds the image renderer and keeps the base UI setup
 * unchanged.
 */
using UnityEngine;

namespace NorriVan.Pano
{
    public class PanoImageController : PanoMediaControllerBase
    {
        public PanoImageRenderer panoImageRenderer;

        protected override void InitializeUI()
        {
            base.InitializeUI();
        }
    }
}
