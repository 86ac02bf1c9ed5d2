/*
 * Tracks which editing mode is active among the SourceType values and gates each mode on a
 * per-module flag in AuthorizationManager.authorInfo.VerifiedModules. Each SetAs method picks its
 * mode, or None when the module is unverified, and stores the choice in PlayerPrefs under
 * curSourceType. It then finds the first child of the SourceUICells object and sets isEditorMode
 * by reflection on a component looked up by type name. Each JudgeIs method reads the stored
 * PlayerPrefs value, not the static field, and returns true only when the module is verified and
 * the stored mode matches. InitializeMode resets the stored value to None.
 */
using UnityEditor;
using UnityEngine;
namespace ISVREditor_Utility
{
    /// <summary>
    /// Values from Struct (1) to KMap (7) map to VerifiedModules at index value minus one, e.g.
    /// TaskFlow = 4 is gated by VerifiedModules[3]; these numbers are also what PlayerPrefs stores,
    /// so renumbering them changes the meaning of saved values.
    /// </summary>
    public enum SourceType
    {
        None = 0,
        Struct = 1,
        InterAni = 2,
        SimAni = 3,
        TaskFlow = 4,
        CustomObj = 5,
        CustomScene = 6,
        KMap = 7,
    }
    public class SourceTypeManager
    {
        /// <summary>
        /// Written by the SetAs methods and InitializeMode but not read by the JudgeIs methods,
        /// which go to PlayerPrefs; the stored value persists between editor sessions while this
        /// field starts as None (0).
        /// </summary>
        public static SourceType curSourceType;
        /// <summary>
        /// 判断是否有权限编辑该系统
        /// </summary>
        public static bool JudgeVerify()
        {
            // Reads the overall authorization flag only, unlike the per-module properties below.
            return AuthorizationManager.authorInfo.Authorized;
        }

        public static bool JudgeIsStructMode()
        {
            if (StructBeVerified)
            {
                // The default 0 when the key was never written, or any integer that names no mode,
                // casts to a value that fails this comparison, so the result is false.
                return (SourceType)PlayerPrefs.GetInt("curSourceType", 0) == SourceType.Struct;
            }
            return false;
        }

        public static bool StructBeVerified
        {
            get
            {
                // The length check comes first so a short array yields false instead of an index
                // exception; for example, with VerifiedModules of length 1 holding true, only this
                // property is true and every later module reads false.
                return AuthorizationManager.authorInfo != null && AuthorizationManager.authorInfo.VerifiedModules.Length > 0 && AuthorizationManager.authorInfo.VerifiedModules[0];
            }
        }

        public static bool JudgeIsInterAniMode()
        {
            if (InterAniBeVerified)
            {
                return (SourceType)PlayerPrefs.GetInt("curSourceType", 0) == SourceType.InterAni;
            }
            return false;
        }
        
        public static bool InterAniBeVerified
        {
            get
            {

                // Same pattern as StructBeVerified with index 1; each later property moves the
                // index and the required length up by one.
                return AuthorizationManager.authorInfo != null && AuthorizationManager.authorInfo.VerifiedModules.Length > 1 && AuthorizationManager.authorInfo.VerifiedModules[1];
            }
        }
        public static bool JudgeIsSimpleAnimaMode()
        {
            if (SimpleAniBeVerified)
            {
                return (SourceType)PlayerPrefs.GetInt("curSourceType", 0) == SourceType.SimAni;
            }
            return false;
        }
        public static bool SimpleAniBeVerified
        {
            get
            {
                return AuthorizationManager.authorInfo != null && AuthorizationManager.authorInfo.VerifiedModules.Length > 2 && AuthorizationManager.authorInfo.VerifiedModules[2];
            }
        }
        public static bool JudgeIsTaskFlowMode()
        {
            if (TaskFlowBeVerified)
            {
                return (SourceType)PlayerPrefs.GetInt("curSourceType", 0) == SourceType.TaskFlow;
            }
            return false;
        }
        public static bool TaskFlowBeVerified
        {
            get
            {
                return AuthorizationManager.authorInfo != null && AuthorizationManager.authorInfo.VerifiedModules.Length > 3 && AuthorizationManager.authorInfo.VerifiedModules[3];
            }
        }
        public static bool JudgeIsCustomObjMode()
        {
            if (CusoBeVerified)
            {
                return (SourceType)PlayerPrefs.GetInt("curSourceType", 0) == SourceType.CustomObj;
            }
            return false;
        }
        public static bool CusoBeVerified
        {
            get
            {
                return AuthorizationManager.authorInfo != null && AuthorizationManager.authorInfo.VerifiedModules.Length > 4 && AuthorizationManager.authorInfo.VerifiedModules[4];
            }
        }
        public static bool JudgeIsCustomSceneMode()
        {
            if (CussBeVerified)
            {
                return (SourceType)PlayerPrefs.GetInt("curSourceType", 0) == SourceType.CustomScene;
            }
            return false;
        }
        public static bool CussBeVerified
        {
            get
            {
                return AuthorizationManager.authorInfo != null && AuthorizationManager.authorInfo.VerifiedModules.Length > 5 && AuthorizationManager.authorInfo.VerifiedModules[5];
            }
        }
        public static bool JudgeIsKMapMode()
        {
            if (KMapBeVerified)
            {
                return (SourceType)PlayerPrefs.GetInt("curSourceType", 0) == SourceType.KMap;
            }
            return false;
        }
        public static bool KMapBeVerified
        {
            get
            {
                return AuthorizationManager.authorInfo != null && AuthorizationManager.authorInfo.VerifiedModules.Length > 6 && AuthorizationManager.authorInfo.VerifiedModules[6];
            }
        }
        /// <summary>
        /// isEditorMode is still set to true when the mode falls back to None, since the reflection
        /// step does not look at curSourceType.
        /// </summary>
        public static void SetAsStructMode()
        {

            if (StructBeVerified)
                curSourceType = SourceType.Struct;
            else curSourceType = SourceType.None;

            PlayerPrefs.SetInt("curSourceType", (int)curSourceType);
            GameObject uiCellGO = FindUICellGameObj();
            if (uiCellGO != null)
            {
                // The lookup is by type name, so when no component of that name exists comp is
                // null and nothing is set; the type must declare a public instance field named
                // isEditorMode, since GetField with only a name searches public fields.
                Component comp = uiCellGO.GetComponent("WelviNixUICell");
                if (comp != null)
                {
                    System.Type type = comp.GetType();
                    System.Reflection.FieldInfo fieldInfo = type.GetField("isEditorMode");
                    fieldInfo.SetValue(comp, true);
                }
            }
        }
        public static void SetAsInterAniMode()
        {

            if (InterAniBeVerified)
                curSourceType = SourceType.InterAni;
            else curSourceType = SourceType.None;

            PlayerPrefs.SetInt("curSourceType", (int)curSourceType);
            GameObject uiCellGO = FindUICellGameObj();
            if (uiCellGO != null)
            {
                Component comp = uiCellGO.GetComponent("TFInterAniUICell");
                if (comp != null)
                {
                    System.Type type = comp.GetType();
                    System.Reflection.FieldInfo fieldInfo = type.GetField("isEditorMode");
                    fieldInfo.SetValue(comp, true);
                }
            }
            else Debug.Log("没有找到uiCellGO");

        }
        public static void SetAsSimpleAnimaMode()
        {
            if (SimpleAniBeVerified)
                curSourceType = SourceType.SimAni;
            else curSourceType = SourceType.None;

            PlayerPrefs.SetInt("curSourceType", (int)curSourceType);
            GameObject uiCellGO = FindUICellGameObj();
            if (uiCellGO != null)
            {
                Component comp = uiCellGO.GetComponent("TFSimpleAniUICell");
                if (comp != null)
                {
                    System.Type type = comp.GetType();
                    System.Reflection.FieldInfo fieldInfo = type.GetField("isEditorMode");
                    fieldInfo.SetValue(comp, true);
                }
            }
            else Debug.Log("没有找到uiCellGO");
        }
        public static void SetAsTaskFlowMode()
        {
            if (TaskFlowBeVerified)
                curSourceType = SourceType.TaskFlow;
            else curSourceType = SourceType.None;

            PlayerPrefs.SetInt("curSourceType", (int)curSourceType);
            GameObject uiCellGO = FindUICellGameObj();
            if (uiCellGO != null)
            {
                Component comp = uiCellGO.GetComponent("TFGeneralTaskFlowUICell");
                if (comp != null)
                {
                    System.Type type = comp.GetType();
                    System.Reflection.FieldInfo fieldInfo = type.GetField("isEditorMode");
                    fieldInfo.SetValue(comp, true);
                    // TaskFlow is the only mode that also logs success and a missing component.
                    Debug.Log("设为编辑模式");
                }
                else Debug.Log("comp == null");
            }
            else Debug.Log("没有找到TFGeneralTaskFlowUICell物体");
        }
        public static void SetAsCustomObjMode()
        {
            if (CusoBeVerified)
                curSourceType = SourceType.CustomObj;
            else curSourceType = SourceType.None;

            PlayerPrefs.SetInt("curSourceType", (int)curSourceType);
            GameObject uiCellGO = FindUICellGameObj();
            if (uiCellGO != null)
            {
                Component comp = uiCellGO.GetComponent("TFCustomObjUICell");
                if (comp != null)
                {
                    System.Type type = comp.GetType();
                    System.Reflection.FieldInfo fieldInfo = type.GetField("isEditorMode");
                    fieldInfo.SetValue(comp, true);
                }
            }
        }
        public static void SetAsCustomSceneMode()
        {
            if (CussBeVerified)
                curSourceType = SourceType.CustomScene;
            else curSourceType = SourceType.None;

            PlayerPrefs.SetInt("curSourceType", (int)curSourceType);
            GameObject uiCellGO = FindUICellGameObj();
            if (uiCellGO != null)
            {
                Component comp = uiCellGO.GetComponent("TFCustomSceneUICell");
                if (comp != null)
                {
                    System.Type type = comp.GetType();
                    System.Reflection.FieldInfo fieldInfo = type.GetField("isEditorMode");
                    fieldInfo.SetValue(comp, true);
                }
            }
        }
        public static void SetAsKMapMode()
        {
            if (KMapBeVerified)
                curSourceType = SourceType.KMap;
            else curSourceType = SourceType.None;

            PlayerPrefs.SetInt("curSourceType", (int)curSourceType);
            GameObject uiCellGO = FindUICellGameObj();
            if (uiCellGO != null)
            {
                Component comp = uiCellGO.GetComponent("TFKMapUICell");
                if (comp != null)
                {
                    System.Type type = comp.GetType();
                    System.Reflection.FieldInfo fieldInfo = type.GetField("isEditorMode");
                    fieldInfo.SetValue(comp, true);
                }
            }
            

        }

        private static GameObject FindUICellGameObj()
        {
            // GameObject.Find returns only active objects, so an inactive SourceUICells root is
            // treated the same as a missing one.
            GameObject uiCellsRootGO = GameObject.Find("SourceUICells");
            if (uiCellsRootGO != null)
            {
                if (uiCellsRootGO.transform.childCount > 0)
                    return uiCellsRootGO.transform.GetChild(0).gameObject;
                else return null;
            }
            else return null;
        }
        /// <summary>
        /// Storing None makes every JudgeIs method return false until a SetAs method stores another
        /// mode.
        /// </summary>
        public static void InitializeMode()
        {
            curSourceType = SourceType.None;
            PlayerPrefs.SetInt("curSourceType", (int)curSourceType);
        }
    }
}
