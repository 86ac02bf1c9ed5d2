/*
 * Declares report operations that take the ScrollRect holding the report content, with an optional
 * completion callback and, for submissions, an optional error callback receiving a string; a
 * second interface lets a viewer expose that ScrollRect.
 */
using System;
using UnityEngine.UI;

namespace NorriVan
{
    public interface IReport
    {
        void DownloadSrcReport(ScrollRect contentScrollRect, Action doneAction = null);
        void SubmitSrcOpData(ScrollRect contentScrollRect, Action doneAction = null, Action<string> errorAction = null);
        void SubmitReportBytes(ScrollRect contentScrollRect, Action doneAction = null, Action<string> errorAction = null);
        void UploadReportFile();
    }

    public interface IReportContentScrollViewer
    {
        ScrollRect GetReportScrollRect();
    }
}
