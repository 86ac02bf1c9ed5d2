/*
 * Turns objects into UTF-8 JSON bytes and back.
 */
using System.Text.Json;

namespace GeneralLicense.Utility
{
    /// <summary>
    /// 记录的序列化（.NET 已无 BinaryFormatter，改用 System.Text.Json 的 UTF-8 字节，按公共属性）
    /// </summary>
    public static class SerializeHelper
    {
        public static byte[] SerializeToBinary(object obj)
        {
            // obj.GetType() serializes the properties of the runtime type, not just those of
            // object. A null obj throws here.
            return JsonSerializer.SerializeToUtf8Bytes(obj, obj.GetType());
        }

        public static object DeserializeWithBinary<T>(byte[] data)
        {
            return JsonSerializer.Deserialize<T>(data);
        }
    }
}
