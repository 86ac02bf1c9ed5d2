/*
 * Holds the bracketed marker strings that resource addresses carry. They are plain constants, so
 * the suffix or prefix test against a URL is done by whatever code reads them.
 */
namespace NorriVan
{
    /// <summary>
    /// 资源地址中的类型标记：url 以标记结尾（如 "X/Foo[struct]"）表示按操作系统分包的资源目录；
    /// [ISVR] 开头表示资源服务器根地址
    /// </summary>
    public static class SourceType_SP
    {
        public const string ISVR = "[ISVR]";
        public const string Struct = "[struct]";
        public const string Iani = "[iani]";
        public const string Sani = "[sani]";
        public const string Tfw = "[tfw]";
        public const string Gtf = "[gtf]";
        public const string Cuso = "[cuso]";
        public const string Cuss = "[cuss]";
        public const string Kmap = "[kmap]";
        public const string Cms = "[cms]";
        public const string Cab = "[cab]";
    }
}
