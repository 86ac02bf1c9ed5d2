using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SimpleJSON;

/// <summary>
/// Declared in the global namespace, outside NorriVan.
/// </summary>
public interface ISmartEduLogin
{
    void ShowLogin();
}

/// <summary>
/// Also global; ICommonMissionSrc below repeats these four members inside NorriVan and adds step
/// locking plus HaveSteps.
/// </summary>
public interface IGeneralSrcInfo
{
    void OverrideSrcInfo(System.Xml.XmlNode xn = null); //外部课件数据包，基类也同时实现该类型接口时需要覆盖父类的该方法，以确保通过接口使用了任一方法时真正进行相应的重写；
    void AddSrcOpDataContainer();//用于根据讲授模式来创建索引icon列表
    GameObject InitializeUI(RectTransform uiParent, bool canSubmitReport = true);
    void Destroy();
}

namespace NorriVan
{
    public interface ICommonMissionSrc
    {
        void OverrideSrcInfo(System.Xml.XmlNode xn = null); //外部任务数据包，基类也同时实现该类型接口时需要覆盖父类的该方法，以确保通过接口使用了任一方法时真正进行相应的重写；
        void AddSrcOpDataContainer();//用于根据讲授模式来创建索引icon列表
        UnityEngine.GameObject InitializeUI(UnityEngine.RectTransform uiParent, bool canSubmitReport = true);
        void LockAllSteps();
        void LockStep(GameObject stepGObj);
        void UnlockStep(GameObject stepGObj);
        void Destroy();
        bool HaveSteps();
    }

    /// <summary>
    /// Values are explicit from 0 to 5, so a stored integer casts directly to a role, and any
    /// reordering of members must keep them.
    /// </summary>
    public enum UserType
    {
        General = 0,
        Teacher = 1,
        Developer = 2,      // 包含了登陆界面所有信息的人
        God = 3,            // 可以直接进入软件的人可以设为God，只有账户条形和用户名，不需要密码
        TeachingAdmin = 4,
        Admin = 5,
    }


    /// <summary>
    /// Has no members, so attaching this component adds no behaviour.
    /// </summary>
    public class WebFileUploader : MonoBehaviour
    {
    }

}
