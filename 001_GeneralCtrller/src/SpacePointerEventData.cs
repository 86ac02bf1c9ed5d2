/*
 * A Pointer3D event record that reports pressed, down and up states from a Hand's function button
 * instead of a mouse button.
 */
using GeneralCtrller;
using HTC.UnityPlugin.Pointer3D;
using UnityEngine;
using UnityEngine.EventSystems;

namespace  GeneralCtrller
{
    public class SpacePointerEventData : Pointer3DEventData
    {
        Hand myHand;

        public SpaceRaycaster spaceRaycaster { get; private set; }

        public SpacePointerEventData(
            SpaceRaycaster ownerRaycaster,
            EventSystem eventSystem,
            Hand _myHand,
            PointerEventData.InputButton mouseButton
            ) : base(ownerRaycaster, eventSystem)
        {
            // Keeps the raycaster as SpaceRaycaster, so callers get the typed owner without
            // casting.
            spaceRaycaster = ownerRaycaster;
            myHand = _myHand;
            // Sets which InputButton this record reports as.
            button = mouseButton;
        }

        /// <summary>
        /// Held for as long as the hand's function button is down.
        /// </summary>
        public override bool GetPress()
        {
            return myHand.HandInput.funcBtn;
        }

        /// <summary>
        /// True on the frame the function button is pressed.
        /// </summary>
        public override bool GetPressDown()
        {
            return myHand.HandInput.funcBtnDown;
        }

        /// <summary>
        /// True on the frame the function button is released.
        /// </summary>
        public override bool GetPressUp()
        {
            return myHand.HandInput.funcBtnUp;
        }
    }
}
