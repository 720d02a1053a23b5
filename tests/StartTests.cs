/*
 * Checks that an app object registers the systems of its app type while it lives and that
 * destroying it clears them again.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Echo.Tests
{
    public class StartTests : EngineTest
    {
        [Fact]
        public void F1_AppObjectComesUpWithTheSystemsOfItsAppType()
        {
            Assert.Equal(EchoAppType.UNKNOWN, EchoApp.GetAppType());

            GameObject app = StartApp(EchoAppType.EXPLORE);
            // One step after start.
            EngineLoop.Step();

            Assert.Equal(EchoAppType.EXPLORE, EchoApp.GetAppType());
            Assert.Contains(typeof(InteractableSystem), app.GetComponentsInChildren<EchoSystem>().Select(s => s.GetType()));
            // Asking for the base EchoSystem yields the CacheSystem.
            Assert.IsType<CacheSystem>(EchoApp.GetSharedSystem<EchoSystem>());
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1f), EchoApp.GetSharedSystem<ColorPresetSystem>().GetPresetColor(ColorPresetSystem.ColorTypes.GenericGrey));

            // After destroy and one step, the type is back to UNKNOWN and the lookup with false
            // returns null.
            Object.Destroy(app);
            EngineLoop.Step();
            Assert.Equal(EchoAppType.UNKNOWN, EchoApp.GetAppType());
            Assert.Null(EchoApp.GetSharedSystem<CacheSystem>(false));
        }

        [Fact]
        public void F1_EachAppTypeGetsOnlyItsOwnSystems()
        {
            StartApp(EchoAppType.MY_ECHO);

            Assert.NotNull(EchoApp.GetSharedSystem<AuthenticationSystem>());
            Assert.Null(EchoApp.GetSharedSystem<InteractableSystem>(false));
        }
    }
}
