using UnityEngine;
using Xunit;

namespace Echo.Tests
{
    public class StartTests : EngineTest
    {
        [Fact]
        public void F1_AppObjectComesUpForItsAppTypeAndTheLoopRuns()
        {
            Assert.Equal(EchoAppType.UNKNOWN, EchoApp.GetAppType());

            GameObject appObject = NewObject("EchoApp");
            Add<EchoApp>(appObject, "_appType", EchoAppType.EXPLORE);
            appObject.SetActive(true);
            EngineLoop.Step();

            Assert.Equal(EchoAppType.EXPLORE, EchoApp.GetAppType());
            Assert.NotNull(appObject.transform.Find("Systems"));
            Assert.Null(EchoApp.GetSharedSystem<EchoSystem>(false));

            Object.Destroy(appObject);
            EngineLoop.Step();
            Assert.Equal(EchoAppType.UNKNOWN, EchoApp.GetAppType());
        }
    }
}
