using System.Linq;
using Echo.AI;
using Echo.Platform.Systems;
using UnityEngine;
using Xunit;

namespace Echo.Tests
{
    public class AIConversationTests : EngineTest
    {
        /// <summary>A signed-in player in the loaded scenario, its AI character spawned and the scenario playing.</summary>
        private ExploreScene Play()
        {
            StartApp(EchoAppType.EXPLORE);
            UserInOrganization user = SignIn();
            Load(EchoApp.GetSharedSystem<ContentSystem>().DownloadOrganisationData(user));
            EchoExplore.scenario.SelectedScenario = EchoExplore.scenario.GetLoadedScenarios()[0];
            EchoExplore.state.SessionType = ExploreSessionType.INDIVIDUAL;
            var scene = new ExploreScene(EchoExplore.aiChat);
            EngineLoop.Step();
            EchoExplore.state.ChangeState(ExploreState.FINISHED_LOADING_SCENARIO);
            Assert.True(EngineLoop.RunUntil(() => scene.Character != null && !scene.Character.IsInitializing, 10f));
            EchoExplore.state.ChangeState(ExploreState.PLAYING_SCENARIO);
            return scene;
        }

        [Fact]
        public void A1_SpawnedCharacterIsSetUpWithAssistantVoiceAndChat()
        {
            ExploreScene scene = Play();
            AILocalCharacterComponent sam = scene.Character;

            Assert.Equal(new Vector3(0, 0, 2), sam.transform.position);
            Assert.Equal(("Sam", "voice-sam", "en"), (sam.SessionData.characterName, sam.SessionData.voiceId, sam.SessionData.language));
            Assert.True(sam.SessionData.IsValid());
            Assert.Contains("Your name is Sam.", sam.AssistantData.Instructions);
            Assert.Same(sam.HeadTransform, sam.LocalAudioSource.transform.parent);
            Assert.Single(EchoExplore.aiChat.MessageBoard.GetUsers(ChatUserType.AI), user => user.userName == "Sam");
            Assert.Equal(AICharacterState.IDLE, sam.State);
        }
    }
}
