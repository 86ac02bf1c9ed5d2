/*
 * Names the three states a tool can be in: at its original pose, destroyed, or held in hand.
 */
namespace NorriVan.CommonStep
{
    public enum CommonToolStatus
    {
        OriPose, Destroy, InHand
    }
}
