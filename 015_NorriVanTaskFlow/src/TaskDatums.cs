/*
 * Enumerations for task data: value kinds, comparison operators, the transform or input attribute
 * a datum is read from, axes, and distribution kinds.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace NorriVan.TaskFlow
{
    public enum TaskDatumType
    {
        BoolDatum = 0,
        IntDatum,
        FloatDatum,
        StringDatum
    }


    public enum OperateForDrivingDatum
    {
        Greater,
        Less,
        GreaterOrEqual,
        LessOrEqual,
        Equal,
        NotEqual
    }

    public enum AttributeForDrivingDatum
    {
        LocalPosition_x,
        LocalPosition_y,
        LocalPosition_z,

        LocalRotation_x,
        LocalRotation_y,
        LocalRotation_z,

        pressTime,
        Text
    }
    public enum AxisType
    {
        X = 0,
        Y,
        Z
    }

    public enum DistributionType
    {
        Linear = 0, Exponential10, Logarrithmic
    }


}
