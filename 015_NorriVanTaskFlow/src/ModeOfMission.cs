using UnityEngine;
using UnityEditor;
using UnityEngine.EventSystems;
using GeneralBehaviour;
using GeneralCtrller;

namespace NorriVan.TaskFlow
{
    /// <summary>
    /// Practise is 0, so it is the default for an unset field.
    /// </summary>
    public enum ModeOfMission
    {
        Practise = 0,
        Teaching,
        Examine
    }
}
