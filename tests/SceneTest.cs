/*
 * What the tests share: the example's scene on a loopback port of its own, frames stepped until a
 * result shows, and a second player joining as another process that runs the example.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Riptide.Demos.Steam.PlayerHosted.Tests
{
    public abstract class SceneTest : IDisposable
    {
        private static int _lastPort = new System.Random().Next(20000, 30000);

        protected readonly ushort Port = (ushort)Interlocked.Increment(ref _lastPort);
        protected NetworkManager Network;

        /// <summary>
        /// Builds the scene, lets the caller change it before the start, hosts as Alice and waits
        /// for her player.
        /// </summary>
        protected void Host(Action setUp = null)
        {
            Network = Example.BuildScene("Alice", Port);
            setUp?.Invoke();
            Network.StartHost();
            Assert.True(Until(() => ClientPlayer.list.ContainsKey(1)));
        }

        protected static bool Until(Func<bool> done, int frames = 600)
        {
            for (int i = 0; i < frames && !done(); i++)
            {
                Engine.Step(1f / 60f);
                Thread.Sleep(2);
            }
            return done();
        }

        protected static void Frames(int count) => Until(() => false, count);

        protected static T[] Live<T>() where T : Object => Object.FindObjectsOfType<T>();

        protected static NetworkSpawnLink ServerCopy(uint netId) => Live<NetworkSpawnLink>().FirstOrDefault(l => l.NetId == netId);

        protected static ClientNetObjectLink ClientCopy(uint netId) => Live<ClientNetObjectLink>().FirstOrDefault(l => l.NetId == netId);

        protected static ServerPlayerCoins Wallet => ServerPlayer.List[1].GetComponent<ServerPlayerCoins>();

        protected static string[] Rows() =>
            Object.FindFirstObjectByType<ClientCoinsLeaderboard>().contentRoot.Cast<Transform>()
                .Select(t => t.GetComponent<TextMeshProUGUI>().text).ToArray();

        public void Dispose()
        {
            foreach (var key in Enum.GetValues<KeyCode>())
                Input.SetKey(key, false);
            Engine.Clear();
        }

        /// <summary>
        /// The example run as `join NAME PORT` in another process, with its screen read back.
        /// </summary>
        protected sealed class Joiner : IDisposable
        {
            private readonly Process _process;
            private readonly List<string> _lines = new();
            private int _asked;

            public Joiner(string name, ushort port)
            {
                var start = new ProcessStartInfo("dotnet", $"\"{typeof(Example).Assembly.Location}\" join {name} {port}")
                {
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                };
                _process = Process.Start(start);
                _process.OutputDataReceived += (_, e) => { lock (_lines) _lines.Add(e.Data ?? ""); };
                _process.BeginOutputReadLine();
            }

            public void Send(string line) => _process.StandardInput.WriteLine(line);

            /// <summary>
            /// Asks for the screen now and then; true once it has shown the text.
            /// </summary>
            public bool Shows(string text)
            {
                if (_asked++ % 30 == 0) Send("screen");
                lock (_lines) return _lines.Any(l => l.Contains(text));
            }

            public void Dispose()
            {
                Send("quit");
                if (!_process.WaitForExit(10000)) _process.Kill();
            }
        }
    }
}
