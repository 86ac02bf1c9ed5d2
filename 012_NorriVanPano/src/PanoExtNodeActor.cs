/*
 * On function-button down, after the base Actor handling, moves the player to the node that
 * ExtActorsManager assigned.
 */
using GeneralCtrller;
using NorriVan.Pano;
using UnityEngine;

namespace NorriVan.Pano
{
    public class PanoExtNodeActor : Actor
    {
        public PanoNode targetNode;

        public override void DoWnFuncBtnDn(Hand hand)
        {
            base.DoWnFuncBtnDn(hand);
            PanoSourcePlayer.Instance.InitializePanoNode(targetNode);
        }
    }
}
