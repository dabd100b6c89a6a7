// Stand-in for Runtime Transform Gizmos (RTEditor), the parts that are not in src/RTEditor/: a small working
// replacement. The selection keeps the selected objects, asks the IRTEditorEventListener components of an
// object before selecting it and tells them when it is selected or deselected. The undo system keeps undo
// and redo stacks: Ctrl+Z undoes and Ctrl+Y redoes in its Update. The gizmo system holds the gizmo type,
// pivot and space, and an active gizmo placed on the selection. Nothing is drawn; a left click in the view
// selects what the mouse points at through the main camera and the physics stand-in.
using System.Collections.Generic;
using UnityEngine;

namespace RTEditor
{
    public enum GizmoType { Translation, Rotation, Scale, VolumeScale }

    public enum TransformPivotPoint { Center, MeshPivot }

    public enum TransformSpace { Global, Local }

    public class ObjectSelectEventArgs { }

    public class ObjectDeselectEventArgs { }

    public interface IRTEditorEventListener
    {
        bool OnCanBeSelected(ObjectSelectEventArgs selectEventArgs);
        void OnSelected(ObjectSelectEventArgs selectEventArgs);
        void OnDeselected(ObjectDeselectEventArgs deselectEventArgs);
        void OnAlteredByTransformGizmo(Gizmo gizmo);
    }

    public interface IUndoableAndRedoableAction
    {
        void Undo();
        void Redo();
    }

    public static class GameObjectExtensions
    {
        /// <summary>The nearest parent (not the object itself) that has a T, or null.</summary>
        public static GameObject GetFirstParentOfType<T>(this GameObject gameObject) where T : Component
        {
            for (Transform t = gameObject.transform.parent; t != null; t = t.parent)
                if (t.GetComponent<T>() != null) return t.gameObject;
            return null;
        }
    }

    /// <summary>The runtime editor's root object; the level editor turns it on and off.</summary>
    public class RuntimeEditorApplication : MonoBehaviour { }

    public class ObjectSelectionSettings
    {
        public int SelectableLayers = ~0;
    }

    public class EditorObjectSelection : MonoSingletonBase<EditorObjectSelection>
    {
        readonly List<GameObject> selected = new List<GameObject>();
        readonly ObjectSelectionSettings settings = new ObjectSelectionSettings();

        public ObjectSelectionSettings ObjectSelectionSettings { get { return settings; } }
        public List<GameObject> SelectedGameObjects { get { return selected; } }
        public int NumberOfSelectedObjects { get { return selected.Count; } }
        public GameObject LastSelectedGameObject { get { return selected.Count > 0 ? selected[selected.Count - 1] : null; } }

        /// <summary>Selects the object if it is on a selectable layer and its listeners allow it.
        /// Selection changes are not recorded for undo.</summary>
        public void AddObjectToSelection(GameObject gameObj, bool allowUndoRedo)
        {
            if (gameObj == null || selected.Contains(gameObj) || (settings.SelectableLayers & (1 << gameObj.layer)) == 0) return;
            ObjectSelectEventArgs args = new ObjectSelectEventArgs();
            foreach (IRTEditorEventListener l in gameObj.GetComponents<IRTEditorEventListener>())
                if (!l.OnCanBeSelected(args)) return;
            selected.Add(gameObj);
            foreach (IRTEditorEventListener l in gameObj.GetComponents<IRTEditorEventListener>()) l.OnSelected(args);
        }

        public void RemoveObjectFromSelection(GameObject gameObj, bool allowUndoRedo)
        {
            if (!selected.Remove(gameObj) || gameObj == null) return;
            ObjectDeselectEventArgs args = new ObjectDeselectEventArgs();
            foreach (IRTEditorEventListener l in gameObj.GetComponents<IRTEditorEventListener>()) l.OnDeselected(args);
        }

        public void ClearSelection(bool allowUndoRedo)
        {
            foreach (GameObject go in selected.ToArray()) RemoveObjectFromSelection(go, allowUndoRedo);
        }

        /// <summary>A left click selects the object under the mouse (with Ctrl held, adds it or takes it out); a
        /// click on nothing clears the selection (unless Ctrl is held).</summary>
        void Update()
        {
            if (!Input.GetMouseButtonDown(0) || Camera.main == null) return;
            bool ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            RaycastHit hit;
            GameObject picked = Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, settings.SelectableLayers & ~(1 << 2)) ? hit.collider.gameObject : null;
            if (ctrl && picked != null && selected.Contains(picked)) RemoveObjectFromSelection(picked, true);
            else
            {
                if (!ctrl) ClearSelection(true);
                AddObjectToSelection(picked, true);
            }
        }
    }

    public class EditorUndoRedoSystem : MonoSingletonBase<EditorUndoRedoSystem>
    {
        readonly Stack<IUndoableAndRedoableAction> undo = new Stack<IUndoableAndRedoableAction>();
        readonly Stack<IUndoableAndRedoableAction> redo = new Stack<IUndoableAndRedoableAction>();

        /// <summary>Records a done action; whatever was undone before can no longer be redone.</summary>
        public void RegisterAction(IUndoableAndRedoableAction action)
        {
            undo.Push(action);
            redo.Clear();
        }

        void Update()
        {
            if (!Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl)) return;
            if (Input.GetKeyDown(KeyCode.Z) && undo.Count > 0)
            {
                IUndoableAndRedoableAction a = undo.Pop();
                a.Undo();
                redo.Push(a);
            }
            else if (Input.GetKeyDown(KeyCode.Y) && redo.Count > 0)
            {
                IUndoableAndRedoableAction a = redo.Pop();
                a.Redo();
                undo.Push(a);
            }
        }
    }

    /// <summary>A transform gizmo: it draws nothing; its transform is where the gizmo would be.</summary>
    public class Gizmo : MonoBehaviour { }

    public class EditorGizmoSystem : MonoSingletonBase<EditorGizmoSystem>
    {
        Gizmo gizmo;

        public GizmoType ActiveGizmoType { get; private set; }
        public TransformPivotPoint TransformPivotPoint { get; private set; }
        public TransformSpace TransformSpace { get; private set; }

        public Gizmo ActiveGizmo
        {
            get
            {
                if (gizmo == null)
                {
                    gizmo = new GameObject("Gizmo").AddComponent<Gizmo>();
                    gizmo.transform.SetParent(transform, false);
                }
                return gizmo;
            }
        }

        public void ChangeActiveGizmo(GizmoType gizmoType) { ActiveGizmoType = gizmoType; }
        public void ChangeTransformPivotPoint(TransformPivotPoint pivot) { TransformPivotPoint = pivot; EstablishActiveGizmoPosition(); }
        public void ChangeTransformSpace(TransformSpace space) { TransformSpace = space; UpdateActiveGizmoRotation(); }

        void Update()
        {
            EstablishActiveGizmoPosition();
            UpdateActiveGizmoRotation();
        }

        /// <summary>Places the gizmo on the last selected object (mesh pivot) or at the centre of the
        /// selection's positions (center).</summary>
        public void EstablishActiveGizmoPosition()
        {
            EditorObjectSelection selection = EditorObjectSelection.Instance;
            if (selection == null || selection.NumberOfSelectedObjects == 0) return;
            if (TransformPivotPoint == TransformPivotPoint.MeshPivot)
            {
                ActiveGizmo.transform.position = selection.LastSelectedGameObject.transform.position;
                return;
            }
            Vector3 min = selection.LastSelectedGameObject.transform.position, max = min;
            foreach (GameObject go in selection.SelectedGameObjects)
                if (go != null) { min = Vector3.Min(min, go.transform.position); max = Vector3.Max(max, go.transform.position); }
            ActiveGizmo.transform.position = (min + max) / 2f;
        }

        /// <summary>Turns the gizmo with the last selected object in local space, to the world axes in global space.</summary>
        public void UpdateActiveGizmoRotation()
        {
            EditorObjectSelection selection = EditorObjectSelection.Instance;
            bool local = TransformSpace == TransformSpace.Local && selection != null && selection.LastSelectedGameObject != null;
            ActiveGizmo.transform.rotation = local ? selection.LastSelectedGameObject.transform.rotation : Quaternion.identity;
        }
    }

    public class EditorCameraBackground
    {
        public bool IsVisible;
    }

    public class EditorCamera : MonoSingletonBase<EditorCamera>
    {
        readonly EditorCameraBackground background = new EditorCameraBackground();

        public EditorCameraBackground Background { get { return background; } }
        public Camera Camera { get { return GetComponent<Camera>(); } }
    }
}
