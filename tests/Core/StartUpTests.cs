// 工作 1、2、8：启动时的系统设置加载、启动参数、帮助页与远程服务器列表
using System;
using System.IO;
using NorriVanPlayer;
using StandIn;
using UnityEngine;
using Xunit;

namespace NorriVan.Tests.Core
{
    public class StartUpTests : CoreTest
    {
        [Fact]
        public void SettingsAreCopiedOnceAndTheSecondStartUsesThePersistentCopy()
        {
            // Until returns whether its condition came true, so each wait is also an assertion
            // that startup reached that state.
            Assert.True(Until(SettingsLoaded));
            Assert.True(SystemSetting.copiedToPersistent);
            Assert.True(SystemSetting.Instance.loaded);
            Assert.Equal("2.3.230901", SystemSetting.about_version);
            Assert.Equal("NorriVan", SystemSetting.about_platformName);
            // The first start copies the settings into the persistent folder, so SettingFile
            // exists after it.
            Assert.True(File.Exists(SettingFile));
            Assert.True(Until(() => SystemSetting.helpPagesLoaded));

            // Only the persistent copy is edited before the restart, so reading "Changed"
            // afterwards shows that the second start read that copy and did not copy the settings
            // over it again.
            File.WriteAllText(SettingFile, File.ReadAllText(SettingFile).Replace("<Name>NorriVan</Name>", "<Name>Changed</Name>"));
            Restart();
            Assert.True(Until(SettingsLoaded));
            Assert.Equal("Changed", SystemSetting.about_platformName);
        }

        [Fact]
        public void AFailedCopyWritesNoPersistentFileAndTakesTheErrorPath()
        {
            // This folder is never created, so the settings copy has no source file to read.
            string emptyStreaming = Path.Combine(persistentDir, "NoStreamingAssets");
            string persistent2 = Path.Combine(persistentDir, "second");
            // The engine is reset and the scene is rebuilt on a new persistent folder, so no copy
            // from an earlier start is present.
            Engine.Reset();
            StartScene.Build(persistent2);
            Engine.SetFolders(StartScene.DataPath, emptyStreaming, persistent2);

            Assert.True(Until(SettingsLoaded));
            // SettingsLoaded still became true even though no file was written and no local XML
            // document was kept, so loading ends on the error path instead of waiting forever.
            Assert.False(File.Exists(Path.Combine(persistent2, "SystemSetting", "SystemSetting.cff")));
            Assert.Null(SystemSetting.LocalSystemSettingXmlDoc);
        }

        [Fact]
        public void StartingConfigReplacesTheArgumentUnlessCommentedOut()
        {
            string config = Path.Combine(StartScene.DataPath, "StartingConfig.txt");
            try
            {
                // The expected Args lacks both the leading "?" and the trailing newline, so both
                // are stripped from the file's text.
                File.WriteAllText(config, "?ext=isvr&src=12\n");
                Restart();
                Assert.Equal("ext=isvr&src=12", SystemSetting.Args);

                // A line starting with "//" counts as commented out, so Args falls back to
                // something without src=12.
                File.WriteAllText(config, "//ext=isvr&src=12");
                Restart();
                Assert.DoesNotContain("src=12", SystemSetting.Args);
            }
            finally
            {
                // The file is removed in finally so that later tests sharing the data folder never
                // start with it.
                File.Delete(config);
            }
        }

        [Fact]
        public void HelpPagesAndServerListLoadFromTheFilesTheSettingsName()
        {
            string png = Path.Combine(persistentDir, "help1.png");
            // The image is 4 by 2, so the width of 4 checked below shows the sprite was built from
            // this file.
            File.WriteAllBytes(png, new Texture2D(4, 2).EncodeToPNG());
            string list = Path.Combine(persistentDir, "ServerList.lib");
            // sourceIP has a leading space and the expected value has none, so the list loader
            // trims the address.
            File.WriteAllText(list, "<root><server org=\"A\" name=\"Local\" sourceIP=\" 127.0.0.1\" sourcePort=\"9800\" requestIP=\"127.0.0.1\" requestPort=\"9801\"/></root>");
            // The second help entry points at a file that is never written; Assert.Single below
            // shows that such a page is left out, not added empty.
            WriteSettings("<Help id=\"1\" name=\"one\" url=\"" + png + "\"/><Help id=\"2\" name=\"missing\" url=\"" + png + ".none\"/>", list);

            Restart();
            Assert.True(Until(() => SystemSetting.helpPagesLoaded && SystemSetting.remoteServers.Count > 0));
            HelpPageData page = Assert.Single(SystemSetting.helpPages);
            Assert.Equal("one", page.name);
            Assert.Equal(4, page.pageSprite.texture.width);
            Assert.Equal("127.0.0.1", SystemSetting.remoteServers[0].sourceIP);
        }

        [Fact]
        public void AnUnreachableServerListTakesTheErrorPath()
        {
            WriteSettings("", "http://127.0.0.1:1/ServerList.lib");
            Restart();
            Assert.True(Until(SettingsLoaded));
            // The condition never holds, so Until runs to its limit of 100 and gives the failing
            // request time to finish before the checks.
            Until(() => false, 100);
            Assert.Empty(SystemSetting.remoteServers);
            // The help pages still count as loaded after the server list failed, so the error path
            // does not block them.
            Assert.True(SystemSetting.helpPagesLoaded);
        }

        /// <summary>
        /// Builds the smallest settings document with every About field, puts the given Help
        /// elements inside Helps and the list location inside ServerList, and creates the folder
        /// first in case it is missing.
        /// </summary>
        private void WriteSettings(string helps, string serverList)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingFile));
            File.WriteAllText(SettingFile, "<Root><System><About><Version>1</Version><Name>n</Name><Authorize/><Website/><WeChat/><Copyright/></About>"
                + "<Helps>" + helps + "</Helps></System><ServerList>" + serverList + "</ServerList></Root>");
        }
    }
}
