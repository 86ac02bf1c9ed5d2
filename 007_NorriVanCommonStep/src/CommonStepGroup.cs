/*
 * Gathers the steps under one GameObject and controls which of them are active. When
 * stepSortSeriously is set, SetGroupActive opens the steps one at a time; otherwise it sets every
 * step without predecessors to the group's state. Each step's FinishSelf and Undo call
 * UpdateFinishingStep and UndoUpdateFinishingStep, which recompute IsFinished and, in strict
 * order, move curFocusStepNum forward or back. In strict order CanUndoStep allows undo only for a
 * step whose next step is unfinished.
 */
using NorriVan.Course;
using UnityEngine;

namespace NorriVan.CommonStep
{
    public class CommonStepGroup : MonoBehaviour
    {
        public string groupName;
        internal CommonStepBase[] steps;

        [Header("组内严格按照步骤执行，勾选则该组内的步骤都是上一个交互完毕后，下一个才会解锁。")]
        public bool stepSortSeriously;
        internal int StepsCount { get; private set; }
        /// <summary>
        /// Index of the open step in strict order; it starts at 0 and only the finish and undo
        /// methods move it, SetGroupActive does not.
        /// </summary>
        int curFocusStepNum;
        public bool IsActie { get; protected set; }
        /// <summary>
        /// 该组是否完成
        /// </summary>
        public bool IsFinished { get; protected set; }


        private void Awake()
        {
            // Collected in hierarchy order from this GameObject and all descendants, active ones
            // only; in strict order this array is the sequence.
            steps = transform.GetComponentsInChildren<CommonStepBase>();
            StepsCount = steps.Length;
        }


        #region 步骤的激活是否准许进入焦点判断
        /// <summary>
        /// 组内有前置步骤的将被屏蔽掉，只有没有前置步骤的步骤设置状态
        /// </summary>
        /// <param name="v"></param>
        internal void SetGroupActive(bool v)
        {
            IsActie = v;
            if (this.stepSortSeriously)
            {
                if (IsActie)
                {
                    if (StepsCount > 0)
                    {
                        steps[0].SetStepActive(true);
                    }
                    for (int i = 1; i < StepsCount; i++)
                    {
                        steps[i].SetStepActive(false);
                    }
                }
                else
                {
                    for (int i = 0; i < StepsCount; i++)
                    {
                        steps[i].SetStepActive(false);
                    }
                }
            }
            else
            {
                for (int i = 0; i < StepsCount; i++)
                {
                    // Steps with predecessors are skipped, since their own predecessors open them.
                    if (steps[i].preCommonSteps == null || steps[i].preCommonSteps.Length == 0)
                    {
                        steps[i].SetStepActive(IsActie);
                    }
                }
            }

        }
        #endregion


        /// <summary>
        /// 组内步骤完成后会更新组内的状态
        /// </summary>
        /// <param name="step"></param>
        internal void UpdateFinishingStep(CommonStepBase step)
        {
            IsFinished = true;
            foreach (CommonStepBase _step in steps)
            {
                if (!_step.IsFinished)//只要组内有一个未完成，那么组未完成
                {
                    IsFinished = false;
                    break;
                }
            }

            /////////////////////////
            if (stepSortSeriously)//如果步骤严格排序
            {
                // The index moves on by one whichever step finished: with focus 0, finishing step
                // 0 closes it and opens step 1.
                step.SetStepActive(false);
                curFocusStepNum++;
                if (curFocusStepNum < StepsCount)
                {
                    steps[curFocusStepNum].SetStepActive(true);
                }

            }
        }

        /// <summary>
        /// 撤销完成激活状态
        /// </summary>
        /// <param name="step"></param>
        internal void UndoUpdateFinishingStep(CommonStepBase step)
        {
            if (stepSortSeriously)//如果步骤严格排序
            {
                if (curFocusStepNum < StepsCount && curFocusStepNum >= 0)
                {
                    steps[curFocusStepNum].SetStepActive(false);
                }
                // Walks back from the step before the focus, opening each step until it reaches
                // the undone one. With focus 2 and step 1 undone, step 2 is closed, step 1 opened
                // and the focus set to 1.
                for (int i = curFocusStepNum - 1; i >= 0; i--)//找到当前步骤以后所有前面的步骤都设置为激活状态
                {
                    steps[i].SetStepActive(true);
                    if (steps[i] == step)
                    {
                        curFocusStepNum = i;
                        break;
                    }
                }

            }
            else
            {
                step.SetStepActive(true);
            }

            IsFinished = false;
        }


        internal bool CanUndoStep(CommonStepBase _step)
        {
            if (!stepSortSeriously)
            {
                return true;
            }
            int targetSeq = -1;
            for (int i = 0; i < steps.Length; i++)
            {
                if (steps[i] == _step)
                {
                    targetSeq = i;
                    break;
                }
            }
            // A step not in the group leaves -1, which becomes 0, so the first step is checked.
            targetSeq++;
            if (targetSeq < steps.Length && targetSeq >= 0)
            {
                if(!steps[targetSeq].IsFinished)//如果不是最后一个且后面一下步骤没有完成才可以撤销
                {
                    return true;
                }
                else{//后面一个步骤已经完成了；
                    return false;
                }

            }
            else
            {
                return true;//是最后一个步骤了；
            }
        }

        /// <summary>
        /// True when no step has been finished; an empty group also counts as initial.
        /// </summary>
        internal bool IsInitialization()
        {
            for (int i = 0; i < steps.Length; i++)
            {
                if (steps[i].IsFinished)
                    return false;
            }
            return true;
        }
    }
}
