/*
 * Names the three mission modes; Demonstrate and Verify are aliases that share the values of
 * Teaching and Practise.
 */
using UnityEngine;
using UnityEditor;
using UnityEngine.EventSystems;
using GeneralBehaviour;
using GeneralCtrller;

namespace NorriVan.TaskFlow
{
    public enum ModeOfMission
    {
        Practise = 0,
        Teaching,
        Examine,
        // TaskStepViewer 用的名称：演示即教学，验证即练习
        Demonstrate = Teaching,
        Verify = Practise
    }
}
