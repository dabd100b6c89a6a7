using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class EngineTests
    {
        [Fact]
        public void LightsGoOffBelowQualityTwoAndComeBack()
        {
            using (TestHost host = new TestHost(null))
            {
                DisableLightIfLow lamp = new GameObject("lamp", typeof(Light)).AddComponent<DisableLightIfLow>();
                // Level 1 must switch the lamp off and level 2 back on, which pins the cut-off
                // between those two levels.
                QualitySettings.SetQualityLevel(1);
                DisableLightIfLow.UpdateAllLights();
                Assert.False(lamp.GetComponent<Light>().enabled);
                QualitySettings.SetQualityLevel(2);
                DisableLightIfLow.UpdateAllLights();
                Assert.True(lamp.GetComponent<Light>().enabled);
            }
        }
    }
}
