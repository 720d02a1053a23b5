/*
 * Checks how Sam carries out an action that a message carries as JSON between pipe characters:
 * pointing at, highlighting or explaining a named interactable. Each test builds a walkable area
 * and two interactables in PlayWithInteractables, starts play, then types or speaks a message. It
 * then runs the virtual loop until a condition holds, and the assertion fails if the time limit
 * passes first. Done is the shared end condition: Sam is no longer busy and the input field takes
 * text again.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Echo.AI;
using Echo.Networking;
using Echo.Scenario;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Echo.Tests
{
    public class AIActionTests : EngineTest
    {
        /// <summary>
        /// The animator flag of the point action; B1 waits for it to turn on and then off again.
        /// </summary>
        private static readonly int Point = Animator.StringToHash("Point");

        /// <summary>
        /// A conversation with Sam in an individual session, where he can act on the scenario's
        /// interactables: the valve, open to AI actions, and the lamp, closed to them.
        /// </summary>
        private (ExploreScene scene, InteractableComponent valve, InteractableComponent lamp) PlayWithInteractables()
        {
            // Gives Sam's NavMeshAgent ground to walk on, which the point action in B1 needs.
            NavMesh.AddWalkableArea(Vector3.zero, new Vector2(20, 20));
            // B1 names this object "valve" and B2 "Valve"; both messages are expected to reach it.
            InteractableComponent valve = NewInteractable("valve-01", new Vector3(0.5f, 0, 0));
            // "Warning lamp" in B2 refers to this object, the one closed to AI actions.
            InteractableComponent lamp = NewInteractable("lamp-01", new Vector3(-1, 0, 1));
            // Play runs only after both interactables exist, so the scene starts with them in
            // place.
            return (Play(), valve, lamp);
        }

        private static bool Done(ExploreScene scene) => !scene.Character.IsBusy && scene.Input.interactable;

        [Fact]
        public void B1_SamWalksBesideTheNamedInteractableAndPointsAtIt()
        {
            (ExploreScene scene, _, _) = PlayWithInteractables();
            AILocalCharacterComponent sam = scene.Character;
            Animator animator = sam.GetComponentInChildren<Animator>();

            // The action follows the spoken text, between pipe characters.
            scene.Type("It is there. |{\"action\":\"point\",\"objectName\":\"valve\"}|");

            Assert.True(EngineLoop.RunUntil(() => animator.GetBool(Point), 20f));
            // One unit from Sam's spawn (0,0,2) toward the valve (0.5,0,0): the difference
            // (0.5,0,-2) has length about 2.062 and normalizes to about (0.243,0,-0.970), so the
            // destination is about (0.243,0,1.030), within the 0.01 tolerance below.
            Vector3 beside = new Vector3(0, 0, 2) + (new Vector3(0.5f, 0, 0) - new Vector3(0, 0, 2)).normalized;
            Assert.True(Vector3.Distance(beside, sam.GetComponent<NavMeshAgent>().destination) < 0.01f);
            // The point has to end as well as begin, and the character must be free again
            // afterwards.
            Assert.True(EngineLoop.RunUntil(() => !animator.GetBool(Point) && Done(scene), 10f));
        }

        [Fact]
        public void B2_TheNamedInteractableGlowsForFourSeconds()
        {
            (ExploreScene scene, InteractableComponent valve, _) = PlayWithInteractables();

            scene.Type("Look. |{\"action\":\"highlight\",\"objectName\":\"Valve\"}|");

            Assert.True(EngineLoop.RunUntil(() => valve.GetComponent<Outline>() != null, 20f));
            Outline outline = valve.GetComponent<Outline>();
            // The glow uses the AI text colour, outlines the whole object and has width 5.
            Assert.Equal((AIChatSystem.DefaultAITextColor, Outline.Mode.OutlineAll, 5f), (outline.OutlineColor, outline.OutlineMode, outline.OutlineWidth));
            // After 3.5 s the outline must still be there, and it must be gone within one more
            // second. Its removal therefore falls between 3.5 and 4.5 s after it appeared.
            EngineLoop.RunFor(3.5f);
            Assert.NotNull(valve.GetComponent<Outline>());
            Assert.True(EngineLoop.RunUntil(() => valve.GetComponent<Outline>() == null, 1f));
        }

        [Fact]
        public void B2_ActionOnlyReplyAfterTheLateReactionEndsItsMessage()
        {
            (ExploreScene scene, InteractableComponent valve, _) = PlayWithInteractables();
            // The service answers six seconds late, which is the late reaction this test covers.
            OpenAI.OpenAIService.ResponseDelay = System.TimeSpan.FromSeconds(6);

            // A message that holds only an action and no spoken text.
            scene.Type("|{\"action\":\"highlight\",\"objectName\":\"Valve\"}|");

            Assert.True(EngineLoop.RunUntil(() => valve.GetComponent<Outline>() != null, 20f, realTime: true));
            ChatUser sam = EchoExplore.aiChat.MessageBoard.GetUsers(ChatUserType.AI)[0];
            // Sam must end up with three messages on the board and be free again.
            Assert.True(EngineLoop.RunUntil(() => EchoExplore.aiChat.MessageBoard.GetAIMessages(sam).Count == 3 && Done(scene), 20f, realTime: true));
        }

        [Fact]
        public void B2_InteractablesClosedToAIAreLeftAlone()
        {
            (ExploreScene scene, _, InteractableComponent lamp) = PlayWithInteractables();

            scene.Type("Look. |{\"action\":\"highlight\",\"objectName\":\"Warning lamp\"}|");

            Assert.True(EngineLoop.RunUntil(() => Done(scene), 20f));
            // Five more frames give a late outline time to appear before the check that there is
            // none.
            EngineLoop.Step(5);
            Assert.Null(lamp.GetComponent<Outline>());
        }

        [Fact]
        public void B3_SpokenExplanationReachesThePanelWhole()
        {
            (ExploreScene scene, _, _) = PlayWithInteractables();

            // The same explanation as in the next test, but spoken through the voice path instead
            // of typed.
            AIVoiceTests.Say(scene, "Let me explain. |{\"action\":\"explain\",\"objectName\":\"Valve\"}|");

            // If the wait fails, the message lists the panel's lines.
            Assert.True(EngineLoop.RunUntil(() => Done(scene) && scene.ChatLines.Length == 3, 60f), string.Join("\n", scene.ChatLines));
            // Rich-text tags are stripped before the compare, so the panel's last line must hold
            // the whole explanation.
            Assert.Equal("Sam: Explain what the Valve is and how it is used. A hand wheel that opens and shuts the water line.", Regex.Replace(scene.ChatLines.Last(), "<[^>]+>", ""));
        }

        [Fact]
        public void B3_SamExplainsTheNamedInteractableOnThePanel()
        {
            (ExploreScene scene, _, _) = PlayWithInteractables();

            scene.Type("Let me explain. |{\"action\":\"explain\",\"objectName\":\"Valve\"}|");

            const string explanation = "Sam: Explain what the Valve is and how it is used. A hand wheel that opens and shuts the water line.";
            Assert.True(EngineLoop.RunUntil(() => scene.ChatLines.Any(line => Regex.Replace(line, "<[^>]+>", "") == explanation), 60f),
                string.Join("\n", scene.ChatLines));
            Assert.True(EngineLoop.RunUntil(() => Done(scene), 30f));
        }

        [Fact]
        public void B3_ExplanationCutShortByTheServiceStillEnds()
        {
            (ExploreScene scene, _, _) = PlayWithInteractables();
            // The service reports the reply as cut off by length; the explanation must still end
            // and free Sam.
            OpenAI.OpenAIService.FinishReason = "length";

            scene.Type("Let me explain. |{\"action\":\"explain\",\"objectName\":\"Valve\"}|");

            Assert.True(EngineLoop.RunUntil(() => scene.ChatLines.Length == 3 && Done(scene), 60f), string.Join("\n", scene.ChatLines));
        }
    }
}
