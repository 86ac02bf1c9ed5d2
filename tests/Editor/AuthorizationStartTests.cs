// 005 编辑插件的授权：授权主机回答之前（编辑器刚载入脚本时）即是未授权，判断编辑权限得到拒绝而不出错；主机拒绝后仍未授权
using ISVREditor_Utility;
using Xunit;

namespace NorriVan.Tests.Editor
{
    public class AuthorizationStartTests : EditorTest
    {
        [Fact]
        public void JudgeVerifyRefusesBeforeAndAfterTheHostAnswers()
        {
            int refused = logs.FindAll(l => l.StartsWith("ImageSpace编辑插件未授权")).Count;
            // 编辑器重新载入脚本：静态值回到初值，[InitializeOnLoad] 的静态构造再向授权主机申请
            typeof(AuthorizationManager).TypeInitializer.Invoke(null, null);
            Assert.False(SourceTypeManager.JudgeVerify());
            Until(() => logs.FindAll(l => l.StartsWith("ImageSpace编辑插件未授权")).Count > refused);
            Assert.False(SourceTypeManager.JudgeVerify());
        }
    }
}
