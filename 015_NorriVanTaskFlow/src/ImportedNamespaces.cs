// 只被 using 引入、其中没有用到任何类型的命名空间（TFUIStep、TF3DChoosingStep 引入它）
namespace GeneralRichText { }
