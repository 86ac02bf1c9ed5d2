namespace Wormhole
{
    /// <summary>Disp 显示驱动的轴，XYZ 为三轴同时</summary>
    public enum Axis { X, Y, Z, XZ, XY, YZ, XYZ }

    /// <summary>加力/力矩的单轴</summary>
    public enum AxisXYZ { X, Y, Z }

    /// <summary>CosyVoice 语音合成的音色，名字即发送给服务的 voice 参数</summary>
    public enum AliCosyVoice { Libai }
}
