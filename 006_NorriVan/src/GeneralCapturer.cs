/*
 * Captures the full content of a vertically scrolling ScrollRect as a single texture. It scrolls
 * in viewport-sized steps, reads the screen area under the viewport after each frame has rendered,
 * and stacks the pieces together. Sizes are in canvas units and are multiplied by the canvas local
 * scale to give pixels. CalculateOffsetFromCanvasCenter and GetWorldCenterPosition find where the
 * viewport sits relative to the screen center, which sets the position of each read rectangle. The
 * pieces are stitched into a new texture that is passed to doneAction and then destroyed.
 * Exceptions thrown while reading or stitching are passed to failedAction. It must be started with
 * StartCoroutine because it waits for the end of each frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NorriVan
{

    /// <summary>
    /// 通用捕获器
    /// </summary>
    public class GeneralCapturer : MonoBehaviour
    {
      



        /// <summary>
        /// Example: content height 2500, viewport 1000 and scale 1 give 2 full steps, a 500-pixel
        /// remainder and a 2500-pixel output.
        /// </summary>
        public static IEnumerator CaptureCoroutine(ScrollRect scrollRect, Action<Texture2D> doneAction = null, Action<string> failedAction = null)
        {
            RectTransform cavansRect = scrollRect.GetComponentInParent<Canvas>().GetComponent<RectTransform>();
            float scaleX = cavansRect.localScale.x;
            float scaleY = cavansRect.localScale.y;

            RectTransform rtScroll = scrollRect.GetComponent<RectTransform>();
            // Multiplying by the canvas scale turns rect units into screen pixels.
            int totalHeight = (int)(scrollRect.content.rect.height * scaleY);
            int partHeight = (int)(scrollRect.viewport.rect.height * scaleY);

            int captureWidth = (int)(scrollRect.content.rect.width * scaleX);
            int captureHeight = partHeight;
            List<Texture2D> capturedImages = new List<Texture2D>();

            // 计算需要截取几次
            int steps = totalHeight / partHeight;
            int lastPartHeight = totalHeight - steps * partHeight;
            // By construction this equals totalHeight: the full steps plus the truncated
            // remainder.
            int imgTotalHeight = steps * partHeight + lastPartHeight;

            // Both axes of the offset are scaled by scaleY.
            Vector2 centerOffset = CalculateOffsetFromCanvasCenter(scrollRect.viewport, rtScroll.GetComponentInParent<Canvas>()) * scaleY;

            for (int i = 0; i < steps; i++)
            {
                // A normalized position of 1 is the top; each step moves down by one viewport
                // height as a share of the scrollable range totalHeight - captureHeight. With
                // 2500/1000, step 1 gives 1 - 1000/1500 ≈ 0.333.
                scrollRect.verticalNormalizedPosition = 1 - i * (float)captureHeight / ((float)totalHeight - (float)captureHeight);
                // Waiting for the end of the frame lets the scrolled layout render before
                // ReadPixels copies from the frame buffer.
                yield return new WaitForEndOfFrame();
                // 截取部分内容
                try
                {
                    Texture2D pieceScreenshot = new Texture2D(captureWidth, captureHeight, TextureFormat.RGB24, false);
                    // The read rectangle is centered on the screen, shifted by the viewport's
                    // offset, and copied to the texture's origin.
                    pieceScreenshot.ReadPixels(new Rect(Screen.width / 2 - captureWidth / 2 + centerOffset.x, Screen.height / 2 - captureHeight / 2 + centerOffset.y, captureWidth, captureHeight), 0, 0);
                    pieceScreenshot.Apply();


                    capturedImages.Add(pieceScreenshot);
                }
                catch (Exception e)
                {
                    failedAction?.Invoke(e.Message);
                    // If a read fails, that piece is skipped and the later pieces are stacked
                    // without it.
                    continue;
                }
            }

            // 截取剩余部分
            if (lastPartHeight > 0)
            {
                // Scrolls to the bottom so the remainder is visible.
                scrollRect.verticalNormalizedPosition = 0;
                yield return new WaitForEndOfFrame();

                try
                {
                    Texture2D lastPartScreenshot = new Texture2D(captureWidth, lastPartHeight, TextureFormat.RGB24, false);
                    lastPartScreenshot.ReadPixels(new Rect(Screen.width / 2 - captureWidth / 2 + centerOffset.x, Screen.height / 2 - captureHeight / 2 + centerOffset.y, captureWidth, lastPartHeight), 0, 0);
                    lastPartScreenshot.Apply();

                    capturedImages.Add(lastPartScreenshot);
                }
                catch (Exception e)
                {
                    failedAction?.Invoke(e.Message);
                }
                yield return 0;
            }

            // 拼接部分图像
            Texture2D stitchedScreenshot = new Texture2D(captureWidth, imgTotalHeight);

            int currentHeight = 0;
            try
            {
                // Texture y grows upward, so the last capture (the bottom of the content) goes at
                // y=0. In the 2500 example, the remainder covers 0–500, piece 1 covers 500–1500
                // and piece 0 covers 1500–2500.
                for (int x = capturedImages.Count - 1; x >= 0; x--) // 拼接图像 倒序拼接可避免图片顺序摆放不正确
                {
                    Texture2D pieceScreenshot = capturedImages[x];
                    stitchedScreenshot.SetPixels(0, currentHeight, pieceScreenshot.width, pieceScreenshot.height, pieceScreenshot.GetPixels(0, 0, pieceScreenshot.width, pieceScreenshot.height));
                    currentHeight += pieceScreenshot.height;
                }
                stitchedScreenshot.Apply();
            }
            catch (Exception e)
            {
                failedAction?.Invoke(e.Message);
            }

            // doneAction is called even if stitching threw; the caller receives the stitched
            // texture.
            doneAction?.Invoke(stitchedScreenshot);

            // The pieces can be destroyed here because their pixels have already been copied into
            // the stitched texture.
            foreach (Texture2D item in capturedImages)
            {
                Destroy(item); // 销毁
            }
            capturedImages.Clear();           
        }

        /// <summary>
        /// Converts the viewport's world center, used as a screen point with a null camera as for a
        /// Screen Space Overlay canvas, into canvas-local coordinates.
        /// </summary>
        private static Vector2 CalculateOffsetFromCanvasCenter(RectTransform target, Canvas canvas)
        {
            RectTransform canvasRect = canvas.GetComponent<RectTransform>();
            Vector3 worldCenter = GetWorldCenterPosition(target);
            Vector2 offsetVector;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, worldCenter, null, out offsetVector);
            return offsetVector;
        }
        /// <summary>
        /// The midpoint of two opposite corners is the rectangle's center in world space.
        /// </summary>
        private static Vector3 GetWorldCenterPosition(RectTransform rectTransform)
        {
            Vector3[] corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);

            // corners[0] is bottom-left, corners[2] is top-right
            Vector3 center = (corners[0] + corners[2]) / 2f;

            return center;
        
    }

        /// <summary>
        /// Walks up the parents, adding each anchoredPosition, until it reaches an object with a
        /// Canvas, then adds half the canvas sizeDelta.
        /// </summary>
        private static Vector2 CalculateOffsetFromCanvasCenter(RectTransform rectTransform)
        {
            Vector2 canvasCenter = Vector2.zero;
            Vector2 targetCenter = Vector2.zero;


            while (rectTransform != null)
            {
                targetCenter = targetCenter + rectTransform.anchoredPosition;
                Canvas canvas = rectTransform.GetComponent<Canvas>();
                if (canvas != null)
                {
                    canvasCenter = targetCenter;
                    break;
                }
                rectTransform = rectTransform.parent as RectTransform;
            }
            // rectTransform is null here only when no ancestor had a Canvas component.
            if (rectTransform == null)
            {
                Debug.LogError("RectTransform is not under a Canvas!");
                return Vector2.zero;
            }
            RectTransform canvasRect = rectTransform.GetComponent<RectTransform>();
            canvasCenter += canvasRect.sizeDelta * 0.5f;

            return canvasCenter - targetCenter;
        }
    }
}
