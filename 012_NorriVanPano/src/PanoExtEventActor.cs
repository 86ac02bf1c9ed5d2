/*
 * Hotspot that runs each of its configured events, in array order, when its function button goes
 * down. Each event is sent to a delegate exposed by PanoSourcePlayer.Instance. Path parameters are
 * first resolved against the loaded source with PanoUtility.GetFullPath. A missing delegate or a
 * missing event list is reported as a tip through TipsWinManager. Event types without a case here
 * are skipped.
 */
using GeneralCtrller;
using System.Collections.Generic;
using NorriVan.Pano;
using UnityEngine;

namespace NorriVan.Pano
{
    public class PanoExtEventActor : Actor
    {
        /// <summary>
        /// Filled by ExtActorsManager from the node's ExtActor data.
        /// </summary>
        public PanoExtEvent[] targetEvents;
        public override void DoWnFuncBtnDn(Hand hand)
        {
            // The base Actor handling runs before the events.
            base.DoWnFuncBtnDn(hand);

            if (targetEvents != null)
            {
                // The events run one after another, and a tip shown for one event does not stop
                // the rest.
                for (int i = 0, k = targetEvents.Length; i < k; i++)
                {
                    switch (targetEvents[i].eventType)
                    {
                        case PanoExtEventType.ShowIntro:
                            if (PanoSourcePlayer.Instance.showIntroAction != null)
                            {
                                // A leading @ is kept as a marker: @intro/a.intro becomes @
                                // followed by the full path of intro/a.intro; any other parameter
                                // is passed unchanged.
                                if (targetEvents[i].eventPara.StartsWith("@"))
                                {
                                    PanoSourcePlayer.Instance.showIntroAction("@" + PanoUtility.GetFullPath(targetEvents[i].eventPara.Remove(0, 1)));
                                }
                                else
                                {
                                    PanoSourcePlayer.Instance.showIntroAction(targetEvents[i].eventPara);
                                }
                            }
                            else
                            {
                                TipsWinManager.Instance.ShowTips("showIntroAction is null");
                            }
                            break;
                        case PanoExtEventType.OpenISVRSrc:
                            if (PanoSourcePlayer.Instance.openISVRSrcAction != null)
                            {
                                // The parameter is resolved to a full path before the delegate
                                // receives it.
                                PanoSourcePlayer.Instance.openISVRSrcAction(PanoUtility.GetFullPath(targetEvents[i].eventPara));
                            }
                            else
                            {
                                TipsWinManager.Instance.ShowTips("openBuffSrcAction is null");
                            }
                            break;
                        case PanoExtEventType.ShowCommonMissionSrcStep:
                            if (PanoSourcePlayer.Instance.showCommonStepTriggerAction != null)
                            {
                                // This parameter is passed through as it is, with no path
                                // resolution.
                                PanoSourcePlayer.Instance.showCommonStepTriggerAction(targetEvents[i].eventPara);
                            }
                            else
                            {
                                TipsWinManager.Instance.ShowTips("showCommonTriggerAction is null");
                            }
                            break;

                        case PanoExtEventType.ShowABModelInFront:
                            if (PanoSourcePlayer.Instance.showABModelInFrontAction != null)
                            {
                                PanoSourcePlayer.Instance.showABModelInFrontAction(PanoUtility.GetFullPath(targetEvents[i].eventPara));
                            }
                            else
                            {
                                TipsWinManager.Instance.ShowTips("openIsolateSrcAction is null");
                            }
                            break;

                        case PanoExtEventType.ShowABModelAtPos:
                            if (PanoSourcePlayer.Instance.showABModelAtPosAction != null)
                            {
                                // Unlike ShowABModelInFront, this also passes the hotspot's own
                                // transform to the delegate.
                                PanoSourcePlayer.Instance.showABModelAtPosAction(PanoUtility.GetFullPath(targetEvents[i].eventPara), transform);
                            }
                            else
                            {
                                TipsWinManager.Instance.ShowTips("openIsolateSrcAction is null");
                            }
                            break;
                    }
                }
            }
            else
            {
                TipsWinManager.Instance.ShowTips("未指定目标事件，targetEvents is null");
            }


        }
    }
}
