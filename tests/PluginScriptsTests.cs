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
        /// <summary>
        /// Selection, gizmo and undo/redo share one object. One frame lets them start before any
        /// action reaches their Instance.
        /// </summary>
        static void EditorSystems(TestHost host)
        {
            new GameObject("RTEditor", typeof(EditorObjectSelection), typeof(EditorGizmoSystem), typeof(EditorUndoRedoSystem));
            host.Frames(1);
        }

        [Fact]
        public void RandomYRotSkipsANullEntryAndTurnsOnlyTheYawAndMirrorKeepsTheParents()
        {
            using (TestHost host = new TestHost(null))
            {
                EditorSystems(host);
                GameObject box = new GameObject("box");
                box.transform.rotation = Quaternion.Euler(10f, 45f, 0f);
                // The null entry must be skipped. Only the yaw is random, so the test checks just
                // that x and z are kept.
                new ActionRandomYRot(new List<GameObject> { box, null }).Execute();
                Assert.Equal(10f, box.transform.eulerAngles.x, 2);
                Assert.Equal(0f, box.transform.eulerAngles.z, 2);

                Transform parent = new GameObject("parent").transform;
                box.transform.SetParent(parent);
                box.transform.position = new Vector3(3f, 0f, 0f);
                // A null listed first must not stop the mirror. x goes from 3 to -3 while the
                // parent stays the same.
                new ActionTransformMirror(new List<GameObject> { null, box }).Execute();
                Assert.Same(parent, box.transform.parent);
                Assert.Equal(-3f, box.transform.position.x, 3);
            }
        }

        [Fact]
        public void TransformWithNumbersMovesTheGizmoAndUndoMovesItBack()
        {
            using (TestHost host = new TestHost(null))
            {
                EditorSystems(host);
                GameObject a = new GameObject("a"), b = new GameObject("b");
                b.transform.position = new Vector3(4f, 0f, 0f);
                EditorObjectSelection.Instance.AddObjectToSelection(a, true);
                EditorObjectSelection.Instance.AddObjectToSelection(b, true);
                // The gizmo sits at the centre of the new positions: (0,2,0) and (8,2,0) give
                // (4,2,0).
                new ActionTransformWithNumbers(new List<GameObject> { a, b },
                    new List<Vector3> { new Vector3(0f, 2f, 0f), new Vector3(8f, 2f, 0f) },
                    new List<Quaternion> { Quaternion.Euler(0f, 90f, 0f), Quaternion.identity },
                    new List<Vector3> { Vector3.one * 2f, Vector3.one }).Execute();
                Assert.Equal(new Vector3(4f, 2f, 0f), EditorGizmoSystem.Instance.ActiveGizmo.transform.position);
                // Undo restores (0,0,0) and (4,0,0), so the gizmo returns to their centre,
                // (2,0,0).
                host.Run("hold LeftControl", "key Z", "release LeftControl");
                Assert.Equal(new Vector3(2f, 0f, 0f), EditorGizmoSystem.Instance.ActiveGizmo.transform.position);
            }
        }

        [Fact]
        public void AimBarTakesTheAmountLeftBeforeItStartedAndColoursTheCharge()
        {
            using (TestHost host = new TestHost(null))
            {
                // This is static and set before the component exists, so the first frame fills the
                // bar from it.
                AimUI.lastAimAmount = 0.3f;
                AimUI aim = new GameObject("aim").AddComponent<AimUI>();
                aim.aimView = new GameObject("bar").AddComponent<Image>();
                aim.reloadingColor = Color.red;
                aim.fullColor = Color.green;
                host.Frames(1);
                Assert.Equal(0.3f, aim.aimView.fillAmount);
                // Below a full charge the bar uses the reloading colour at four times scale. At 1
                // it turns to the full colour at normal scale.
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
                // The camera is assigned between 0.4 and 0.6 seconds in, not on the first frame.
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
            // Index 9 is past the end, so the value is appended, and the array holds two entries.
            array[9] = inner;
            string text = array.ToString();
            Assert.Equal("[\"a \\\"quoted\\\" word\",[\"b\"]]", text);
            // Output from ToJSON(0) must parse back to the same compact text.
            JSONNode back = JSONNode.Parse(array.ToJSON(0));
            Assert.Equal(2, back.Count);
            Assert.Equal(text, back.ToString());
            // Reading past the end yields a lazy creator, not null, while removing past the end
            // returns null.
            Assert.IsType<JSONLazyCreator>(back[5]);
            Assert.Null(back.Remove(5));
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
                // After its time the spawned copy is deactivated for its pool, not destroyed, so
                // it can still be read.
                timedRecycle first = prefab.GetComponent<timedRecycle>().Spawn();
                host.Run("wait 0.4");
                Assert.True(first.gameObject.activeSelf);
                host.Run("wait 0.2");
                Assert.False(first.gameObject.activeSelf);
            }
        }
    }
}
