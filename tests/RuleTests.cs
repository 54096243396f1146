/*
 * The rules, branches and error paths that the jobs rest on, related cases grouped.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Riptide.Demos.Steam.PlayerHosted.Tests
{
    /// <summary>
    /// These facts pin the boundaries, duplicates and refusals that the jobs rely on, mostly by
    /// calling components directly rather than through keys. Some build bare GameObjects or a
    /// registry instance without hosting at all, and one builds the scene without starting it. The
    /// rest host Alice and then drive spawners, ServerInteractSystem, DespawnOnServerTrigger and
    /// the leaderboard broadcasts, stepping frames with Until and Frames. SceneTest's Dispose
    /// resets keys and the engine between them.
    /// </summary>
    public class RuleTests : SceneTest
    {
        [Fact]
        public void AutoSpawnerStopsForGoodAtMaxTotalAndKeepsItsRotationMode()
        {
            // The scene's own spawner is disabled, so only the two spawners built below produce
            // objects.
            Host(() => Object.FindFirstObjectByType<AutoSpawnerEvery2s>().gameObject.SetActive(false));
            void Spawner(ushort prefabId, bool fullRotation, int maxTotal)
            {
                // The GameObject stays inactive while the component is added, so every field below
                // is set before the spawner first runs on activation.
                var go = new GameObject("Spawner");
                go.SetActive(false);
                var spawner = go.AddComponent<AutoSpawnerEvery2s>();
                spawner.prefabId = prefabId;
                // A 0.05 s lifetime inside a 0.1 s interval despawns each coin before the next
                // one, so any alive limit never blocks a spawn and only maxTotal can stop the
                // spawner.
                spawner.intervalSeconds = 0.1f;
                spawner.lifetimeSeconds = 0.05f;
                spawner.maxTotal = maxTotal;
                spawner.randomYawOnly = false;
                spawner.randomFullRotation = fullRotation;
                go.SetActive(true);
            }
            // Prefab 100 gets no random rotation and at most three spawns in total.
            Spawner(100, false, 3);
            // Prefab 102 gets full random rotation and a single spawn.
            Spawner(102, true, 1);

            // Timed despawns free every slot, yet no spawn follows the third.
            var seen = new HashSet<uint>();
            bool tumbled = false;
            Until(() =>
            {
                // Each prefab-100 coin is checked once, on first sight, for the identity rotation.
                foreach (var coin in Live<NetworkSpawnLink>().Where(l => l.PrefabId == 100 && seen.Add(l.NetId)))
                    Assert.Equal(Quaternion.identity, coin.transform.rotation);
                // Nonzero x and z quaternion parts on a 102 show it was rotated off the vertical
                // axis, not by yaw alone.
                tumbled |= Live<NetworkSpawnLink>().Any(l => l.PrefabId == 102 && l.transform.rotation.x != 0f && l.transform.rotation.z != 0f);
                // Returning false makes Until run its whole budget of 120 frames, 2 s of game
                // time, which allows about 20 intervals.
                return false;
            }, 120);
            Assert.Equal(3, seen.Count);
            Assert.True(tumbled);
        }

        [Fact]
        public void RegistryTakesTheFirstOfEqualIdsAndAnEmptySlotIsNoHit()
        {
            // The registry is created in memory and never saved as an asset.
            var registry = ScriptableObject.CreateInstance<NetworkSpawnRegistry>();
            var first = new GameObject("First");
            var second = new GameObject("Second");
            registry.entries.Add(new NetworkSpawnRegistry.Entry { prefabId = 1, prefabClient = first });
            // Both entries share prefab id 1. Only the second one has a server prefab.
            registry.entries.Add(new NetworkSpawnRegistry.Entry { prefabId = 1, prefabClient = second, prefabServer = second });

            Assert.True(registry.TryGetClientPrefab(1, out var client));
            // The lookup returns the first matching entry.
            Assert.Same(first, client);
            // The server lookup fails even though the later duplicate has a server prefab, so only
            // the first entry with an id is consulted.
            Assert.False(registry.TryGetServerPrefab(1, out _));
            Assert.False(registry.TryGetClientPrefab(2, out _));
        }

        [Fact]
        public void CanInteractRefusesBeyondTheDistanceAndSkipsItAtZero()
        {
            // These are bare objects with no host running. The chest sits at the origin.
            var player = new GameObject("Player", typeof(ServerPlayer)).GetComponent<ServerPlayer>();
            var chest = new GameObject("Chest", typeof(NetworkSpawnLink), typeof(InteractableServerAddCoins)).GetComponent<InteractableServerAddCoins>();

            // At 3.5 units the player is refused, and at 3 units the player is accepted, so the
            // default limit lies between the two.
            player.transform.position = new Vector3(3.5f, 0f, 0f);
            Assert.False(chest.CanInteract(player));
            player.transform.position = new Vector3(3f, 0f, 0f);
            Assert.True(chest.CanInteract(player));
            // A distance of zero turns the range check off, so a player 100 units away is
            // accepted.
            chest.requiredDistance = 0f;
            player.transform.position = new Vector3(100f, 0f, 0f);
            Assert.True(chest.CanInteract(player));
            // A null player is refused even while the range check is off.
            Assert.False(chest.CanInteract(null));
        }

        [Fact]
        public void ServerInteractSystemCoolsDownKeepsAnotherObjectsEntryAndRefuses()
        {
            Host();
            Assert.True(Until(() => Live<InteractableServerAddCoins>().Any()));
            var chest = Live<InteractableServerAddCoins>().Single();
            // The chest is kept alive so that repeated interactions can be counted on the same
            // object.
            chest.despawnOnInteract = false;
            uint netId = chest.GetComponent<NetworkSpawnLink>().NetId;
            var player = ServerPlayer.List[1];
            Frames(2);
            void Ask()
            {
                // This builds the same TryInteract message the client sends, carrying only the net
                // id.
                var message = Message.Create(MessageSendMode.Reliable, InteractClientToServerId.TryInteract);
                message.AddUInt(netId);
                Network.Client.Send(message);
            }

            // The second request of the same instant falls within the client's cooldown.
            Ask();
            Ask();
            Assert.True(Until(() => Wallet.Current == 1));
            Frames(30);
            // Thirty frames later the second request has still not paid out.
            Assert.Equal(1, Wallet.Current);

            var other = new GameObject("Other", typeof(NetworkSpawnLink), typeof(InteractableServerAddCoins)).GetComponent<InteractableServerAddCoins>();
            // Unregistering with a different object must leave the chest's entry under this net id
            // intact.
            ServerInteractSystem.Unregister(netId, other);
            // The direct server call skips the client's cooldown, so it pays a second coin.
            Assert.True(ServerInteractSystem.TryInvokeServerInteract(netId, player));
            Assert.Equal(2, Wallet.Current);

            // An unknown net id is refused.
            Assert.False(ServerInteractSystem.TryInvokeServerInteract(999, player));
            // At z = -5 the player is out of the chest's reach, so the interaction is refused.
            player.transform.position = new Vector3(0f, 1f, -5f);
            Assert.False(ServerInteractSystem.TryInvokeServerInteract(netId, player));
            player.transform.position = new Vector3(0f, 1f, 0f);
            // Once the player is back in reach, a stopped server still refuses, and the wallet
            // stays at 2.
            Network.Server.Stop();
            Assert.False(ServerInteractSystem.TryInvokeServerInteract(netId, player));
            Assert.Equal(2, Wallet.Current);
        }

        [Fact]
        public void RelayPassesOnlyTaggedCollidersAndDespawnOnTriggerActsOnce()
        {
            Host(() => Object.FindFirstObjectByType<AutoSpawnerEvery2s>().gameObject.SetActive(false));
            var spawner = NetworkSpawnServer.Instance;
            uint trap = spawner.Spawn(102, new Vector3(5f, 1f, 5f), Quaternion.identity);
            // The stranger's collider is untagged and sits inside the trap, which must survive
            // five frames.
            var stranger = new GameObject("Stranger", typeof(SphereCollider));
            stranger.transform.position = new Vector3(5f, 1f, 5f);
            Frames(5);
            Assert.NotNull(ServerCopy(trap));
            // Moving the player's collider into the trap must despawn it.
            ServerPlayer.List[1].transform.position = new Vector3(5f, 1f, 5f);
            Assert.True(Until(() => ServerCopy(trap) == null));

            // An enter before the id is set does not use up the one despawn; the next enter does.
            uint first = spawner.Spawn(100, new Vector3(-5f, 1f, 5f), Quaternion.identity);
            uint second = spawner.Spawn(100, new Vector3(-5f, 1f, 8f), Quaternion.identity);
            // The action is a standalone component whose trigger handler is called directly, with
            // no relay in between.
            var action = new GameObject("Action", typeof(DespawnOnServerTrigger)).GetComponent<DespawnOnServerTrigger>();
            var collider = stranger.GetComponent<Collider>();
            action.OnServerTriggerEnter(collider, new GameObject("Unset", typeof(NetworkSpawnLink)).GetComponent<NetworkSpawnLink>());
            action.OnServerTriggerEnter(collider, ServerCopy(first));
            action.OnServerTriggerEnter(collider, ServerCopy(second));
            Frames(1);
            Assert.Null(ServerCopy(first));
            // The first real link uses up the single despawn, so the second coin stays.
            Assert.NotNull(ServerCopy(second));
        }

        [Fact]
        public void LeaderboardNamesFallBackInOrderSortByCoinsAndClearOnDisable()
        {
            Host();
            var leaderboard = Object.FindFirstObjectByType<ClientCoinsLeaderboard>();
            var coins = ServerCoinsService.Instance;
            Assert.True(Until(() => Rows().Length == 1));

            // With no name cached, the ClientPlayer's name comes next, then "Player {id}".
            leaderboard.RemoveRow(1);
            // The row is removed first so that no name is cached. An empty name for id 1 then
            // falls back to the client player and still shows Alice.
            coins.BroadcastPublicCoinUpdate(1, "", 4);
            // Id 7 has no cached name and no player, so its row reads "Player 7".
            coins.BroadcastPublicCoinUpdate(7, "", 9);
            // Rows are sorted by coins in descending order, so 9 comes before 4.
            Assert.True(Until(() => Rows().SequenceEqual(new[] { "Player 7 — 9", "Alice — 4" })));
            // A later update that carries a name replaces the fallback, and lowering the coins to
            // 2 moves the row below Alice.
            coins.BroadcastPublicCoinUpdate(7, "Zed", 2);
            Assert.True(Until(() => Rows().SequenceEqual(new[] { "Alice — 4", "Zed — 2" })));

            leaderboard.gameObject.SetActive(false);
            Frames(1);
            // Assert.Empty enumerates the children of contentRoot, so disabling the leaderboard
            // must remove every row.
            Assert.Empty(leaderboard.contentRoot);
        }

        [Fact]
        public void HoverPromptNamesTheNamelessInteractAndIgnoresHideForAnotherTarget()
        {
            // The scene is built but not hosted, so the prompt is driven only by the direct calls
            // below.
            Example.BuildScene("Alice", Port);
            var prompt = Object.FindFirstObjectByType<HoverPromptUI>();
            var nameless = new GameObject("Nameless", typeof(SphereCollider), typeof(Interactable)).GetComponent<Interactable>();
            // An empty display name makes the label fall back to "Interact".
            nameless.displayName = "";
            var other = new GameObject("Other", typeof(SphereCollider), typeof(Interactable)).GetComponent<Interactable>();

            prompt.Show(nameless);
            Assert.Equal("Interact", prompt.label.text);
            // A Hide for a target that is not being shown leaves the panel open, and only a Hide
            // for the shown target closes it.
            prompt.Hide(other);
            Assert.True(prompt.panel.activeSelf);
            prompt.Hide(nameless);
            Assert.False(prompt.panel.activeSelf);
        }
    }
}
