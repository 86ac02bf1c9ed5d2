// 005 编辑插件的授权：授权主机回答之前（编辑器刚载入脚本时）即是未授权，判断编辑权限得到拒绝而不出错；主机拒绝后仍未授权
using System;
using System.Reflection;
using System.Runtime.Loader;
using ISVREditor_Utility;
using Xunit;

namespace NorriVan.Tests.Editor
{
    public class AuthorizationStartTests : EditorTest
    {
        [Fact]
        public void JudgeVerifyRefusesBeforeAndAfterTheHostAnswers()
        {
            // 编辑器重新载入脚本：程序集的新副本里静态值都是初值（本进程里的 AuthorizationManager 可能已被别的测试初始化）
            Assembly fresh = new AssemblyLoadContext("reload").LoadFromAssemblyPath(typeof(SourceTypeManager).Assembly.Location);
            fresh.GetType(typeof(AuthorizationNetwork).FullName).GetField("serverPort").SetValue(null, licence.port);
            Func<bool> judgeVerify = fresh.GetType(typeof(SourceTypeManager).FullName).GetMethod("JudgeVerify").CreateDelegate<Func<bool>>();
            // Refusals may already be logged from setup, so their count is taken first and the
            // wait below looks for a new one.
            int refused = logs.FindAll(l => l.StartsWith("ImageSpace编辑插件未授权")).Count;
            // The first call comes before the host has answered and must return false without
            // throwing.
            Assert.False(judgeVerify());
            Until(() => logs.FindAll(l => l.StartsWith("ImageSpace编辑插件未授权")).Count > refused);
            // The host's refusal has been logged by now, and the answer is still false.
            Assert.False(judgeVerify());
        }
    }
}
