// 013 简单动画（.sani / [sani]）：复写配置中的分段名，每段一个 Toggle；播放、暂停、重播、进度条，切换分段
using NorriVan.SimpleAni;
using StandIn;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using Xunit;

namespace NorriVan.Tests.Bundle
{
    public class SimpleAniTests : BundleTest
    {
        private const string Viewer = Cells + "/TFSimpleAniUICell/SimpleAniViewer";

        [Fact]
        public void SectionsGetTogglesAndPlayPauseResetAndSwitch()
        {
            // The director runs 4 s and does not start on awake; the config's num 0 and 1 give the
            // two sections their shown names, and the asserts below time them as 0 to 1 s and 1 to
            // 4 s.
            Open(Package("Gear", "sani", "<Prefab><GameObject name=\"Gear\">"
                + "<Component type=\"UnityEngine.Playables.PlayableDirector\"><Field name=\"m_Duration\" value=\"4\"/><Field name=\"playOnAwake\" value=\"false\"/></Component>"
                + "<Component type=\"NorriVan.SimpleAni.SimplePlayableDirectorBody\"><Field name=\"playableDirector\" ref=\"Gear\"/>"
                + "<Field name=\"aniSections\"><Item><Field name=\"aniStateName\" value=\"0-1\"/></Item><Item><Field name=\"aniStateName\" value=\"1-4\"/></Item></Field></Component>"
                + "<Component type=\"NorriVan.SimpleAni.SimpleAniSrc\"><Field name=\"aniBody\" ref=\"Gear\"/></Component></GameObject></Prefab>",
                "<simpleAniSrc><aniBody><aniSection num=\"0\" showName=\"啮合\"/><aniSection num=\"1\" showName=\"转动\"/></aniBody></simpleAniSrc>"));
            Until(() => Find(Viewer + "/Sections") != null && Labels(Viewer + "/Sections").Count == 2);
            Assert.Equal(new[] { "啮合", "转动" }, Labels(Viewer + "/Sections"));
            Toggle first = Labelled(Viewer + "/Sections", "啮合").GetComponent<Toggle>();
            Assert.True(first.isOn);
            SimpleAniSrc src = GameObject.Find("Gear(Clone)").GetComponent<SimpleAniSrc>();
            Slider slider = Find(Viewer + "/Slider").GetComponent<Slider>();

            // Half a second into the 1 s first section, the slider reads about 0.5, so it tracks
            // progress within the section rather than over the full 4 s.
            Engine.StepSeconds(0.5f);
            Assert.InRange(slider.value, 0.4f, 0.6f);
            Click(Viewer + "/PauseBtn");
            // Progress read right after pausing must be unchanged 0.3 s later.
            float paused = src.Progress;
            Engine.StepSeconds(0.3f);
            Assert.Equal(paused, src.Progress);
            Assert.True(Shown(Viewer + "/PlayBtn"));
            Click(Viewer + "/PlayBtn");
            // 0.5 + 0.7 = 1.2 s passes the section's 1 s end, so the slider is expected to stop at
            // exactly 1, with PlayBtn no longer interactable.
            Engine.StepSeconds(0.7f);
            Assert.Equal(1f, slider.value);
            Assert.False(Find(Viewer + "/PlayBtn").GetComponent<Button>().interactable);
            Click(Viewer + "/ResetBtn");
            // Reset takes effect without any frame being stepped.
            Assert.True(src.Progress < 0.1f);

            // 切换到第二段：导演从 1 s 起播放，进度按这一段的 3 s 计
            Press(Labelled(Viewer + "/Sections", "转动"));
            Assert.Equal(1.0, GameObject.Find("Gear(Clone)").GetComponent<PlayableDirector>().time, 1);
            Engine.StepSeconds(1.5f);
            // 1.5 s into the 3 s section gives progress 0.5, checked within 0.45 to 0.55.
            Assert.InRange(src.Progress, 0.45f, 0.55f);
        }
    }
}
