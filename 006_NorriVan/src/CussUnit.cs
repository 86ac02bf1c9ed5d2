/*
 * A serializable entry that holds a name, a URL, an optional extra parameter, and a thumbnail
 * given both as a URL and as a loaded texture.
 */
using UnityEngine;
using System.Net.NetworkInformation;

using UnityEngine.UI;
using SimpleJSON;
using System;

namespace NorriVan
{
    [System.Serializable]
    public class CussUnit
    {
        public string name;
        public string url;
        public string para;			// 为某些作品提供额外的参数，通常用作档案ID（如果不提供则用默认值）

        public string thumbnailUrl;
        public Texture2D thumbnail;
    }
}
