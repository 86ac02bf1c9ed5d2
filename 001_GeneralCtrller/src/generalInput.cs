/*
 * Abstract input source: ParseInputStatus fills the public button, scroll, pointer-delta and
 * double-click fields, while prePositon, preClickTime and a 0.3-second doubleClickInterval are
 * protected state for implementations.
 */
using UnityEngine;

namespace GeneralCtrller
{
    public abstract class GeneralInput
    {
        public bool funcBtnDown, funcBtn, funcBtnUp, menuBtnDown, menuBtn, menuBtnUp, middleBtnDown, middleBtn, middleBtnUp;

        public float scrollValue;
        public Vector2 deltaXY;

        public bool doubleClick;

        #region 公共函数    
        protected Vector2 prePositon = Vector2.zero;

        protected float doubleClickInterval = 0.3f;
        protected float preClickTime = -1;
        #endregion

        #region 映射按钮
        public abstract void ParseInputStatus();
        #endregion

    }
}
