using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.Tools
{
    /// <summary>
    /// Job 42: Time control: TimeManager, TimeManagerTester.
    /// </summary>
    public class TimeTests : ToolsTest
    {
        /// <summary>
        /// The tester's keys: two pauses (9) need two unpauses (0) and a third unpause is absorbed; a
        /// slow motion asked for while paused (minus, half speed for 2 s) counts its time only once the
        /// game runs; a second one (equals, a tenth) overlapping it wins while it lasts; normal speed comes
        /// back when both are over.
        /// </summary>
        [Fact]
        public void TesterKeysPauseAndSlowTime()
        {
            ToolsTest.Singletons();
            new GameObject("TimeManagerTester").AddComponent<TimeManagerTester>();

            ToolsTest.Press(KeyCode.Alpha9);
            ToolsTest.Press(KeyCode.Alpha9);
            ToolsTest.Press(KeyCode.Minus);
            ToolsTest.RunSeconds(3f);
            Assert.True(TimeManager.Instance.IsPaused);
            Assert.Equal(0f, Time.timeScale);

            ToolsTest.Press(KeyCode.Alpha0);
            Assert.Equal(0f, Time.timeScale);
            ToolsTest.Press(KeyCode.Alpha0);
            ToolsTest.Press(KeyCode.Alpha0);
            Assert.False(TimeManager.Instance.IsPaused);
            Assert.Equal(0.5f, Time.timeScale);

            ToolsTest.RunSeconds(1f);
            ToolsTest.Press(KeyCode.Equals);
            Assert.Equal(0.1f, Time.timeScale, 3);
            ToolsTest.RunSeconds(1f);
            Assert.Equal(0.1f, Time.timeScale, 3);
            ToolsTest.Press(KeyCode.Alpha9);
            Assert.Equal(0f, Time.timeScale);
            ToolsTest.Press(KeyCode.Alpha0);
            ToolsTest.RunSeconds(1f);
            Assert.Equal(1f, Time.timeScale);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A slow motion along a curve follows it over its duration (from a tenth to full speed and beyond,
        /// which is held to full speed); a missing curve is ignored.
        /// </summary>
        [Fact]
        public void CurvedSlowMotionFollowsItsCurve()
        {
            ToolsTest.Singletons();
            TimeManager.Instance.BeginSlowMo(null, 1f);
            TimeManager.Instance.BeginSlowMo(Curve.CreateCurve(new Keyframe(0f, 0.1f), new Keyframe(0.5f, 0.5f), new Keyframe(1f, 2f)), 2f);

            EngineLoop.RunFrame();
            Assert.InRange(Time.timeScale, 0.1f, 0.12f);
            ToolsTest.RunSeconds(1f);
            Assert.InRange(Time.timeScale, 0.49f, 0.55f);
            ToolsTest.RunSeconds(0.8f);
            Assert.Equal(1f, Time.timeScale);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
