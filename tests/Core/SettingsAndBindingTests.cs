// 工作 3、4：服务器地址的修改与保存、缓存与设置的清除；本地资源包的绑定、恢复与解绑
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using GeneralLicense.Utility;
using UnityEngine;
using Xunit;

namespace NorriVan.Tests.Core
{
    /// <summary>
    /// Tests for server-address settings, cache clearing and local-package binding. Each test waits
    /// for the asynchronous settings load first.
    /// </summary>
    public class SettingsAndBindingTests : CoreTest
    {
        [Fact]
        public void ChangeServerIPSavesTheRootsForTheNextStart()
        {
            Assert.True(Until(SettingsLoaded));
            List<string> fails = new List<string>();
            // An empty static port is rejected through the failure callback, and the static URL
            // root stays "".
            SystemSetting.Instance.ChangeServerIP("127.0.0.1", "127.0.0.1", "", "9801", fails.Add);
            Assert.Equal(new[] { "资源端口号不合法" }, fails);
            Assert.Equal("", SystemSetting.Instance.serverStaticUrlRoot);

            SystemSetting.Instance.ChangeServerIP(" 127.0.0.1", "127.0.0.1", "9800", "9801", fails.Add);
            Assert.Contains("<ServerStaticUrlRoot>http://127.0.0.1:9800/</ServerStaticUrlRoot>", File.ReadAllText(SettingFile));
            // After the restart the saved source IP and request port are read back.
            Restart();
            Assert.True(Until(SettingsLoaded));
            Assert.Equal("127.0.0.1", SystemSetting.Instance.serverSourceIP);
            Assert.Equal("9801", SystemSetting.serverRequestPort);
        }

        [Fact]
        public void ClearCacheAndResetCacheDeleteTheirFiles()
        {
            Assert.True(Until(SettingsLoaded));
            string cache = Path.Combine(persistentDir, "SrcCache");
            string url = "http://127.0.0.1:9800/a[struct]";
            // Cache files are named by the Hash128 of their URL. ClearCache(url) removes only that
            // file and leaves "other".
            File.WriteAllText(Path.Combine(cache, Hash128.Compute(url).ToString()), "x");
            File.WriteAllText(Path.Combine(cache, "other"), "y");
            SystemSetting.ClearCache(url);
            Assert.Equal(new[] { "other" }, Directory.GetFiles(cache).Select(Path.GetFileName));

            // ResetCache empties the cache and deletes the settings file. The next start writes
            // the settings file again.
            SystemSetting.ResetCache();
            Assert.Empty(Directory.GetFiles(cache));
            Assert.False(File.Exists(SettingFile));
            Restart();
            Assert.True(Until(SettingsLoaded));
            Assert.True(File.Exists(SettingFile));
        }

        [Fact]
        public void ABoundPackageIsRestoredAtTheNextStartAndDroppedWhenAltered()
        {
            Assert.True(Until(SettingsLoaded));
            // The binding keeps the package path relative to the package folder: "Pkg1.cuss".
            string zip = MakePackage("Pkg1", true);
            Assert.Equal("done", Bind(zip));
            Assert.Equal("Pkg1.cuss", Assert.Single(SystemSetting.Instance.localSrcBindingInfoList).path);

            Restart();
            LocalSrcBindingInfo info = Assert.Single(SystemSetting.Instance.localSrcBindingInfoList);
            Assert.True(SystemSetting.haveBindingLocalSrc);

            List<string> result = new List<string>();
            // Unbinding removes the package folder and clears the stored licence preference to "".
            SystemSetting.Instance.UnbindLocalSrc(info, () => result.Add("done"), result.Add);
            Assert.Equal(new[] { "done" }, result);
            Assert.False(Directory.Exists(Path.Combine(persistentDir, "Pkg1")));
            Assert.Equal("", PlayerPrefs.GetString("bindingLocalSrcLicense0"));

            Assert.Equal("done", Bind(zip));
            // Appending changes the .cuss size from the licensed 9 bytes. At the next start the
            // binding is dropped and its preference key deleted.
            File.AppendAllText(Path.Combine(persistentDir, "Pkg1", "Pkg1.cuss"), "more");
            Restart();
            Assert.Empty(SystemSetting.Instance.localSrcBindingInfoList);
            Assert.False(PlayerPrefs.HasKey("bindingLocalSrcLicense0"));
        }

        [Fact]
        public void BindingFailsWithoutALicenceWithABadOneAndWhenAllSlotsAreFull()
        {
            Assert.True(Until(SettingsLoaded));
            Assert.Equal("资源包证书不存在。", Bind(MakePackage("NoLic", null)));
            Assert.Equal("绑定资源的信息错误，请联系官方发布单机资源包", Bind(MakePackage("BadLic", false)));
            // bindingMaxCount packages bind successfully; one more is refused with a message that
            // names the limit.
            for (int i = 0; i < SystemSetting.bindingMaxCount; i++)
            {
                Assert.Equal("done", Bind(MakePackage("P" + i, true)));
            }
            Assert.Equal("超出可绑定的最大资源数【3】", Bind(MakePackage("P9", true)));
        }

        /// <summary>
        /// result stays null until either callback runs. If Until times out, null is returned.
        /// </summary>
        private string Bind(string zip)
        {
            string result = null;
            SystemSetting.Instance.BindLocalSrc(zip, () => result = "done", s => result = s);
            Until(() => result != null);
            return result;
        }

        /// <summary>
        /// 资源包：&lt;name&gt;.cuss 与 .bind 许可（以程序自身的 EncodeHelper 与密钥加密的 {orgName,name,path,size}）；
        /// licence：true 为相符的许可，false 为大小不符的许可，null 为没有许可
        /// </summary>
        private string MakePackage(string name, bool? licence)
        {
            string dir = Path.Combine(persistentDir, "make", name);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, name + ".cuss"), "<Prefab/>");
            if (licence != null)
            {
                // "<Prefab/>" is 9 characters, so a size of 9 matches the .cuss file and 10 does
                // not.
                string json = "{\"orgName\":\"org\",\"name\":\"" + name + "\",\"path\":\"" + name + ".cuss\",\"size\":" + (licence.Value ? 9 : 10) + "}";
                File.WriteAllText(Path.Combine(dir, name + ".bind"), EncodeHelper.AES(json, "BINDING_KEY_PLACEHOLDER"));
            }
            string zip = Path.Combine(persistentDir, "make", name + ".zip");
            // The zip holds the folder's contents, the .cuss file and, when present, its .bind
            // licence.
            ZipFile.CreateFromDirectory(dir, zip);
            return zip;
        }
    }
}
