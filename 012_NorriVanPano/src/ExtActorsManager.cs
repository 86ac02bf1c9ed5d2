/*
 * Spawns the clickable hotspots of one pano node under prefabsParent, and shows, hides or removes
 * them as a group. InitializePanoActors first clears the previous node's hotspots. It then builds
 * one event hotspot per ExtActor and one link hotspot per ExtPanoNode, each aimed by its rotation
 * offsets. Event hotspots receive their event lists, and link hotspots receive target nodes looked
 * up through PanoUtility.
 */
using GeneralCtrller;
using NorriVan.Pano;
using UnityEngine;

namespace NorriVan.Pano
{
    public class ExtActorsManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the most recently awakened manager is the one other code reaches.
        /// </summary>
        public static ExtActorsManager Instance;
        protected PanoSrc panoSrc;
        public Transform extActorPrefab;
        public Transform extNodePrefab;
        public Transform prefabsParent;



        private void Awake()
        {
            if (Instance != null)
                Instance = null;
            Instance = this;
        }

        public void InitializePanoActors(PanoNode pn)
        {
            ClearAllExtActors();
            // Read before any link hotspot is built, since InitializeExtPanoNode resolves target
            // ids against it.
            panoSrc = PanoSourcePlayer.Instance.curPanoSrc;

            for (int i = 0,k= pn.extActors.Count; i<k; i++)
            {
                InitializeExtActor(pn.extActors[i]);
            }
            for (int i = 0, k = pn.extPanoNodes.Count; i < k; i++)
            {
                InitializeExtPanoNode(pn.extPanoNodes[i]);
            }
        }

        private void InitializeExtActor(ExtActor extActor)
        {
            Transform target = Instantiate(extActorPrefab, prefabsParent);
            target.localEulerAngles = new Vector3(extActor.rotOffsetX, extActor.rotOffsetY, 0);
            // TransformPoint uses the rotation just set, so the hotspot moves 15 units, times its
            // own scale, along its rotated forward axis from where it spawned.
            target.position = target.TransformPoint(new Vector3(0, 0, 15));
            PanoExtEventActor pea = target.GetComponent<PanoExtEventActor>();
            if (pea == null)
            {
                pea = target.gameObject.AddComponent<PanoExtEventActor>();
            }
            pea.targetEvents = extActor.targetEvents;
        }
        private void InitializeExtPanoNode(ExtPanoNode extPN)
        {
            Transform target = Instantiate(extNodePrefab, prefabsParent);
            // Destroy from ClearAllExtActors takes effect only at frame end, so childCount still
            // counts hotspots removed in the same frame: with 3 old children, the first new one is
            // named 4.
            target.name = prefabsParent.childCount.ToString();
            target.localEulerAngles = new Vector3(extPN.rotOffsetX, extPN.rotOffsetY, 0);
            target.position = target.TransformPoint(new Vector3(0, 0, 15));
            PanoExtNodeActor pea = target.GetComponent<PanoExtNodeActor>();
            if (pea == null)
            {
                pea = target.gameObject.AddComponent<PanoExtNodeActor>();
            }
            // panoSrc is the player's current tour, from which GetNode builds the lookup if it is
            // empty; unknown ids give a null target.
            pea.targetNode = PanoUtility.GetNode(panoSrc, extPN.targetNodeID);
        }

        public void HideAllExtActors()
        {
            Debug.Log("隐藏所有扩展交互体");
            // Deactivating the shared parent hides every hotspot at once but keeps them, so
            // ShowAllExtActors can bring them back.
            prefabsParent.gameObject.SetActive(false);
        }

        public void ShowAllExtActors()
        {
            Debug.Log("显示所有扩展交互体");
            prefabsParent.gameObject.SetActive(true);
        }

        public void ClearAllExtActors()
        {
            for (int i = prefabsParent.childCount-1; i >=0; i--)
            {
                Destroy(prefabsParent.GetChild(i).gameObject);
            }
        }
    }
}
