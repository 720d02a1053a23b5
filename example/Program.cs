// The engine's part for one run: starts the backend stand-in, builds the app object for the app type given and its
// start screen, signs in, downloads the organisation's data, runs the player loop, hands each typed line to the program and ends when standard input ends.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Echo;
using Echo.Backend;
using Echo.Networking;
using Echo.Platform.Systems;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Localization;

internal static class Program
{
    /// <summary>
    /// Returns 2 for an unknown app type, 1 when the connection check or sign-in fails, and 0 when
    /// standard input ends.
    /// </summary>
    private static int Main(string[] args)
    {
        string appName = args.Length > 0 ? args[0] : "explore";
        // Parses the name ignoring case, so "my_echo" gives MY_ECHO; UNKNOWN parses but is
        // refused.
        if (!Enum.TryParse(appName, true, out EchoAppType appType) || appType == EchoAppType.UNKNOWN)
        {
            Console.Error.WriteLine($"Unknown app type '{appName}'. Use one of: explore, guide, create, my_echo.");
            return 2;
        }

        EngineLoop.Reset();
        // When no key is set, a fresh one is used for this run: a GUID in "N" format, which is 32
        // hex digits without hyphens.
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ECHO_ENCRYPTION_KEY")))
        {
            Environment.SetEnvironmentVariable("ECHO_ENCRYPTION_KEY", Guid.NewGuid().ToString("N"));
        }

        // The seed both fills the backend and supplies the credentials used to sign in below.
        JObject seed = BackendServer.LoadSeed();
        using BackendServer backend = BackendServer.Start(seed);
        // Set before the app object exists, so the app's systems are created with the backend's
        // address available.
        Environment.SetEnvironmentVariable("ECHO_API_URL", backend.ApiUrl);

        var appObject = new GameObject("EchoApp");
        // Created inactive so _appType is set before EchoApp wakes; on activation the app builds
        // its systems, and one step later they can be listed.
        appObject.SetActive(false);
        EngineLoop.SetSerializedField(appObject.AddComponent<EchoApp>(), "_appType", appType);
        appObject.SetActive(true);
        EngineLoop.Step();
        string[] systems = appObject.GetComponentsInChildren<EchoSystem>().Select(s => s.GetType().Name).ToArray();
        Console.WriteLine($"{EchoApp.GetAppType()} app is running with its systems: {string.Join(", ", systems)}.");

        var start = new StartScreen();
        Console.WriteLine(start.Show());
        start.Manager.CheckConnection();
        // Waits for either connection event, for a quit, or for 10 seconds; Passed stays false on
        // a timeout, so the run ends with 1.
        EngineLoop.RunUntil(() => start.Passed || start.Failed || Application.HasQuit, 10f);
        Console.WriteLine(start.Show());
        if (!start.Passed) return 1;

        var authentication = EchoApp.GetSharedSystem<AuthenticationSystem>();
        var user = (JObject)seed["users"][0];
        authentication.Login((string)user["email"], (string)user["password"], result =>
            Console.WriteLine(result.success
                ? $"Signed in as {authentication.Credentials.User.FullName} of {authentication.currentUser.organization}."
                : $"Sign-in failed: {result.error}"));
        // A single step is the time sign-in has; if the user is not logged in afterwards, the run
        // ends with 1.
        EngineLoop.Step();
        if (!authentication.IsLoggedIn) return 1;

        ContentLoadOperation download = EchoApp.GetSharedSystem<ContentSystem>().DownloadOrganisationData(authentication.currentUser);
        download.OperationChanged += operation => Console.WriteLine($"[{operation}]");
        download.OperationStatusChanged += status => Console.WriteLine($"  {status} ({download.PercentageComplete:P0})");
        download.Failed += reason => Console.WriteLine($"Download failed: {reason}");
        download.Finished += () => Console.WriteLine("Organisation data downloaded.");
        download.Localize(new LocalizedStringTable("Content"));
        download.Start();
        // Steps until the download stops waiting, for at most 60 seconds.
        EngineLoop.RunUntil(() => !download.keepWaiting, 60f);

        ExploreScene scene = null;
        // Only CREATE, MY_ECHO and EXPLORE build a screen; for any other app type, each typed line
        // gets the "no screen" message.
        CreateScreen create = appType == EchoAppType.CREATE ? new CreateScreen() : null;
        if (create != null) Console.WriteLine(create.OpenLibrary());
        if (appType == EchoAppType.MY_ECHO) Console.WriteLine(new MyEchoScreen().LoadScenarioList());
        if (appType == EchoAppType.EXPLORE)
        {
            scene = EnterScenario();
            Console.WriteLine(scene.Character == null
                ? "No AI character came into the scenario."
                : $"You stand before {scene.Character.CharacterData.characterContent.name}. Type a question, or end the input to leave.");
        }

        // Console.ReadLine blocks, so a background thread queues the lines and marks the end of
        // input; IsCompleted turns true only after the queue is also emptied, and the background
        // flag keeps the thread from holding the process open.
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (!lines.IsCompleted)
        {
            // Waiting 15 ms at most for a line keeps the engine stepping while nothing is typed.
            if (lines.TryTake(out string line, 15))
            {
                if (create != null)
                {
                    Console.WriteLine(create.Type(line));
                }
                else if (scene?.Character == null)
                {
                    Console.WriteLine($"(no screen takes typed input here: '{line}')");
                }
                else
                {
                    // Counts the chat lines before sending, then waits until the character is in
                    // conversation and not busy, with at least two new lines; with 4 lines shown,
                    // it waits for 6 or more.
                    int shown = scene.ChatLines.Length;
                    scene.Type(line);
                    EngineLoop.RunUntil(() => scene.Character.State == Echo.AI.AICharacterState.IN_CONVERSATION && !scene.Character.IsBusy && scene.ChatLines.Length >= shown + 2, 60f);
                    // Drops rich-text tags before printing, so "<b>Hi</b>" prints as "Hi".
                    foreach (string chatLine in scene.ChatLines.Skip(shown)) Console.WriteLine(System.Text.RegularExpressions.Regex.Replace(chatLine, "<[^>]+>", ""));
                }
            }

            EngineLoop.Step();
        }

        // Destroy takes effect in the following step, so the app closes before the final time is
        // printed.
        UnityEngine.Object.Destroy(appObject);
        EngineLoop.Step();
        Console.WriteLine($"Input ended after {Time.time:F2} s; the app closed.");
        return 0;
    }

    /// <summary>
    /// Downloads the organisation's content, selects the first scenario in the lobby, loads its scenes through the
    /// loading screen and starts playing it, as the lobby and the screen that starts the scenario do.
    /// </summary>
    private static ExploreScene EnterScenario()
    {
        ContentLoadOperation content = EchoApp.GetSharedSystem<ContentSystem>().DownloadAddressableContent(EchoExplore.CurrentUser);
        content.OperationStatusChanged += status => Console.WriteLine($"  {status} ({content.PercentageComplete:P0})");
        content.Localize(new LocalizedStringTable("Content"));
        content.Start();
        EngineLoop.RunUntil(() => !content.keepWaiting, 60f);

        // Enters the lobby with the first loaded scenario selected, for an individual session.
        EchoExplore.state.ChangeState(ExploreState.LOADED_LOBBY);
        EchoExplore.scenario.SelectedScenario = EchoExplore.scenario.GetLoadedScenarios()[0];
        EchoExplore.state.SessionType = ExploreSessionType.INDIVIDUAL;
        // What the scenario's scenes hold, placed by the engine as each scene loads: the walkable floor of the model and the valve.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (loaded, _) =>
        {
            // The model's scene gets a 20 by 20 walkable area at the origin; any other scene that
            // loads gets the interactable "valve-01" at x = 0.5.
            if (loaded.name == EchoExplore.scenario.SelectedScenario.modelIdentifier) UnityEngine.AI.NavMesh.AddWalkableArea(Vector3.zero, new Vector2(20, 20));
            else EngineLoop.SetSerializedField(new GameObject("Valve") { transform = { position = new Vector3(0.5f, 0, 0) } }.AddComponent<Echo.Scenario.InteractableComponent>(), "_interactableIdentifier", "valve-01");
        };
        // Built before the loading screen starts, so the spawner, the chat panel and the player
        // exist when the scenario's scenes load.
        var scene = new ExploreScene(EchoExplore.aiChat);
        new GameObject("LoadingScreen").AddComponent<ContentSceneLoader>();
        EngineLoop.RunUntil(() => EchoExplore.CurrentState == ExploreState.FINISHED_LOADING_SCENARIO, 10f);
        Console.WriteLine($"Loaded the scenario {EchoExplore.multiplayer.SharedScenarioLoadInfo.scenarioTitle}.");
        // Playing starts only after the spawned character has finished initializing, and then the
        // method waits up to 5 seconds for its conversation.
        EngineLoop.RunUntil(() => scene.Character != null && !scene.Character.IsInitializing, 10f);
        EchoExplore.state.ChangeState(ExploreState.PLAYING_SCENARIO);
        EngineLoop.RunUntil(() => scene.Character?.State == Echo.AI.AICharacterState.IN_CONVERSATION, 5f);
        return scene;
    }
}
