// 替身：代码用 using 引入、却不取用其中任何类型的命名空间（stand-in for the namespaces DG.DOTweenComponent and DOTween's
// DG.Tweening.Core.Enums, which the code imports without calling anything in them）
namespace DG.DOTweenComponent { internal static class NamespaceAnchor { } }
namespace DG.Tweening.Core.Enums { internal static class NamespaceAnchor { } }
