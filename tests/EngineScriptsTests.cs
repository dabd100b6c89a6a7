using RTEditor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class EngineScriptsTests
    {
        [Fact]
        public void ShakeMovesItsTargetAndPutsItBack()
        {
            using (TestHost host = new TestHost(null))
            {
                Shake shake = new GameObject("box").AddComponent<Shake>();
                shake.transform.localPosition = new Vector3(1f, 2f, 3f);
                // One frame first lets the component take its rest position before shaking.
                host.Frames(1);
                shake.shake(2f);
                host.Frames(5);
                Assert.NotEqual(new Vector3(1f, 2f, 3f), shake.transform.localPosition);
                host.Frames(60);
                // Once the shake ends, the position is restored exactly.
                Assert.Equal(new Vector3(1f, 2f, 3f), shake.transform.localPosition);
            }
        }

        [Fact]
        public void ShakeOnTheMainCameraReturnsToItsLocalOrigin()
        {
            using (TestHost host = new TestHost(null))
            {
                GameObject cam = new GameObject("cam");
                cam.tag = "MainCamera";
                cam.transform.localPosition = new Vector3(0f, 5f, 0f);
                Shake shake = cam.AddComponent<Shake>();
                host.Frames(1);
                shake.shake(1f);
                host.Frames(90);
                // On the main camera the shake returns to the local origin, not to its starting
                // (0, 5, 0).
                Assert.Equal(Vector3.zero, cam.transform.localPosition);
            }
        }

        [Fact]
        public void BillboardCopiesTheMainCameraRotation()
        {
            using (TestHost host = new TestHost(null))
            {
                GameObject cam = new GameObject("Main Camera", typeof(Camera));
                cam.tag = "MainCamera";
                cam.transform.rotation = Quaternion.Euler(20f, 70f, 0f);
                LookCameraBillboard board = new GameObject("sign").AddComponent<LookCameraBillboard>();
                board.transform.position = new Vector3(5f, 0f, 5f);
                host.Frames(2);
                // The board copies the camera's rotation rather than turning to face it from (5,
                // 0, 5).
                Assert.True(Quaternion.Angle(cam.transform.rotation, board.transform.rotation) < 0.1f);
            }
        }

        [Fact]
        public void SliderTextShowsTheValueInItsColourOrTheZeroText()
        {
            using (TestHost host = new TestHost(null))
            {
                Slider slider = new GameObject("speed").AddComponent<Slider>();
                slider.maxValue = 10f;
                slider.value = 3.46f;
                GameObject label = new GameObject("label", typeof(TextMeshProUGUI));
                label.transform.SetParent(slider.transform);
                SliderTextVisualizer vis = label.AddComponent<SliderTextVisualizer>();
                vis.prefix = "Speed";
                vis.wholeNumber = false;
                vis.valueColor = Color.red;
                host.Frames(10);
                // 3.46 shows with one decimal as 3.5, in the colour as hex: red is FF0000.
                Assert.Equal("Speed <color=#FF0000>3.5</color>", label.GetComponent<TMP_Text>().text);

                vis.zerotext = "Off";
                slider.value = 0.004f;
                // Called directly, as no frame passes; 0.004 counts as zero and shows zerotext.
                vis.ChangeValue(slider);
                Assert.Equal("Off", label.GetComponent<TMP_Text>().text);
            }
        }

        [Fact]
        public void MonoSingletonFindsItsOneInstanceAndNoneOfTwo()
        {
            using (TestHost host = new TestHost(null))
            {
                Assert.Null(TestSingleton.Instance);
                TestSingleton first = new GameObject("a").AddComponent<TestSingleton>();
                TestSingleton second = new GameObject("b").AddComponent<TestSingleton>();
                // With two instances Instance gives null; once one is destroyed it finds the
                // other.
                Assert.Null(TestSingleton.Instance);
                Object.DestroyImmediate(second.gameObject);
                Assert.Same(first, TestSingleton.Instance);
            }
        }

        public class TestSingleton : MonoSingletonBase<TestSingleton> { }

        [Fact]
        public void RegistriesFollowEnableAndDisable()
        {
            using (TestHost host = new TestHost(null))
            {
                GameObject go = new GameObject("point", typeof(KingOfBoxPossiblePoint), typeof(TestForTheKnife));
                Assert.Contains(go.GetComponent<KingOfBoxPossiblePoint>(), KingOfBoxPossiblePoint.points);
                Assert.Contains(go.transform, TestForTheKnife.testKnife);
                go.SetActive(false);
                go.SetActive(true);
                // Disabling then enabling leaves one entry, not two.
                Assert.Single(KingOfBoxPossiblePoint.points);
                Object.Destroy(go);
                // Destroy takes effect at the frame's end, so the registries empty one frame
                // later.
                host.Frames(1);
                Assert.Empty(KingOfBoxPossiblePoint.points);
                Assert.Empty(TestForTheKnife.testKnife);
            }
        }

        [Fact]
        public void MapMarkersSetTheBoundsAtStart()
        {
            using (TestHost host = new TestHost(null))
            {
                MapMinMax min = new GameObject("min").AddComponent<MapMinMax>();
                // isMin is set before the first frame so Start sees it.
                min.isMin = true;
                MapMinMax max = new GameObject("max").AddComponent<MapMinMax>();
                host.Frames(1);
                Assert.Same(min.transform, MapMinMax.min);
                Assert.Same(max.transform, MapMinMax.max);
            }
        }

        [Fact]
        public void HsvConversionGivesTheHueDespiteItsSwappedParameters()
        {
            HsvColor hsv = HSVUtil.ConvertRgbToHsv(new Color(1f, 0f, 0f));
            // A hue of 0 may come back as 360; % 360 treats both the same.
            Assert.Equal(0.0, hsv.H % 360.0, 3);
            Color back = HSVUtil.ConvertHsvToRgb(hsv.H, hsv.S, hsv.V, 1f);
            Assert.Equal(1f, back.r, 2);
            Assert.Equal(0f, back.g, 2);
            Color green = HSVUtil.ConvertHsvToRgb(HSVUtil.ConvertRgbToHsv(new Color(0f, 1f, 0f)).H, 1, 1, 1f);
            Assert.Equal(1f, green.g, 2);
        }
    }
}
