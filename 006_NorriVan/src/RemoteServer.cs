using UnityEngine;
using UnityEngine.UI;

namespace NorriVan
{
    public class RemoteServer
    {
        public string name;
        public string org;

        /// <summary>
        /// Source and request endpoints are separate string pairs; ports stay unparsed strings
        /// here.
        /// </summary>
        public string sourceIP;
        public string sourcePort;

        public string requestIP;
        public string requestPort;
    }
}
