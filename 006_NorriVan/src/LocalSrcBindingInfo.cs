/*
 * Plain data for a local binding: names, path, size, and an internal counter starting at zero.
 */
using UnityEngine;

namespace NorriVan
{
    public class LocalSrcBindingInfo
    {
        internal int localNum = 0;
        public string orgName;
        public string name;
        public string path;
        public int size;
    }
}
