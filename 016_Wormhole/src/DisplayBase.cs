using UnityEngine;

namespace Wormhole
{
    /// <summary>
    /// 数据显示（Disp*）的基类：虫洞的事件调用子类的 Show 把数值呈现到场景里，Reset 把场景还原。
    /// </summary>
    public class DisplayBase : MonoBehaviour
    {
        /// <summary>每次 Show 开始呈现时调用的钩子</summary>
        protected void OnStartShow() { }

        /// <summary>还原呈现之前的状态，没有可还原内容的显示保持原样</summary>
        public virtual void Reset() { }
    }
}
