/*
 * Declares a driver that targets a step GameObject, toggles its trigger, and shows tips or
 * auto-executes the step.
 */
using UnityEngine;

public interface IStepDriver
{
    void ShowTips();
    void AutoExecute(GameObject stepGObj);
    bool IsInteractable();
    void SetTargetStep(GameObject stepGObj);
    void SetTriggerActive(bool v);
    GameObject MyGameObject { get; }
}
