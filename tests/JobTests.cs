/*
 * One short test for each job in shared/JOBS.md, run through the example's scene as the program
 * joins the scripts, asserting what the job ends in.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Riptide.Demos.Steam.PlayerHosted.Tests
{
    /// <summary>
    /// Each fact hosts the example as Alice through SceneTest.Host and then drives the scene by
    /// stepping frames with Until or Frames, holding keys through Input, calling server singletons
    /// such as NetworkSpawnServer.Instance, or starting Bob as a Joiner process. Assertions read
    /// both halves of the host: ServerCopy finds a NetworkSpawnLink and ClientCopy a
    /// ClientNetObjectLink by net id, Wallet is player 1's ServerPlayerCoins, and Rows lists the
    /// leaderboard texts. Until returns false when its frame budget runs out, so most waits sit
    /// inside Assert.True. Dispose releases every key and clears the engine, so no test depends on
    /// the state another one leaves behind.
    /// </summary>
    public class JobTests : SceneTest
    {
        [Fact]
        public void J01_HostMakesTheServerPlayerAndTheNamedClientPlayer()
        {
            Host();

            // Player 1 is the host's own client, the id that Host waits for in ClientPlayer.list.
            Assert.Equal("Alice", ServerPlayer.List[1].Username);
            Assert.NotNull(Wallet);
            Assert.Equal("Player 1 (Alice)", ClientPlayer.list[1].name);
            // Passing false skips inactive children, so this passes only when the name label is
            // active.
            Assert.Equal("Alice", ClientPlayer.list[1].GetComponentInChildren<Text>(false).text);
        }

        [Fact]
        public void J02_JoinerAndHostSeeEachOtherAndTheLeaverIsRemovedEverywhere()
        {
            Host();
            using (var bob = new Joiner("Bob", Port))
            {
                // The 3000-frame budget leaves room for Bob's separate process to start and
                // connect, where the default is 600. Rows are formatted "name — coins".
                Assert.True(Until(() => ClientPlayer.list.ContainsKey(2) && Rows().Contains("Bob — 0"), 3000));
                // Shows sends "screen" only on every 30th call, so this wait polls the joiner's
                // printed output instead of querying it every frame.
                Assert.True(Until(() => bob.Shows("Player 1 (Alice)") && bob.Shows("Player 2 (Bob)") && bob.Shows("Alice — 0"), 3000));
            }

            // Leaving the using block sends "quit" to Bob's process. The server list and the
            // client list must then both lose id 2.
            Assert.True(Until(() => !ServerPlayer.List.ContainsKey(2) && !ClientPlayer.list.ContainsKey(2), 3000));
            Assert.Equal(new[] { "Alice — 0" }, Rows());
        }

        [Fact]
        public void J03_HeldKeyMovesTheServerPlayerAndItsClientCopy()
        {
            Host();
            // The client copy's z is recorded before moving, so the check below measures only the
            // distance that W adds.
            float start = ClientPlayer.list[1].transform.position.z;

            Input.SetKey(KeyCode.W, true);
            // With the default budget of 600 steps of 1/60 s, the player has about 10 s of game
            // time to gain one unit of z.
            Assert.True(Until(() => ClientPlayer.list[1].transform.position.z > start + 1f));
            Input.SetKey(KeyCode.W, false);

            // Once the key is released, the server player and its client copy must settle on the
            // same spot to within 1e-4.
            Assert.True(Until(() => Vector3.Distance(ServerPlayer.List[1].transform.position, ClientPlayer.list[1].transform.position) < 1e-4f));
        }

        [Fact]
        public void J04_SpawnAndDespawnReachServerAndClient()
        {
            // The setUp runs before StartHost, so timed coins never appear and cannot disturb the
            // net ids and object counts checked below.
            Host(() => Object.FindFirstObjectByType<AutoSpawnerEvery2s>().gameObject.SetActive(false));
            var spawner = NetworkSpawnServer.Instance;

            // The returned net id is shared by the server link and the client copy, which is how
            // ServerCopy and ClientCopy find them.
            uint netId = spawner.Spawn(100, new Vector3(5f, 1f, 5f), Quaternion.identity);
            Assert.True(Until(() => ClientCopy(netId) != null));
            Assert.Equal((ushort)100, ClientCopy(netId).PrefabId);
            // The award behaviour is checked on the server copy, while the client copy is checked
            // only for its replicated prefab id.
            Assert.NotNull(ServerCopy(netId).GetComponent<AwardCoinsOnServerTrigger>());
            spawner.Despawn(netId);
            Assert.True(Until(() => ClientCopy(netId) == null && ServerCopy(netId) == null));

            ServerPlayer.List[1].transform.position = new Vector3(0f, 1f, -20f); // out of the test coin's box
            // Example.Run issues the same command as the example's menu entry.
            Example.Run("menu Spawn Test (prefabId=100)");
            // The test coin beside the three objects of the spawn points.
            Assert.True(Until(() => Live<ClientNetObjectLink>().Length == 4 && Live<ClientNetObjectLink>().Any(l => l.PrefabId == 100)));
            // Despawn ALL has to empty both sides, so the client links and the server links must
            // each reach zero.
            Example.Run("menu Despawn ALL");
            Assert.True(Until(() => Live<ClientNetObjectLink>().Length == 0 && Live<NetworkSpawnLink>().Length == 0));
        }

        [Fact]
        public void J05_LateJoinerGetsTheSnapshot()
        {
            Host();
            // This waits for the chest (prefab 500) to exist before Bob connects, so Bob can only
            // learn of it from the join snapshot.
            Assert.True(Until(() => Live<ClientNetObjectLink>().Any(l => l.PrefabId == 500)));

            using var bob = new Joiner("Bob", Port);
            // Ids 500 and 101 belong to objects the host already had, and they must appear in
            // Bob's screen listing.
            Assert.True(Until(() => bob.Shows("(id 500)") && bob.Shows("(id 101)"), 3000));
        }

        [Fact]
        public void J05_RequestOnJoinGetsTheSnapshotFromASpawnServerThatMissedTheConnect()
        {
            uint netId = 0;
            Host(() =>
            {
                // The spawn server is disabled before the host starts, so it misses the connect.
                // Spawn still works through the instance set up beforehand.
                NetworkSpawnServer.Instance.gameObject.SetActive(false);
                netId = NetworkSpawnServer.Instance.Spawn(100, new Vector3(5f, 1f, 5f), Quaternion.identity);
                // The requester component is what asks for the snapshot after joining. Without it
                // the coin spawned above would have no route to the client.
                new GameObject("Requester", typeof(RequestSpawnSnapshotOnJoin));
            });

            Assert.True(Until(() => ClientCopy(netId) != null));
        }

        [Fact]
        public void J06_TimedSpawnsKeepToTheBoxLifetimeAndLimitAndStopWithTheServer()
        {
            Host();
            // Every coin net id ever observed goes here, so a coin that has already despawned
            // still counts toward the total.
            var seen = new HashSet<uint>();
            // This holds the highest number of coins alive at once across all the frames watched.
            int mostAlive = 0;
            // Watch runs once per stepped frame from inside the Until callbacks below.
            void Watch()
            {
                var coins = Live<NetworkSpawnLink>().Where(l => l.PrefabId == 100).ToList();
                // HashSet.Add returns true only the first time, so each coin's placement is
                // checked once, when it is first seen.
                foreach (var coin in coins.Where(c => seen.Add(c.NetId)))
                {
                    var p = coin.transform.position;
                    var r = coin.transform.rotation;
                    // The spawn box allows x from -5 to 5 and z from 3 to 13, with y exactly 1.
                    Assert.True(p.x >= -5f && p.x <= 5f && p.z >= 3f && p.z <= 13f && p.y == 1f, p.ToString());
                    // A zero x and a zero z in the quaternion mean the only rotation is around the
                    // vertical axis.
                    Assert.True(r.x == 0f && r.z == 0f);
                }
                mostAlive = System.Math.Max(mostAlive, coins.Count);
            }

            // Three alive at most; the fourth only after the first one's lifetime of 10 s.
            Assert.True(Until(() => { Watch(); return seen.Count == 4; }, 1000));
            // The peak must reach the limit of three exactly and never go above it.
            Assert.Equal(3, mostAlive);
            // The lowest net id is taken as the first coin, and its server copy must be gone once
            // its lifetime has run out.
            Assert.Null(ServerCopy(seen.Min()));

            Network.Server.Stop();
            // The result is ignored on purpose: 300 frames simply give a stopped server the chance
            // to spawn a fifth coin, which it must not do.
            Until(() => { Watch(); return seen.Count > 4; }, 300);
            Assert.Equal(4, seen.Count);
        }

        [Fact]
        public void J07_SpawnPointSpawnsOnceAtItsPlace()
        {
            Host();
            Assert.True(Until(() => Live<NetworkSpawnLink>().Any(l => l.PrefabId == 500)));
            // The 30 extra frames give a repeated spawn time to show up before Assert.Single
            // counts the chests.
            Frames(30);

            var chest = Assert.Single(Live<NetworkSpawnLink>(), l => l.PrefabId == 500);
            Assert.Equal(new Vector3(0f, 1f, 2.5f), chest.transform.position);
        }

        [Fact]
        public void J08_WalkingIntoACoinAwardsItAndRemovesIt()
        {
            Host();
            // The coin is placed close enough to the player's position that its trigger fires
            // without any input.
            uint netId = NetworkSpawnServer.Instance.Spawn(100, new Vector3(0f, 1f, 0.5f), Quaternion.identity);

            // The server-side award and the server-side despawn must both happen.
            Assert.True(Until(() => Wallet.Current == 1 && ServerCopy(netId) == null));
            // The public update must reach the leaderboard row, and the local "Coins: 1" text must
            // show too.
            Assert.True(Until(() => Rows().Contains("Alice — 1") && Live<TextMeshProUGUI>().Any(t => t.text == "Coins: 1")));
            Assert.Null(ClientCopy(netId));
        }

        [Fact]
        public void J09_CoinDespawnsWhenThePlayerTouchesIt()
        {
            Host();
            Assert.True(Until(() => Live<ClientNetObjectLink>().Any(l => l.PrefabId == 101)));

            // Holding D walks the player into coin 101, which disappears on both sides.
            Input.SetKey(KeyCode.D, true);
            Assert.True(Until(() => !Live<ClientNetObjectLink>().Any(l => l.PrefabId == 101) && !Live<NetworkSpawnLink>().Any(l => l.PrefabId == 101)));
            // Unlike the coin with prefab 100, this one despawns without paying out, so the wallet
            // stays at zero.
            Assert.Equal(0, Wallet.Current);
        }

        [Fact]
        public void J10_TriggerDespawnsThroughTheRelay()
        {
            Host();
            Assert.True(Until(() => Live<ClientNetObjectLink>().Any(l => l.PrefabId == 102)));

            // Holding A walks the player into object 102, whose trigger leads to a despawn on both
            // sides.
            Input.SetKey(KeyCode.A, true);
            Assert.True(Until(() => !Live<ClientNetObjectLink>().Any(l => l.PrefabId == 102) && !Live<NetworkSpawnLink>().Any(l => l.PrefabId == 102)));
        }

        [Fact]
        public void J11_PressingEOnTheChestAddsCoinsAndDespawnsIt()
        {
            Host();
            var interactor = Object.FindFirstObjectByType<RaycastInteractor>();
            // CurrentNetId stays 0 until the raycast lands on a networked object, so this waits
            // until the chest is targeted.
            Assert.True(Until(() => interactor.CurrentNetId != 0));
            uint chest = interactor.CurrentNetId;
            Assert.Equal((ushort)500, interactor.CurrentPrefabId);

            // E is held for one frame and then released, which makes it a single press.
            Input.SetKey(KeyCode.E, true);
            Frames(1);
            Input.SetKey(KeyCode.E, false);

            Assert.True(Until(() => Wallet.Current == 1 && ClientCopy(chest) == null && ServerCopy(chest) == null));
        }

        [Fact]
        public void J12_HoverPromptShowsTheTargetAndHidesOnExit()
        {
            Host();
            var prompt = Object.FindFirstObjectByType<HoverPromptUI>();
            // The panel opens once the interactor's target is the chest, without any key being
            // pressed.
            Assert.True(Until(() => prompt.panel.activeSelf));
            Assert.Equal("Chest", prompt.label.text);

            // Moving right takes the chest out of the ray, and the prompt must hide.
            Input.SetKey(KeyCode.D, true);
            Assert.True(Until(() => !prompt.panel.activeSelf));
        }

        [Fact]
        public void J13_OwnCoinsShowAboveThePlayerFacingTheCamera()
        {
            Host();
            // The camera is turned by a 90° yaw so that facing the camera cannot hold by chance
            // along the default axis.
            Camera.main.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            // The coins are added on the server, so the text updates only after the change reaches
            // the client.
            Wallet.AddCoins(3);

            var text = Object.FindFirstObjectByType<ClientLocalCoinsUI>().GetComponentInChildren<TextMeshProUGUI>(false);
            Assert.True(Until(() => text.text == "Coins: 3"));
            // The text must sit 2 units above the local client player.
            Assert.True(Vector3.Distance(ClientPlayer.list[1].transform.position + new Vector3(0f, 2f, 0f), text.transform.position) < 1e-4f);
            // The text's forward must match the camera's forward, so it faces the same way the
            // camera does.
            Assert.True(Vector3.Distance(Camera.main.transform.forward, text.transform.forward) < 1e-4f);
        }

        [Fact]
        public void J14_LeaderboardRowsComeFromTheSnapshotAndPublicUpdates()
        {
            Host();
            var leaderboard = Object.FindFirstObjectByType<ClientCoinsLeaderboard>();
            Assert.True(Until(() => Rows().Length == 1));
            // The row is removed locally, and one frame passes before Rows reads the children of
            // contentRoot.
            leaderboard.RemoveRow(1);
            Frames(1);
            Assert.Empty(Rows());

            // Resending the snapshot to client 1 must rebuild the row that was just removed.
            ServerCoinsService.Instance.SendSnapshot(1);
            Assert.True(Until(() => Rows().SequenceEqual(new[] { "Alice — 0" })));
            Wallet.AddCoins(2);
            Assert.True(Until(() => Rows().SequenceEqual(new[] { "Alice — 2" })));
        }

        [Fact]
        public void J15_JoinedEventFiresOnce()
        {
            int fired = 0;
            // The listener is added before StartHost, so the join cannot fire before anything is
            // listening.
            Host(() => Object.FindFirstObjectByType<OnClientJoinEvent>().onJoined.AddListener(() => fired++));

            Assert.True(Until(() => fired == 1));
            // Sixty more frames must not raise the event again.
            Frames(60);
            Assert.Equal(1, fired);
        }

        [Fact]
        public void J16_NameLabelShowsTheNameAndTurnsAwayFromTheLocalPlayer()
        {
            Host();
            using var bob = new Joiner("Bob", Port);
            Assert.True(Until(() => ClientPlayer.list.ContainsKey(2), 3000));
            // "hold D 0.5" is a command of the joiner process, so Bob moves his own player there.
            bob.Send("hold D 0.5");
            // Bob's copy on Alice's side must move past x = 2, which puts his label clearly apart
            // from Alice's player.
            Assert.True(Until(() => ClientPlayer.list[2].transform.position.x > 2f, 3000));

            var label = ClientPlayer.list[2].GetComponentInChildren<Text>(false);
            Assert.Equal("Bob", label.text);
            // This is the unit direction from Alice's player to Bob's label, and the label's
            // forward must match it to within 1e-3.
            var away = (label.transform.position - ClientPlayer.list[1].transform.position).normalized;
            Assert.True(Vector3.Distance(away, label.transform.forward) < 1e-3f);
        }

        [Fact]
        public void J17_SpawnedInteractableRaisesEnterAndExit()
        {
            Host();
            uint netId = NetworkSpawnServer.Instance.Spawn(100, new Vector3(5f, 1f, 5f), Quaternion.identity);
            Assert.True(Until(() => ClientCopy(netId) != null));
            Frames(2); // the server's copy in this host's world touches it first
            var coin = ClientCopy(netId).GetComponent<SpawnedInteractable>();
            // This is the client player's collider, which the test moves by hand to produce one
            // enter and one exit.
            var player = ClientPlayer.list[1].GetComponent<Collider>();
            var events = new List<string>();
            coin.OnEntered.AddListener(c => events.Add("enter " + c.name));
            coin.OnExited.AddListener(c => events.Add("exit " + c.name));

            // The player is teleported onto the coin, given two frames for physics, and then moved
            // back to the origin.
            player.transform.position = new Vector3(5f, 1f, 5f);
            Frames(2);
            player.transform.position = new Vector3(0f, 1f, 0f);
            Frames(2);

            // Exactly one enter and one exit are expected, each carrying the GameObject name of
            // the collider.
            Assert.Equal(new[] { "enter Player 1 (Alice)", "exit Player 1 (Alice)" }, events);
        }
    }
}
