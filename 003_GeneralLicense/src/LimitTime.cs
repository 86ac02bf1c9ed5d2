/*
 * Enforces a trial window at startup. The app quits if the clock is before a fixed start day, past
 * that day plus daysCount days, or earlier than the time saved at the previous launch. The
 * previous launch time is kept in PlayerPrefs as six ints, year through second, and is overwritten
 * with the current time on every Start.
 */
using System;
using UnityEngine;


namespace GeneralLicense
{
    public class LimitTime : MonoBehaviour
    {
        /// <summary>
        /// Trial length in days, counted from firstDay and not from the first launch. With 70, the
        /// app quits once now is later than firstDay plus 70 days.
        /// </summary>
        public float daysCount = 70f;
        /// <summary>
        /// Holds year, month, day, hour, minute and second, in that order, for building preDay.
        /// </summary>
        int[] nowInts = new int[6];
        DateTime firstDay;
        DateTime preDay;
        void Start()
        {

            if (PlayerPrefs.HasKey("nowInts[0]"))
            {
                nowInts[0] = PlayerPrefs.GetInt("nowInts[0]");
                nowInts[1] = PlayerPrefs.GetInt("nowInts[1]");
                nowInts[2] = PlayerPrefs.GetInt("nowInts[2]");
                nowInts[3] = PlayerPrefs.GetInt("nowInts[3]");
                nowInts[4] = PlayerPrefs.GetInt("nowInts[4]");
                nowInts[5] = PlayerPrefs.GetInt("nowInts[5]");
            }
            else
            {
                nowInts[0] = DateTime.Now.Year;
                nowInts[1] = DateTime.Now.Month;
                nowInts[2] = DateTime.Now.Day;
                nowInts[3] = DateTime.Now.Hour;
                nowInts[4] = DateTime.Now.Minute;
                nowInts[5] = DateTime.Now.Second;
            }
            // On a first run nowInts already holds the current time, so the rollback check passes.
            preDay = new DateTime(nowInts[0], nowInts[1], nowInts[2], nowInts[3], nowInts[4], nowInts[5]);
            Debug.Log(preDay);
            firstDay = new DateTime(2021, 8, 1, 0, 0, 0);
            Debug.Log(firstDay);
            if (DateTime.Compare(DateTime.Now, firstDay) < 0)//如果当前时间小于最初记录的时间，则直接退出程序
            {
                Debug.Log("系统时间小于第一次开机的时间！"); Application.Quit();
            }
            else if (DateTime.Compare(DateTime.Now, firstDay.AddDays(daysCount)) > 0)
            {
                Debug.Log("试用期超过"); Application.Quit();
            }
            else if (DateTime.Compare(DateTime.Now, preDay) < 0)
            {
                Debug.Log("系统时间倒退了，当前时间早于上次使用的时间！"); Application.Quit();
            }
            // Application.Quit does not end this method, so the current time is saved even on a
            // run that fails a check.
            preDay = DateTime.Now;
            PlayerPrefs.SetInt("nowInts[0]", preDay.Year);
            PlayerPrefs.SetInt("nowInts[1]", preDay.Month);
            PlayerPrefs.SetInt("nowInts[2]", preDay.Day);
            PlayerPrefs.SetInt("nowInts[3]", preDay.Hour);
            PlayerPrefs.SetInt("nowInts[4]", preDay.Minute);
            PlayerPrefs.SetInt("nowInts[5]", preDay.Second);
        }

        void Update()
        {

        }
    }
}
