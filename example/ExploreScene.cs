// The Explore scenario scene as its scene file holds it: the event system, the chat panel, the AI
// root with the character spawner and its character prefab, the scenario data provider and the desktop player.
using System.Linq;
using Echo;
using Echo.AI;
using Echo.Shared.Player;
using Echo.VoiceChat;
using CrazyMinnow.SALSA;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;

public sealed class ExploreScene
{
    public ExploreScene(AIChatSystem chat, bool speechRecognizer = true)
    {
        new GameObject("EventSystem").AddComponent<EventSystem>();

        GameObject panel = Inactive("ChatViewer", null);
        CanvasGroup canvasGroup = panel.AddComponent<CanvasGroup>();
        canvasGroup.alpha = 0f;
        Input = Child("Input", panel.transform).AddComponent<TMP_InputField>();
        Input.placeholder = Child("Placeholder", Input.transform).AddComponent<TextMeshProUGUI>();
        ChatScroll = Child("Scroll", panel.transform).AddComponent<ScrollRect>();
        ChatScroll.content = (RectTransform)Child("Content", ChatScroll.transform).AddComponent<RectTransform>();
        var chatEntry = new GameObject("ChatEntry", typeof(TextMeshProUGUI));
        Viewer = panel.AddComponent<AIChatViewer>();
        Set(Viewer, "inputField", Input, "_canvasGroup", canvasGroup, "chatEntryObject", chatEntry, "chatScrollView", ChatScroll,
            "_messageBoard", chat.MessageBoard, "_chatInputHint", Text("Ask a question"), "_chatTypingMessage", Text("Typing..."),
            "_chatRecordingMessage", Text("Listening..."), "_chatResponseBusy", Text("Thinking..."));
        panel.SetActive(true);

        // Prefabs are kept under an inactive holder, so they are assets that do not run themselves.
        Transform prefabs = Inactive("Prefabs", null).transform;
        CharacterPrefab = NewCharacter<AILocalCharacterComponent, AILocalConversationBehaviour>("Character", prefabs);
        // The character of team sessions, taken over by the player who converses with it; the spawner loads it by its addressable key.
        NetworkedCharacterPrefab = NewCharacter<AIMultiplayerCharacterComponent, AIMultiplayerConversationBehaviour>("NetworkedCharacter", prefabs);
        NetworkedCharacterPrefab.GetComponent<PhotonView>().OwnershipTransfer = OwnershipOption.Takeover;
        NetworkedCharacterPrefab.gameObject.AddComponent<AIMultiplayerAudioSynchronizer>();
        // The local character acts on the interactables its replies name, walking over to point at them.
        CharacterPrefab.gameObject.AddComponent<NavMeshAgent>();
        CharacterPrefab.gameObject.AddComponent<AIActionBehaviour>();

        // The scenario's data for the objects in it, as an individual session plays it.
        new GameObject("ScenarioDataProvider") { tag = Echo.Shared.TaggedGameObjects.Provider.Tag }.AddComponent<ExploreScenarioDataProvider>();

        AIRoot = new GameObject("AI") { tag = Echo.Shared.TaggedGameObjects.AI.Tag };
        Transform spawnPoint = Child("SpawnPoint", AIRoot.transform).transform;
        spawnPoint.SetPositionAndRotation(new Vector3(0, 0, 2), Quaternion.Euler(0, 180, 0));
        Spawner = AIRoot.AddComponent<AICharacterSpawner>();
        Set(Spawner, "_characterPrefab", CharacterPrefab, "_networkedCharacterPrefabKey", NetworkedCharacterKey, "_spawnPoints", new[] { spawnPoint });

        PlayerObject = Inactive("Player", null);
        PlayerObject.tag = Echo.Shared.TaggedGameObjects.Player.Tag;
        Transform eyes = Child("Eyes", PlayerObject.transform).transform;
        eyes.localPosition = new Vector3(0, 1.6f, 0);
        if (speechRecognizer) PlayerObject.AddComponent<PlayerSpeechRecognizer>();
        Player = PlayerObject.AddComponent<PlayerConversationBehaviour>();
        RecordAction = new InputAction();
        Set(Player, "_messageBoard", chat.MessageBoard, "_eyesTransform", eyes, "_checkTransform", PlayerObject.transform, "_recordAction", RecordAction);

        // The desktop player: the camera at the eyes, the crosshair, the main menu (resume and close buttons) and the controller.
        Camera camera = eyes.gameObject.AddComponent<Camera>();
        camera.tag = "MainCamera";
        Crosshair = (RectTransform)Inactive("Crosshair", null).AddComponent<RectTransform>();
        GameObject menu = Inactive("MainMenu", null);
        Menu = menu.AddComponent<ExploreMainMenuPopup>();
        Set(Menu, "_confirmButton", Child("Resume", menu.transform).AddComponent<Button>(), "_cancelButton", Child("Close", menu.transform).AddComponent<Button>());
        var interaction = PlayerObject.AddComponent<DesktopPlayerInteractionDriver>();
        Set(interaction, "_camera", camera);
        var proxy = PlayerObject.AddComponent<StandalonePlayerProxy>();
        Set(proxy, "_head", eyes);
        Desktop = PlayerObject.AddComponent<DesktopPlayerController>();
        Set(Desktop, "_camera", camera, "_menuPopup", Menu, "_conversationBehaviour", Player, "_interactionDriver", interaction, "_interactionCrosshair", Crosshair,
            "_controls", DesktopPlayerControls.KEYBOARD_AND_MOUSE, "_options", new PlayerInputControlOptions { menuAction = new InputActionProperty(MenuAction = new InputAction()) },
            "_standaloneProxy", proxy);
        PlayerObject.SetActive(true);
    }

    public AIChatViewer Viewer { get; }

    public TMP_InputField Input { get; }

    public ScrollRect ChatScroll { get; }

    public GameObject AIRoot { get; }

    public AICharacterSpawner Spawner { get; }

    public const string NetworkedCharacterKey = "NetworkedCharacter";

    public AILocalCharacterComponent CharacterPrefab { get; }

    public AIMultiplayerCharacterComponent NetworkedCharacterPrefab { get; }

    public GameObject PlayerObject { get; }

    public PlayerConversationBehaviour Player { get; }

    /// <summary>The push-to-talk key.</summary>
    public InputAction RecordAction { get; }

    public DesktopPlayerController Desktop { get; }

    public ExploreMainMenuPopup Menu { get; }

    public RectTransform Crosshair { get; }

    /// <summary>The key that opens and closes the main menu.</summary>
    public InputAction MenuAction { get; }

    /// <summary>The spawned character the player is with, if any.</summary>
    public AILocalCharacterComponent Character => AIRoot.GetComponentInChildren<AILocalCharacterComponent>();

    /// <summary>The lines the chat panel shows.</summary>
    public string[] ChatLines => ChatScroll.content.GetComponentsInChildren<TMP_Text>().Select(line => line.text).ToArray();

    /// <summary>The user types a line and presses the send button.</summary>
    public void Type(string line)
    {
        Input.text = line;
        Viewer.OnTextInputSubmitButtonPressed();
    }

    private static TCharacter NewCharacter<TCharacter, TConversation>(string name, Transform prefabs)
        where TCharacter : AICharacterComponent where TConversation : AIConversationBehaviour
    {
        GameObject character = Child(name, prefabs);
        GameObject skin = Child("Skin", character.transform);
        skin.AddComponent<Animator>();
        skin.AddComponent<Eyes>().affinityPercentage = 0.5f;
        skin.AddComponent<Salsa>();
        GameObject voice = Child("Voice", character.transform);
        voice.AddComponent<AudioSource>();
        voice.AddComponent<SalsaCustomAudioProcessor>();
        Set(character.AddComponent<TCharacter>(), "_audioSource", voice.GetComponent<AudioSource>(), "_skin", skin);
        Set(character.AddComponent<TConversation>(), "_lateResponseText", Text("Let me think."), "_timeoutResponseText", Text("Sorry, I lost you."),
            "_interactionLimitReachedText", Text("We talked enough for today."), "_interactionWaitTimeText", Text("We can talk again in"));
        Set(character.AddComponent<AILocalAudioSynchronizer>(), "_settings", ScriptableObject.CreateInstance<AICharacterVoiceSettings>());
        return character.GetComponent<TCharacter>();
    }

    private static LocalizedString Text(string entry) => new LocalizedString("AI", entry);

    private static GameObject Inactive(string name, Transform parent)
    {
        GameObject go = Child(name, parent);
        go.SetActive(false);
        return go;
    }

    private static GameObject Child(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    private static void Set(object target, params object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2) EngineLoop.SetSerializedField(target, (string)fields[i], fields[i + 1]);
    }
}
