using UnityEngine;
using WhatTheBox;
using Xunit;

namespace Game.Tests
{
    public class LobbyTests
    {
        [Fact]
        public void LoaderConnectsThroughTheNameServerToTheRegionMaster()
        {
            using (TestHost host = new TestHost())
            {
                host.Run("wait 5");
                Assert.Contains("Region:us", host.Output);
                Assert.Equal(ClientState.JoinedLobby, PhotonNetwork.connectionStateDetailed);
                Assert.Contains("Connected", CxLauncher.instance.masterConnectionFeedback.text);
            }
        }
    }
}
