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

    public enum DraggableStage
    {
        Initial = 0,
        Done,
        IsDragging
    }

    public enum GrabableStage
    {
        Initial = 0,
        InScene,
        IsGrabbing,
        PlacingTarget
    }


}
