using UnityEngine;
using UnityEngine.EventSystems;

public interface ISubmitTriggerManually
{
    void OnSubmitTriggerManually();
}

namespace NorriVan.TaskFlow
{
    /// <summary>
    /// Enum values are saved by their integer value, so reordering or inserting members changes
    /// what existing assets mean.
    /// </summary>
    [System.Serializable]
    public enum OperableType
    {
        General = 0,
        ByTrigger,
        ByTool
    }

    // 同一命名空间里 DraggableTrigger.cs 已有 DraggableStage（与 007 的取值顺序一致），这份重复定义不编译
#if TASKFLOW_DUPLICATE_DRAGGABLESTAGE
    public enum DraggableStage
    {
        Initial = 0,
        Done,
        IsDragging
    }
#endif

    public enum GrabableStage
    {
        Initial = 0,
        InScene,
        IsGrabbing,
        PlacingTarget
    }


}
