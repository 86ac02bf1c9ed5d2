/*
 * Two serializable data holders with fields and no behavior. NetCourseLic describes one downloaded
 * course: its id, name, entry url, intro, a whole-course verified flag, and per-chapter and
 * per-course-line verification arrays. NetSrcLic describes one licensed resource: its id, name,
 * first server activation time and expiry time.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using System;
using Security;


namespace NorriVan.Course {
    //从服务器下载的带有主页的课件clm：主页及主页下一级的资源
    [Serializable]
    public class NetCourseLic {
        //1. 场景（课件）：主页及主页下一级的资源
        //courseID, 如果该值为"" ，那么随课件包一起存储和更新
        public string courseID;
        //名称
        public string name;
        //课件的url，主页的url，附加参数也加上了.如果供本地用，应该是以streamingAssetsPath为基准的相对路径，url用的[ISVR]作为相对路径的基准 => 否
        public string url;
        //课件的文字简介
        public string intro;

        //3.1 本地是否已审核
        public bool verifiedAll;
        //chaptersVerify 根据LLS及下载的clm生成的
        public bool[] chaptersVerify;
        /// <summary>
        /// Declared next to chaptersVerify, but nothing here fills it or ties its length to
        /// anything.
        /// </summary>
        public bool[] courseLineVerify;
    }

    //从服务器下载的一个资源的许可文件=>[ISVR]/sps/cacheXXXX.lic
    [Serializable]
    public class NetSrcLic {
        //资源的id
        public string sourceID;
        //资源的名称
        public string name;
        //第一次服务器激活的时间
        public DateTime firstTime;
        //该资源的授权到期时间
        public DateTime expireTime;

    }
}
