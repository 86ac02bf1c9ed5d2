/*
 * Copies the mouse state into the generic input fields: left button as the function button, right
 * button as the menu button, middle button as middle, and the wheel as scroll. It also tracks the
 * left-drag delta and detects double clicks from release timing. The Down and Up flags last one
 * frame in Unity, so this is meant to be called once per frame.
 */
using UnityEngine;

namespace GeneralCtrller.MouseCtrller
{
    /// <summary>
    /// 输入机制
    /// </summary>
    public class MouseInput : GeneralInput
    {
        public override void ParseInputStatus()
        {
            funcBtnDown = Input.GetMouseButtonDown(0);
            funcBtn = Input.GetMouseButton(0);
            funcBtnUp = Input.GetMouseButtonUp(0);
            //
            menuBtnDown = Input.GetMouseButtonDown(1);
            menuBtn = Input.GetMouseButton(1);
            menuBtnUp = Input.GetMouseButtonUp(1);
            //
            middleBtnDown = Input.GetMouseButtonDown(2);
            middleBtn = Input.GetMouseButton(2);
            middleBtnUp = Input.GetMouseButtonUp(2);
            //
            scrollValue = Input.GetAxis("Mouse ScrollWheel");

            if (funcBtnDown)
            {
                // Storing the press point makes the first drag frame measure from where the button
                // went down.
                prePositon = Input.mousePosition;
            }
            else if (funcBtn)
            {
                // This is movement since the last frame while the button is held. It is not reset
                // on release, so it keeps its last value.
                deltaXY = new Vector2(Input.mousePosition.x - prePositon.x, Input.mousePosition.y - prePositon.y);
                prePositon = Input.mousePosition;
            }

            // A double click is reported for exactly one call. The next call clears it and returns
            // before the release check.
            if (doubleClick)
            {
                doubleClick = false;
                return;
            }
            if (funcBtnUp)
            {
                // With doubleClickInterval at 0.3, releases at 1.00 and 1.25 seconds give a double
                // click, and releases at 1.00 and 1.40 do not.
                if (Time.time - preClickTime < doubleClickInterval)
                {
                    doubleClick = true;
                }
                else
                {
                    doubleClick = false;
                }
                // Every release restarts the timer, including one that formed a double click.
                preClickTime = Time.time;
            }
            else
            {
                doubleClick = false;
            }

        }
    }
}
