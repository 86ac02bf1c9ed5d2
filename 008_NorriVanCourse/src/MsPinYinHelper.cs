/*
 * Replaces each Chinese character with a pinyin initial. It encodes the character as GB2312 and
 * finds where its two-byte code falls among the sorted range starts, whose 23 entries pair by
 * index with Letters.
 */
using System.Text;

namespace Security
{
    /// <summary>
    /// 汉字拼音首字母：按 GB2312 一级汉字（按拼音排序）的区位码区间查出首字母
    /// </summary>
    public static class MsPinYinHelper
    {
        // 各声母区间的起始区位码（高字节*256+低字节），依次对应 Letters 中的字母；一级汉字止于 55289
        private static readonly int[] AreaStarts = { 45217, 45253, 45761, 46318, 46826, 47010, 47297, 47614, 48119, 49062, 49324, 49896, 50371, 50614, 50622, 50906, 51387, 51446, 52218, 52698, 52980, 53689, 54481 };
        private const string Letters = "ABCDEFGHJKLMNOPQRSTWXYZ";
        private static Encoding gb2312;

        /// <summary>
        /// 字符串中每个汉字换成拼音首字母，其他字符原样保留；二级汉字等查不到的字去掉
        /// </summary>
        public static string FirstPinYin(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            if (gb2312 == null)
            {
                // The code pages provider is registered so that GB2312 can be fetched, and the
                // encoding is then cached in the static field.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                gb2312 = Encoding.GetEncoding("GB2312");
            }
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                if (c < 0x80) { sb.Append(c); continue; }
                byte[] b = gb2312.GetBytes(c.ToString());
                // A single byte means the character has no two-byte GB2312 code, so it is dropped.
                if (b.Length < 2) continue;
                int code = b[0] * 256 + b[1];
                if (code < AreaStarts[0] || code > 55289) continue;
                // Scans down to the last start that is not above code. It always stops by index 0,
                // because code has already passed the lower bound.
                int i = AreaStarts.Length - 1;
                while (code < AreaStarts[i]) i--;
                sb.Append(Letters[i]);
            }
            return sb.ToString();
        }
    }
}
