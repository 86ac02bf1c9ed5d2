// 只被 using 引入、其中没有用到任何类型的命名空间（010、013 的文件引入它们）
namespace NorriVan.Player { }
namespace IETool { }
namespace UIFrame { }
namespace TFUtility { }
namespace DG.DOTweenComponent { }
