// Starts the host in-process on a fresh data folder, runs its commands and keeps what it printed.
using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public sealed class TestHost : IDisposable
    {
        readonly StringWriter output = new StringWriter();
        readonly TextWriter console = Console.Out;
        public readonly HostRunner Runner = new HostRunner();
        public readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>A started player on the host's first scene, or on no scene at all (null).</summary>
        public TestHost(string firstScene = "Loader")
        {
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
            Console.SetOut(output);
            Runner.Start(firstScene);
        }

        /// <summary>Runs host commands, one a line.</summary>
        public TestHost Run(params string[] commands)
        {
            foreach (string c in commands) Runner.Execute(c);
            return this;
        }

        public void Frames(int n) { Runner.Frames(n); }

        public string Output { get { return output.ToString(); } }

        public void Dispose()
        {
            Console.SetOut(console);
            Engine.Reset();
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}
