/*
 * Does the engine's part for the scripts in a console: builds the scene, runs the frames at about
 * 60 a second, and carries out the player's typed lines between frames, each once the one before
 * it is done. No game logic of its own.
 *   host NAME [PORT]    start the server and play on it
 *   join NAME [PORT]    join the address set on NetworkManager
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public static class Example
    {
        /// <summary>
        /// Seconds per frame, about 0.0167: both the step handed to Engine.Step and the wall-clock
        /// pace of the loop.
        /// </summary>
        private const float FrameSeconds = 1f / 60f;

        /// <summary>
        /// Parentless objects from Make, woken in creation order at the end of BuildScene; cleared
        /// for each build so a rebuild does not wake old ones again.
        /// </summary>
        private static readonly List<GameObject> _scene = new();
        /// <summary>
        /// Time.time until which Main takes no new line; hold, press, click and wait set it to now
        /// plus their seconds.
        /// </summary>
        private static float _busyUntil;
        private static KeyCode _held;

        public static void Main(string[] args)
        {
            // Mode, username, optional port: "join Bob" joins on 7777, "host Ann 9000" hosts on
            // 9000. Fewer than two arguments throws at args[1].
            var network = BuildScene(args[1], args.Length > 2 ? ushort.Parse(args[2]) : (ushort)7777);
            // Any first word but exactly "host" joins. BuildScene has woken the scene by now, so
            // NetworkManager's Awake has already made Server and Client.
            if (args[0] == "host") network.StartHost(); else network.JoinGame();

            var lines = new BlockingCollection<string>();
            // ReadLine blocks, so a background thread fills the queue; CompleteAdding marks the
            // end of input, and IsBackground lets the process exit while this thread still waits.
            new Thread(() =>
            {
                string line;
                while ((line = System.Console.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (long frame = 1; ; frame++)
            {
                if (Time.time >= _busyUntil)
                {
                    Input.SetKey(_held, false);
                    // TryTake does not wait. A taken line ends the loop only when Run returns
                    // false; with no line, the loop ends only once input has ended and the queue
                    // is empty, and otherwise the frame runs idle.
                    if (lines.TryTake(out var line) ? !Run(line) : lines.IsCompleted) break;
                }
                Engine.Step(FrameSeconds);
                // Frame 3 is due at 50 ms, so with 42 ms elapsed the loop sleeps 8. When behind,
                // it does not sleep, and frames run back to back until caught up.
                long ahead = (long)(frame * FrameSeconds * 1000) - clock.ElapsedMilliseconds;
                if (ahead > 0) Thread.Sleep((int)ahead);
            }
            Engine.Clear();
        }

        /// <summary>
        /// Carries out one typed line: hold KEY SECONDS, press KEY, click, wait SECONDS, menu TEXT,
        /// screen or quit. False when it is time to leave.
        /// </summary>
        public static bool Run(string line)
        {
            // Splits once: "hold W 2" gives "hold" and "W 2". Commands match case-sensitively; an
            // empty line gives "" and reaches the warning.
            var words = line.Trim().Split(' ', 2);
            string rest = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "hold":
                    var parts = rest.Split(' ');
                    // Key names ignore case, and seconds parse with a dot in any culture. An
                    // unknown key or missing seconds throws, and nothing on the way up through
                    // Main catches it.
                    Hold(System.Enum.Parse<KeyCode>(parts[0], true), float.Parse(parts[1], CultureInfo.InvariantCulture));
                    break;
                case "press":
                    // Zero seconds makes _busyUntil now, so the key is down for the one
                    // Engine.Step that follows, and Main releases it at the next check.
                    Hold(System.Enum.Parse<KeyCode>(rest, true), 0f);
                    break;
                case "click":
                    Hold(KeyCode.Mouse0, 0f);
                    break;
                case "wait":
                    _busyUntil = Time.time + float.Parse(rest, CultureInfo.InvariantCulture);
                    break;
                // Invokes, with no arguments, every method on every found MonoBehaviour whose
                // ContextMenu text equals the rest exactly; no match does nothing and logs
                // nothing.
                case "menu":
                    // As the editor runs a [ContextMenu] item on the component that has it.
                    foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>())
                        foreach (var method in behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                            if (method.GetCustomAttribute<ContextMenuAttribute>()?.menuItem == rest)
                                method.Invoke(behaviour, null);
                    break;
                case "screen":
                    foreach (var t in Object.FindObjectsOfType<Transform>())
                        System.Console.WriteLine($"  {t.name} at {t.position}");
                    foreach (var text in Object.FindObjectsOfType<Text>())
                        System.Console.WriteLine($"  text: {text.text}");
                    foreach (var text in Object.FindObjectsOfType<TextMeshProUGUI>())
                        System.Console.WriteLine($"  text: {text.text}");
                    break;
                case "quit":
                    return false;
                default:
                    Debug.LogWarning($"[Example] Unknown line: {line}");
                    break;
            }
            return true;
        }

        /// <summary>
        /// The release happens in Main, not here; because Main releases the old key before running
        /// a new line, these commands hold at most one key down.
        /// </summary>
        private static void Hold(KeyCode key, float seconds)
        {
            Input.SetKey(key, true);
            _held = key;
            _busyUntil = Time.time + seconds;
        }

        /// <summary>
        /// Builds the scene as loading it would: the prefab templates asleep under an inactive root,
        /// then the scene objects, each with its settings, woken in the order a scene file lists them.
        /// </summary>
        public static NetworkManager BuildScene(string username, ushort port)
        {
            _scene.Clear();
            // Made without Make, so it is never in _scene and stays inactive after the final wake;
            // the templates under it stay asleep, while clones that Instantiate makes from them
            // start active.
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);

            var serverPlayer = Make("ServerPlayer", prefabs, default, typeof(ServerPlayer), typeof(ServerPlayerCoins), typeof(SphereCollider));
            serverPlayer.tag = "Player";
            var localPlayer = PlayerPrefab("LocalPlayer", prefabs);
            var view = Make("Camera", localPlayer, new Vector3(0f, 0.5f, 0f), typeof(Camera), typeof(RaycastInteractor));
            view.tag = "MainCamera";
            view.GetComponent<RaycastInteractor>().rayOrigin = view.transform;
            var coinsUI = localPlayer.AddComponent<ClientLocalCoinsUI>();
            Set(coinsUI, "coinText", Make("CoinsText", localPlayer, default, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
            Set(coinsUI, "followTarget", localPlayer.transform);
            var otherPlayer = PlayerPrefab("OtherPlayer", prefabs);

            var coin = Make("Coin", prefabs, default, typeof(SphereCollider), typeof(SpawnedInteractable));
            coin.GetComponent<SphereCollider>().isTrigger = true;
            coin.GetComponent<SpawnedInteractable>().OnEntered.AddListener(c => Debug.Log($"[Example] {c.name} touched a coin"));
            coin.GetComponent<SpawnedInteractable>().OnExited.AddListener(c => Debug.Log($"[Example] {c.name} left a coin"));
            var chest = Make("Chest", prefabs, default, typeof(SphereCollider), typeof(Interactable));
            chest.GetComponent<SphereCollider>().radius = 1f;
            chest.GetComponent<Interactable>().displayName = "Chest";
            var registry = ScriptableObject.CreateInstance<NetworkSpawnRegistry>();
            // Each id pairs what a client shows with what the server runs: 100 to 102 show the
            // same Coin with different server components, and 500 pairs Chest with Chest500.
            foreach (var (id, client, server) in new[]
            {
                (100, coin, Make("Coin100", prefabs, default, typeof(SphereCollider), typeof(NetworkSpawnLink), typeof(ServerTriggerRelay), typeof(AwardCoinsOnServerTrigger))),
                (101, coin, Make("Coin101", prefabs, default, typeof(SphereCollider), typeof(NetworkSpawnLink), typeof(CoinServerBehaviour))),
                (102, coin, Make("Coin102", prefabs, default, typeof(SphereCollider), typeof(NetworkSpawnLink), typeof(ServerTriggerRelay), typeof(DespawnOnServerTrigger))),
                (500, chest, Make("Chest500", prefabs, default, typeof(NetworkSpawnLink), typeof(InteractableServerAddCoins))),
            })
                registry.entries.Add(new NetworkSpawnRegistry.Entry { prefabId = (ushort)id, prefabClient = client, prefabServer = server });

            // First parentless object, so the final wake runs its Awake, which sets Singleton,
            // before any later object's; its fields are set below while it sleeps, as inspector
            // values would be.
            var network = Make("NetworkManager", null, default, typeof(NetworkManager), typeof(ServerInteractSystem)).GetComponent<NetworkManager>();
            network.port = port;
            network.username = username;
            network.serverPlayerPrefab = serverPlayer;
            network.localPlayerPrefab = localPlayer;
            network.otherPlayerPrefab = otherPlayer;
            Set(Make("NetworkSpawnServer", null, default, typeof(NetworkSpawnServer)).GetComponent<NetworkSpawnServer>(), "registry", registry);
            Set(Make("NetworkSpawnClient", null, default, typeof(NetworkSpawnClient)).GetComponent<NetworkSpawnClient>(), "registry", registry);
            Make("ServerCoinsService", null, default, typeof(ServerCoinsService));

            var spawner = Make("CoinSpawner", null, new Vector3(0f, 0f, 8f), typeof(AutoSpawnerEvery2s)).GetComponent<AutoSpawnerEvery2s>();
            spawner.lifetimeSeconds = 10f;
            spawner.maxAlive = 3;
            foreach (var (id, at) in new[] { (500, new Vector3(0f, 1f, 2.5f)), (101, new Vector3(3f, 1f, 0f)), (102, new Vector3(-3f, 1f, 0f)) })
                Make($"SpawnPoint{id}", null, at, typeof(SpawnOnServerWhenReady)).GetComponent<SpawnOnServerWhenReady>().prefabId = (ushort)id;

            var joined = Make("JoinEvent", null, default, typeof(OnClientJoinEvent)).GetComponent<OnClientJoinEvent>();
            joined.waitForLocalPlayer = true;
            joined.onJoined.AddListener(() => Debug.Log($"[Example] {username} joined the game"));

            var leaderboard = Make("Leaderboard", null, default, typeof(ClientCoinsLeaderboard));
            leaderboard.GetComponent<ClientCoinsLeaderboard>().contentRoot = Make("Rows", leaderboard, default).transform;
            var prompt = Make("HoverPrompt", null, default, typeof(HoverPromptUI), typeof(HoverPromptUIAutoBind)).GetComponent<HoverPromptUI>();
            prompt.panel = Make("Panel", prompt.gameObject, default, typeof(TextMeshProUGUI), typeof(Image));
            prompt.label = prompt.panel.GetComponent<TextMeshProUGUI>();
            prompt.icon = prompt.panel.GetComponent<Image>();

            // SetActive(true) runs each object's Awake and OnEnable there and then, in the order
            // of the Make calls above.
            _scene.ForEach(go => go.SetActive(true));
            return network;
        }

        private static GameObject PlayerPrefab(string name, GameObject prefabs)
        {
            // Local and other players share this build; the Label 1.5 above gets its
            // PlayerUIManager's private usernameText set to the Text beside it.
            var player = Make(name, prefabs, default, typeof(ClientPlayer), typeof(SphereCollider));
            var label = Make("Label", player, new Vector3(0f, 1.5f, 0f), typeof(Text), typeof(PlayerUIManager));
            Set(label.GetComponent<PlayerUIManager>(), "usernameText", label.GetComponent<Text>());
            return player;
        }

        /// <summary>
        /// An object asleep with its components: a child at a local position under the parent, or a
        /// scene object to wake once the scene is built.
        /// </summary>
        private static GameObject Make(string name, GameObject parent, Vector3 position, params System.Type[] components)
        {
            var go = new GameObject(name);
            // Asleep before AddComponent, so the components' Awake waits until the object or its
            // parent wakes.
            go.SetActive(false);
            foreach (var type in components)
                go.AddComponent(type);
            // With worldPositionStays false, SetParent keeps these values as local ones, so for a
            // child this is relative to the parent: the Camera sits 0.5 above its player.
            go.transform.position = position;
            if (parent == null)
                _scene.Add(go);
            else
            {
                go.transform.SetParent(parent.transform, false);
                // Woken at once yet inactive in the hierarchy while its parent sleeps; it comes
                // alive with the parent, which under Prefabs is never.
                go.SetActive(true);
            }
            return go;
        }

        /// <summary>
        /// Fills a private [SerializeField], as the inspector does.
        /// </summary>
        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
