/*
 * Groups the TFTask components below one GameObject. InitializeFromTask appends them to tasksList
 * in hierarchy order and renames the group after the first task's nameOfTask.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorriVan.TaskFlow
{
    /// <summary>
    /// 任务流组类
    /// </summary>
    public class TFTaskGroup : MonoBehaviour
    {
        /// <summary>
        /// 可以手动写入当前任务体中各步骤的名称
        /// </summary>
        public string nameOfTaskGroup;

        /// <summary>
        /// 子任务清单
        /// </summary>
        internal List<TFTask> tasksList = new List<TFTask>();

        /// <summary>
        /// 折叠
        /// </summary>
        internal bool isFold = false;


        void Start()
        {

        }

        void Update()
        {

        }
        /// <summary>
        /// 收集组内的子任务，并以第一个子任务的名称作为组名
        /// </summary>
        internal void InitializeFromTask()
        {

            // Includes a TFTask on this GameObject itself; the list is not cleared first, so each
            // call appends the tasks again.
            TFTask[] tasksTemp = transform.GetComponentsInChildren<TFTask>();
            for (int i = 0, iCount = tasksTemp.Length; i < iCount; i++)
            {
                tasksList.Add(tasksTemp[i]);
            }
            if (tasksList.Count > 0)
            {
                // The inspector name is replaced only when at least one task was found.
                nameOfTaskGroup = tasksList[0].nameOfTask;
            }
        }
    }
}
