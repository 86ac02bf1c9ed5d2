/*
 * Course catalog cell contract: set the caption and course URL, read the URL, toggle the outline,
 * and hand focus between cells.
 */
namespace NorriVan.Course
{
    /// <summary>
    /// 课程目录里显示一门课程标题的 UI 单元
    /// </summary>
    public interface ITFCrsUICell
    {
        string GetCrsUrl();
        void SetCaption(string caption);
        void SetCrsUrl(string _url);
        void ShowOutline();
        void HideOutline();
        void SetCrsFocus(ITFCrsUICell focusCell);
    }
}
