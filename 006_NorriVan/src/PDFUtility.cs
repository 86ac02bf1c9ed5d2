/*
 * Turns Texture2D images into PDF documents with iTextSharp, either writing a file or passing the
 * finished bytes to a callback. CreatePDF and CreatePDFTemp put one PNG-encoded image on a single
 * A4 page. CreatePDFBytesFromImage and SaveTexturesToPDF cut a tall image into top-to-bottom
 * strips no taller than 1.5 times their width, and place each strip as a JPG at the top of its own
 * page. In every path the document is closed before the file or bytes are used, since closing is
 * what finishes the PDF. Base64ImagesWrapper is a serializable holder for JSON data.
 */
using iTextSharp;
using iTextSharp.text.pdf;
using UnityEngine;
using System;
using PDFImage = iTextSharp.text.Image;
using System.IO;

namespace NorriVan
{
    public class PDFUtility : MonoBehaviour
    {
        /// <summary>
        /// These are sizes in points. They act as the fit width for single-image pages and as the
        /// whole page size in SaveTexturesToPDF, where 500 by 750 keeps the same 1.5
        /// height-to-width ratio used for slicing.
        /// </summary>
        private const float A4Width = 500;
        private const float A4Height = 750;

        /// <summary>
        /// 创建pdf
        /// </summary>
        /// <param name="texture">img的texture</param>
        /// <param name="pdfPath">创建的pdf保存名</param>
        public static void CreatePDF(Texture2D texture, string pdfPath)
        {
            // A null texture only logs an error and returns, so no file is created.
            if (texture == null)
            {
                Debug.LogError("Texture is null!");
                return;
            }

            // 将纹理转换为字节数据
            byte[] imageBytes = texture.EncodeToPNG();

            // 初始化PDF文档（A4纸大小）
            iTextSharp.text.Document document = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4);

            // FileMode.Create overwrites an existing file at pdfPath, and FileShare.None keeps
            // other openers out while it is written.
            try
            {
                // 文件流可以完成存储
                using (FileStream stream = new FileStream(pdfPath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    // 创建PDF写入器
                    iTextSharp.text.pdf.PdfWriter writer = iTextSharp.text.pdf.PdfWriter.GetInstance(document, stream);

                    // 打开文档
                    document.Open();

                    // 将图片添加到PDF
                    iTextSharp.text.Image img = iTextSharp.text.Image.GetInstance(imageBytes);
                    // The height bound is the width bound times the texture's aspect ratio, so the
                    // 500 limit decides the size: a 1000×2000 texture becomes 500×1000 points.
                    img.ScaleToFit(A4Width, A4Width * texture.height / texture.width);  // 根据需求缩放图片
                    // Centring applies because the image goes into the document flow through
                    // document.Add, not at an absolute position.
                    img.Alignment = iTextSharp.text.Image.ALIGN_CENTER;
                    document.Add(img);

                    // 关闭文档
                    document.Close();
                    writer.Close();
                }
            }
            catch (iTextSharp.text.DocumentException de)
            {
                // Document and IO errors are logged and not rethrown; any other exception type
                // reaches the caller after the finally block runs.
                Debug.LogError(de.Message);
            }
            catch (IOException ioe)
            {
                Debug.LogError(ioe.Message);
            }
            finally
            {
                // Runs on success and after any exception, so the document is closed even if Open
                // or Add failed.
                document.Close();
            }

            // This line is reached after a caught exception as well, since both catch blocks fall
            // through to it.
            Debug.Log("PDF created at: " + pdfPath);
        }

        /// <summary>
        /// Builds the same single-image A4 page as CreatePDF, but in memory. The PDF bytes go to
        /// doneAction, which is skipped when null.
        /// </summary>
        public static void CreatePDFTemp(Texture2D texture, Action<byte[]> doneAction = null)
        {
            if (texture == null)
            {
                Debug.LogError("Texture is null!");
                return;
            }

            // 将纹理转换为字节数据
            byte[] imageBytes = texture.EncodeToPNG();

            // Any exception raised inside, including one thrown from doneAction, is caught and
            // logged with Debug.Log rather than rethrown.
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // 创建PDF写入器
                    iTextSharp.text.Document document = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4);
                    iTextSharp.text.pdf.PdfWriter writer = iTextSharp.text.pdf.PdfWriter.GetInstance(document, ms);

                    // 打开文档
                    document.Open();

                    // 将图片添加到PDF
                    iTextSharp.text.Image img = iTextSharp.text.Image.GetInstance(imageBytes);
                    img.ScaleToFit(A4Width, A4Width * texture.height / texture.width);  // 根据需求缩放图片
                    img.Alignment = iTextSharp.text.Image.ALIGN_CENTER;
                    document.Add(img);

                    // 关闭文档
                    document.Close();

                    // Read only after document.Close has finished the PDF; MemoryStream.ToArray
                    // still works if the writer closed the stream.
                    byte[] streamByte = ms.ToArray();
                    if (doneAction != null) doneAction.Invoke(streamByte);
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
        }
    
        /// <summary>
        /// Marked serializable so Unity's JSON serialization can read and write its public fields,
        /// which carry no checks of their own.
        /// </summary>
        [System.Serializable]  // 自定义类型用来装载JSON
        public class Base64ImagesWrapper
        {
            public string fileName;

            public float[] heightRatios;

            public string[] base64Images;

            /// <summary>
            /// The arrays are stored by reference, so later changes to the caller's arrays show
            /// through here.
            /// </summary>
            public Base64ImagesWrapper(string _fileName, string[] images, float[] _heightRatios)
            {
                fileName = _fileName;
                base64Images = images;
                heightRatios = _heightRatios;
            }
        }
        /// <summary>
        /// 一个长截图转为PDF Bytes
        /// AI合成（超过A4的分割后，每一张对其画布的顶部）
        /// </summary>
        /// <param name="srcImg"></param>
        /// <param name="doneAction"></param>
        public static void CreatePDFBytesFromImage(Texture2D srcImg, Action<byte[]> doneAction = null)
        {
            // Strip height is the width times 1.5, rounded up: a 1000-pixel-wide image gives
            // strips of at most 1500 rows, and a 101-wide one gives 152.
            int touchWidth = srcImg.width;
            float _retio = 1.5f;
            int touchMaxHeight = Mathf.CeilToInt(touchWidth * _retio);
            // Ceiling division: a height of 4000 gives 2 full strips plus 1 for the 1000 leftover
            // rows, so 3 in all; an exact multiple adds no extra strip.
            int slicesCount = srcImg.height / touchMaxHeight + (srcImg.height % touchMaxHeight > 0 ? 1 : 0);
            int slicelStartY = 0;
            Texture2D[] slices = new Texture2D[slicesCount];
            for (int i = 0; i < slicesCount; i++)
            {
                slices[i] = new Texture2D(
                    touchWidth,
                    i == slicesCount - 1 ? srcImg.height - i * touchMaxHeight : touchMaxHeight);
                // Unity counts pixel rows up from the bottom, so strip 0 is cut from the top. In
                // the 4000-row example the strips start at y 2500, 1000 and finally 0, and the
                // last one holds the 1000 leftover rows.
                slicelStartY = i == slicesCount - 1 ? 0 : srcImg.height - (i + 1) * touchMaxHeight;
                var pixels = srcImg.GetPixels(0, slicelStartY, touchWidth, slices[i].height);
                slices[i].SetPixels(pixels);
                slices[i].Apply();
            }

            // The slicing above sits outside this try, so a null srcImg or a failing GetPixels
            // throws to the caller instead of being logged.
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // 创建PDF写入器
                    iTextSharp.text.Document document = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4);
                    iTextSharp.text.pdf.PdfWriter writer = iTextSharp.text.pdf.PdfWriter.GetInstance(document, ms);

                    // 打开文档
                    document.Open();

                    for (int i = 0, len = slices.Length; i < len; i++)
                    {
                        // Every strip after the first opens a new page, giving one page per strip
                        // in top-to-bottom order.
                        if (i > 0) document.NewPage();
                        // Strips are encoded as JPG here, unlike the PNG used for single images,
                        // so they are stored with lossy compression.
                        PDFImage pdfImg = PDFImage.GetInstance(slices[i].EncodeToJPG());
                        // 计算页面上的图像宽度
                        float pdfImageWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;

                        // 假设页面高度大于图像高度，计算图像的高度
                        float imageHeightRatio = pdfImg.Height / pdfImg.Width;
                        // The box has the strip's own aspect ratio, so ScaleToFit gives exactly
                        // this size. A full strip becomes 1.5 times the printable width tall, and
                        // a shorter last strip gets less height.
                        float pdfImageHeight = pdfImageWidth * imageHeightRatio;

                        // 设置图像的大小
                        pdfImg.ScaleToFit(pdfImageWidth, pdfImageHeight);

                        // 设置图像在页面上的位置（顶部中间）
                        float x = (document.PageSize.Width - pdfImg.ScaledWidth) / 2;
                        // PDF y grows upward and marks the image's bottom edge, so subtracting the
                        // scaled height from the top-margin line pins each strip's top edge to the
                        // top margin.
                        float y = document.PageSize.Height - document.TopMargin - pdfImg.ScaledHeight;
                        pdfImg.SetAbsolutePosition(x, y);  // 设置图像底部中间

                        // 获取PDF内容和模板
                        PdfContentByte cb = writer.DirectContent;
                        // The template is drawn at the page origin, so the absolute position set
                        // above is read in page coordinates; it covers the whole A4 page, so the
                        // image placed near the top right is not cropped.
                        PdfTemplate template = cb.CreateTemplate(document.PageSize.Width, document.PageSize.Height);  // 根据PDF大小设置

                        // 将图像添加到模板中
                        template.AddImage(pdfImg);

                        // 将模板添加到PDF中
                        cb.AddTemplate(template, 0, 0);
                    }

                    // 结束并保存PDF文档
                    document.Close();

                    // Bytes are taken after Close so all pages and the file trailer are present;
                    // if any page step threw, the callback is never reached.
                    byte[] streamByte = ms.ToArray();
                    if (doneAction != null) doneAction.Invoke(streamByte);
                }
            }
            catch (Exception e)
            {
                // Failures are logged only, and the caller gets no bytes.
                Debug.Log(e.Message);
            }
        }

        /// <summary>
        /// Uses the same slicing and top-aligned layout as CreatePDFBytesFromImage, but with its
        /// own page size and margins, and writes the result to filePath.
        /// </summary>
        public static void SaveTexturesToPDF(Texture2D srcImg, string filePath)
        {
            int touchWidth = srcImg.width;
            float _retio = 1.5f;
            int touchMaxHeight = Mathf.CeilToInt(touchWidth * _retio);
            int pagesCount = srcImg.height / touchMaxHeight + (srcImg.height % touchMaxHeight > 0 ? 1 : 0);
            Debug.Log("pagesCount:" + pagesCount);
            int startY = 0;
            Texture2D[] slices = new Texture2D[pagesCount];
            for (int i = 0; i < pagesCount; i++)
            {
                slices[i] = new Texture2D(
                    touchWidth,
                    i == pagesCount - 1 ? srcImg.height - i * touchMaxHeight : touchMaxHeight);
                // As in CreatePDFBytesFromImage, rows count from the bottom, so the first page
                // shows the top of the image and the last starts at row 0.
                startY = i == pagesCount - 1 ? 0 : srcImg.height - (i + 1) * touchMaxHeight;
                var pixels = srcImg.GetPixels(0, startY, touchWidth, slices[i].height);
                slices[i].SetPixels(pixels);
                slices[i].Apply();
            }

            // 创建PDF文档
            using (FileStream fs = new FileStream(filePath, FileMode.Create))
            {
                // 使用 A4 纸设置文档
                iTextSharp.text.Document document = new iTextSharp.text.Document(new iTextSharp.text.Rectangle(A4Width, A4Height), 46, 46, 46, 46);
                // The page is 500×750 points with 46-point margins on every side, which leaves a
                // printable width of 408.
                PdfWriter writer = PdfWriter.GetInstance(document, fs);

                // 打开文档
                document.Open();

                // 遍历所有纹理并添加到PDF
                for (int i = 0, len = slices.Length; i < len; i++)
                {
                    if (i > 0) document.NewPage();

                    // 将纹理转换为PDF的Image
                    PDFImage pdfImg = PDFImage.GetInstance(slices[i].EncodeToJPG());

                    // 计算页面上的图像宽度
                    float pdfImageWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;

                    // 假设页面高度大于图像高度，计算图像的高度
                    float imageHeightRatio = pdfImg.Height / pdfImg.Width;
                    // A full strip works out to 408 × 1.5 = 612 points tall.
                    float pdfImageHeight = pdfImageWidth * imageHeightRatio;

                    // 设置图像的大小
                    pdfImg.ScaleToFit(pdfImageWidth, pdfImageHeight);

                    // 设置图像在页面上的位置（顶部中间）
                    float x = (document.PageSize.Width - pdfImg.ScaledWidth) / 2;
                    // For a full strip, 750 − 46 − 612 = 92, so the strip spans 92 to 704. A last
                    // strip half as tall (306) gets y = 398 and ends at the same top line.
                    float y = document.PageSize.Height - document.TopMargin - pdfImg.ScaledHeight;
                    pdfImg.SetAbsolutePosition(x, y);  // 设置图像底部中间

                    // 获取PDF内容流
                    PdfContentByte cb = writer.DirectContent;
                    // 添加图像到页面
                    PdfTemplate template = cb.CreateTemplate(A4Width, A4Height);
                    // The template matches the custom page size and is drawn at the origin, so the
                    // absolute position set above reads as page coordinates.
                    template.AddImage(pdfImg);
                    cb.AddTemplate(template, 0, 0);
                }

                // 关闭文档
                document.Close();
            }

            // There is no try/catch here: IO and iTextSharp errors reach the caller, so this log
            // runs only on success.
            Debug.Log("PDF generated successfully!");
        }

    }
}
