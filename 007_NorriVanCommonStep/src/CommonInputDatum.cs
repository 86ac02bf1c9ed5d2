/*
 * Declares plain enums for step configuration: properties and comparison operators for driving
 * data, distribution curves, axes, hold constraints, drag stages and input value types. No logic
 * lives here.
 */
namespace NorriVan.CommonStep
{
    public enum AttributeForDrivingDatum
    {
        LocalPosition_x, LocalPosition_y, LocalPosition_z,
        LocalRotation_x, LocalRotation_y, LocalRotation_z,
        pressTime, Text
    }

    public enum OperateForDrivingDatum
    {
        Greater, Less, GreaterOrEqual, LessOrEqual, Equal, NotEqual
    }
    public enum DistributionType
    {
        Linear, Exponential10, Logarrithmic
    }

    public enum HoldNormalAxis
    {
        X, Y, Z
    }

    public enum AxisType
    {
        X, Y, Z
    }

    public enum HoldConstraints
    {
        FreezeX,FreezeY,FreezeZ,FreezeXY,FreezeXZ,FreezeYZ
    }

    public enum DraggableStage
    {
        Initial, IsDragging, Done
    }

    public enum InputType
    {
        Text,Float,Int,Bool
    }
}
