/*
 * Holds one help page's id, name, url and sprite as plain fields.
 */
using UnityEngine;

namespace NorriVan
{
    public class HelpPageData
    {
        public string id;
        public string name;
        public string url;
        public Sprite pageSprite;
    }
}
