using System.Collections.Generic;
using RTEditor;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class PluginScriptsTests
    {
        static void EditorSystems(TestHost host)
        {
            new GameObject("RTEditor", typeof(EditorObjectSelection), typeof(EditorGizmoSystem), typeof(EditorUndoRedoSystem));
            host.Frames(1);
        }

        static void Undo(TestHost host) { host.Run("hold LeftControl", "key Z", "release LeftControl"); }
        static void Redo(TestHost host) { host.Run("hold LeftControl", "key Y", "release LeftControl"); }

        [Fact]
        public void RandomYRotTurnsOnlyTheYawAndUndoesAndRedoesWithTheKeys()
        {
            using (TestHost host = new TestHost(null))
            {
                EditorSystems(host);
                GameObject box = new GameObject("box");
                box.transform.rotation = Quaternion.Euler(10f, 45f, 0f);
                Quaternion before = box.transform.rotation;
                new ActionRandomYRot(new List<GameObject> { box, null }).Execute();
                Quaternion turned = box.transform.rotation;
                Assert.Equal(10f, turned.eulerAngles.x, 2);
                Assert.Equal(0f, turned.eulerAngles.z, 2);
                Undo(host);
                Assert.True(before == box.transform.rotation);
                Redo(host);
                Assert.True(turned == box.transform.rotation);
            }
        }

        [Fact]
        public void TransformWithNumbersSetsThePoseAndTheGizmoFollowsUndoAndRedo()
        {
            using (TestHost host = new TestHost(null))
            {
                EditorSystems(host);
                GameObject a = new GameObject("a"), b = new GameObject("b");
                b.transform.position = new Vector3(4f, 0f, 0f);
                EditorObjectSelection.Instance.AddObjectToSelection(a, true);
                EditorObjectSelection.Instance.AddObjectToSelection(b, true);
                new ActionTransformWithNumbers(new List<GameObject> { a, b },
                    new List<Vector3> { new Vector3(0f, 2f, 0f), new Vector3(8f, 2f, 0f) },
                    new List<Quaternion> { Quaternion.Euler(0f, 90f, 0f), Quaternion.identity },
                    new List<Vector3> { Vector3.one * 2f, Vector3.one }).Execute();
                Assert.Equal(new Vector3(4f, 2f, 0f), EditorGizmoSystem.Instance.ActiveGizmo.transform.position);
                Assert.Equal(Vector3.one * 2f, a.transform.localScale);
                Undo(host);
                Assert.Equal(Vector3.zero, a.transform.position);
                Assert.Equal(Vector3.one, a.transform.localScale);
                Assert.Equal(new Vector3(2f, 0f, 0f), EditorGizmoSystem.Instance.ActiveGizmo.transform.position);
                Redo(host);
                Assert.Equal(new Vector3(8f, 2f, 0f), b.transform.position);
                Assert.True(Quaternion.Euler(0f, 90f, 0f) == a.transform.rotation);
            }
        }

        [Fact]
        public void MirrorFlipsTheSelectionAcrossTheGizmoAndUndoes()
        {
            using (TestHost host = new TestHost(null))
            {
                EditorSystems(host);
                GameObject a = new GameObject("a"), b = new GameObject("b");
                a.transform.position = new Vector3(1f, 0f, 0f);
                b.transform.position = new Vector3(5f, 1f, 0f);
                EditorObjectSelection.Instance.AddObjectToSelection(a, true);
                EditorObjectSelection.Instance.AddObjectToSelection(b, true);
                host.Frames(1);
                new ActionTransformMirror(new List<GameObject> { a, b }).Execute();
                Assert.Equal(new Vector3(5f, 0f, 0f), a.transform.position);
                Assert.Equal(new Vector3(1f, 1f, 0f), b.transform.position);
                Assert.Null(a.transform.parent);
                Undo(host);
                Assert.Equal(new Vector3(1f, 0f, 0f), a.transform.position);
                Assert.Equal(Vector3.one, a.transform.localScale);
            }
        }

        [Fact]
        public void AimBarTakesTheAmountLeftBeforeItStartedAndColoursTheCharge()
        {
            using (TestHost host = new TestHost(null))
            {
                AimUI.lastAimAmount = 0.3f;
                AimUI aim = new GameObject("aim").AddComponent<AimUI>();
                aim.aimView = new GameObject("bar").AddComponent<Image>();
                aim.reloadingColor = Color.red;
                aim.fullColor = Color.green;
                host.Frames(1);
                Assert.Equal(0.3f, aim.aimView.fillAmount);
                AimUI.SetAimAmount(0.5f);
                Assert.Equal(Color.red, aim.aimView.color);
                Assert.Equal(Vector3.one * 4f, aim.aimView.transform.localScale);
                AimUI.SetAimAmount(1f);
                Assert.Equal(Color.green, aim.aimView.color);
                Assert.Equal(Vector3.one, aim.aimView.transform.localScale);
            }
        }

        [Fact]
        public void LabelsInTheEditorLookAtTheEditorCameraAfterHalfASecond()
        {
            using (TestHost host = new TestHost(null))
            {
                GameObject cam = new GameObject("Editor Camera", typeof(Camera), typeof(EditorCamera));
                cam.tag = "MainCamera";
                GameObject label = new GameObject("label", typeof(LookCameraBillboard), typeof(SetLevelEditorLookCamera));
                host.Run("wait 0.4");
                Assert.Null(label.GetComponent<LookCameraBillboard>().lookCamera);
                host.Run("wait 0.2");
                Assert.Same(cam.GetComponent<Camera>(), label.GetComponent<LookCameraBillboard>().lookCamera);
            }
        }

        [Fact]
        public void SimpleJsonArrayPrintsAndReadsBack()
        {
            JSONArray array = new JSONArray();
            array.Add(null, new JSONData("a \"quoted\" word"));
            JSONArray inner = new JSONArray();
            inner.Add(null, new JSONData("b"));
            array[9] = inner;
            string text = array.ToString();
            Assert.Equal("[\"a \\\"quoted\\\" word\",[\"b\"]]", text);
            JSONNode back = JSONNode.Parse(array.ToJSON(0));
            Assert.Equal(2, back.Count);
            Assert.Equal(text, back.ToString());
            Assert.IsType<JSONLazyCreator>(back[5]);
            Assert.Null(back.Remove(5));
        }

        [Fact]
        public void TvScreensFollowTheSavedSettingWhenEnabled()
        {
            using (TestHost host = new TestHost(null))
            {
                GameObject tv = new GameObject("tv");
                tv.SetActive(false);
                TVScreenController controller = tv.AddComponent<TVScreenController>();
                controller.screen = new[] { new GameObject("screen") };
                WhatTheBox.SaveManager.SetInt("TV", 0);
                tv.SetActive(true);
                Assert.False(controller.screen[0].activeSelf);
                Assert.Contains(controller, TVScreenController.TVScreens);
                tv.SetActive(false);
                WhatTheBox.SaveManager.SetInt("TV", 1);
                tv.SetActive(true);
                Assert.True(controller.screen[0].activeSelf);
            }
        }

        [Fact]
        public void TimedRecycleReturnsTheSpawnedCopyToItsPool()
        {
            using (TestHost host = new TestHost(null))
            {
                GameObject prefab = Engine.BuildTemplate(() =>
                {
                    GameObject g = new GameObject("flash");
                    g.AddComponent<timedRecycle>().timeToRecycle = 0.5f;
                    return g;
                });
                timedRecycle first = prefab.GetComponent<timedRecycle>().Spawn();
                host.Run("wait 0.4");
                Assert.True(first.gameObject.activeSelf);
                host.Run("wait 0.2");
                Assert.False(first.gameObject.activeSelf);
                Assert.Same(first, prefab.GetComponent<timedRecycle>().Spawn());
                Assert.True(first.gameObject.activeSelf);
            }
        }
    }
}
