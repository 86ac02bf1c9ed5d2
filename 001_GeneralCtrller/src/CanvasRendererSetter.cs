/*
 * Caches this GameObject's Canvas component in Awake, which runs before Start.
 */
using UnityEngine;

namespace GeneralCtrller
{
    public class CanvasRendererSetter : MonoBehaviour
    {
        Canvas canvas;
        void Awake()
        {
            // Stays null when the GameObject has no Canvas.
            canvas = gameObject.GetComponent<Canvas>();
        }

        void Start()
        {

        }
    }
}
