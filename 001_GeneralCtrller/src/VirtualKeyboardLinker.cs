/*
 * Connects UI elements to the shared virtual keyboard. With no linked field, Start checks
 * CtrllerManager.instance.interactiveType, and for VR and stereo-screen modes it adds a stretched,
 * nearly invisible Button child whose click focuses this object's own InputField and displays the
 * keyboard. OnPointerClick goes by the controller's current mode instead: in VR or RhinoXEdge it
 * opens the keyboard for the linked field or, failing that, this object's InputField, and in other
 * modes it opens only when a field is linked. FadeOutVirtualKeyboard hides the keyboard.
 */
using HTC.UnityPlugin.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GeneralCtrller
{
    public class VirtualKeyboardLinker : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// When this is left empty, both Start and OnPointerClick fall back to the InputField on
        /// this same GameObject.
        /// </summary>
        [Header("Button调键盘专用，InputField的话不要指定，会在不同平台自行赋值")]
        public InputField linkingInputField;
    
        void Start()
        {
            if (linkingInputField == null)
            {
                // Start reads the manager's interactiveType, while OnPointerClick reads
                // myCtrller.mInteractiveType, so the two can act on different modes.
                if (CtrllerManager.instance.interactiveType == InteractiveType.PicoVR ||
                    CtrllerManager.instance.interactiveType == InteractiveType.ViveVR ||
                    CtrllerManager.instance.interactiveType == InteractiveType.RhinoMR ||
                    CtrllerManager.instance.interactiveType == InteractiveType.SpaceMouseCtrllerAt1PassQuadBuffer ||
                    CtrllerManager.instance.interactiveType == InteractiveType.SpaceMouseCtrllerAt2PassQuadBuffer ||
                    CtrllerManager.instance.interactiveType == InteractiveType.SpaceMouseCtrllerAt3PassQuadBuffer ||
                    CtrllerManager.instance.interactiveType == InteractiveType.SpaceTrackCtrllerAt1PassQuadBuffer ||
                    CtrllerManager.instance.interactiveType == InteractiveType.SpaceTrackCtrllerAt2PassQuadBuffer ||
                    CtrllerManager.instance.interactiveType == InteractiveType.SpaceTrackCtrllerAt3PassQuadBuffer ||
                    CtrllerManager.instance.interactiveType == InteractiveType.SpaceMouseCtrllerAtScreen3SideBySide ||
                    CtrllerManager.instance.interactiveType == InteractiveType.SpaceMouseCtrllerAtScreen1SideBySide ||
                    CtrllerManager.instance.interactiveType == InteractiveType.SpaceTrackCtrllerAtScreen1SideBySide ||
                    CtrllerManager.instance.interactiveType == InteractiveType.SpaceTrackCtrllerAtScreen3SideBySide ||
                    CtrllerManager.instance.interactiveType == InteractiveType.SpaceMouseCtrllerAtScreen2SideBySide ||
                    CtrllerManager.instance.interactiveType == InteractiveType.SpaceTrackCtrllerAtScreen2SideBySide)
                {
                    // new GameObject() is created at the scene root, so it is reparented under
                    // this object before layout.
                    GameObject btnObj = new GameObject();
                    btnObj.transform.SetParent(transform);
                    RectTransform btnRT = btnObj.AddComponent<RectTransform>();
                    // Anchors at 0 and 1 with zero offsets stretch the button over this object's
                    // whole rect.
                    btnRT.anchorMin = Vector2.zero;
                    btnRT.anchorMax = Vector2.one;
                    btnRT.offsetMin = Vector2.zero;
                    btnRT.offsetMax = Vector2.zero;
                    // Zero z, unit scale and no rotation undo the values SetParent kept in order
                    // to preserve the world transform.
                    btnRT.localPosition = new Vector3(btnRT.localPosition.x, btnRT.localPosition.y, 0);
                    btnRT.localScale = new Vector3(1, 1, 1);
                    btnRT.localEulerAngles = new Vector3(0, 0, 0);
                    Image targetImg = btnObj.AddComponent<Image>();
                    // An alpha of 0.01 keeps the overlay almost invisible while still giving the
                    // Button a graphic to receive raycasts.
                    targetImg.color = new Color(0, 0, 0, 0.01f);
                    Button btn = btnObj.AddComponent<Button>();
                    btn.onClick.AddListener(() =>
                    {
                        Debug.Log("Show Virtual Keyboard");
                        // Unity's bool conversion also treats a destroyed manager as missing.
                        if (VirtualKeyboardManager.Instance)
                        {
                            // linkingInputField is null on this path, so the InputField on this
                            // GameObject is used, and that is null if there is none.
                            VirtualKeyboardManager.Instance.SetFocusInputField(GetComponent<InputField>());
                            VirtualKeyboardManager.Instance.Display();
                        }
                        else
                        {
                            Debug.LogError("Virtual Keyboard Manager == Null");
                        }
                    });
                }
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            InteractiveType curInteractiveType = CtrllerManager.instance.myCtrller.mInteractiveType;
            // Only VR and RhinoXEdge open the keyboard without a linked field.
            if (curInteractiveType == InteractiveType.VR || curInteractiveType == InteractiveType.RhinoXEdge)
            {
                Debug.Log("Show Virtual Keyboard");
                if (VirtualKeyboardManager.Instance != null)
                {
                    if (linkingInputField != null)
                    {
                        VirtualKeyboardManager.Instance.SetFocusInputField(linkingInputField);
                        VirtualKeyboardManager.Instance.Display();
                    }
                    else
                    {
                        VirtualKeyboardManager.Instance.SetFocusInputField(GetComponent<InputField>());
                        VirtualKeyboardManager.Instance.Display();
                    }
                }
                else
                {
                    Debug.LogError("Virtual Keyboard Manager == Null");
                }
            }
            else
            {
                // Other modes open the keyboard only for a linked field, so a click on a bare
                // InputField does nothing here.
                if (VirtualKeyboardManager.Instance && linkingInputField != null)
                {
                    VirtualKeyboardManager.Instance.SetFocusInputField(linkingInputField);
                    VirtualKeyboardManager.Instance.Display();
                }
            }
        }
    

        public void FadeOutVirtualKeyboard()
        {
            // Requires VirtualKeyboardManager.Instance to exist, since it is not checked here.
            VirtualKeyboardManager.Instance.FadeOut();
        }
    }
}
