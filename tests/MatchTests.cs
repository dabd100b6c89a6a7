using UnityEngine;
using UnityEngine.SceneManagement;
using WhatTheBox;
using Xunit;

namespace Game.Tests
{
    public class MatchTests
    {
        /// <summary>The Loader, connected, with a room created on Factory (the first map toggle).</summary>
        static TestHost InMatch(params string[] before)
        {
            TestHost host = new TestHost();
            host.Run("wait 5", "toggle MapSelectionToggle.mToggle on");
            host.Run(before);
            host.Run("click CxLauncher.DoCreateRoom", "wait 2");
            return host;
        }

        [Fact]
        public void CreatingARoomLoadsTheMapAndSpawnsTheLocalPlayer()
        {
            using (TestHost host = InMatch())
            {
                Assert.Equal("Factory", SceneManager.GetActiveScene().name);
                Assert.Contains("We are Instantiating LocalPlayer from Factory", host.Output);
                CPlayerManager me = CPlayerManager.myPlayer;
                Assert.NotNull(me);
                Assert.True(me.photonView.isMine);
                Assert.Equal(2.5f, me.transform.position.y, 2);
                Assert.DoesNotContain("[Exception]", host.Output);
            }
        }
    }
}
