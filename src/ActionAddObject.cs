/*
 * Records one object placement and replays it: it spawns an instance of a stored prefab, gives it
 * a fixed unique id and the editor record looked up from that id, then applies a saved position,
 * rotation and scale and the prefab's float, bool and color values. DoExecute does this the first
 * time, registers the action with the undo system and selects the new object. Undo deselects and
 * recycles the live instance. Redo spawns a new one the same way. addingObjectInScene always
 * points at the instance from the latest Execute or Redo.
 */
using UnityEngine;
using RTEditor;

public class ActionAddObject : IUndoableAndRedoableAction
{
    private EditableObject _addingPrefab;
    private ushort _addingUdid;
    private Vector3 _addPosition;
    private Quaternion _addRotation;
    private Vector3 _addScale;
    /// <summary>
    /// Reassigned on every Redo, so a reference held elsewhere to an earlier instance goes stale
    /// once Undo recycles it.
    /// </summary>
    public EditableObject addingObjectInScene;
    public ActionAddObject(EditableObject addingPrefab, ushort addingUdid, Vector3 addPos, Quaternion addRotation, Vector3 addScale)
    {
        this._addingPrefab = addingPrefab;
        this._addingUdid = addingUdid;
        this._addPosition = addPos;
        this._addRotation = addRotation;
        this._addScale = addScale;
    }

    public void Undo()
    {
        if (EditorObjectSelection.Instance.SelectedGameObjects.Contains(addingObjectInScene.gameObject))
            EditorObjectSelection.Instance.RemoveObjectFromSelection(addingObjectInScene.gameObject, false);

        if (addingObjectInScene != null)
            addingObjectInScene.Recycle();

        // Runs after recycling so hierarchy entries for the removed instance are cleaned up.
        HierarchyButton.CleanHierarchyOfGarbage();
    }

    public void Redo()
    {
        // Redo spawns a fresh instance rather than reusing the recycled one, and it does not
        // register the action again, so the undo history gets no duplicate entry.
        addingObjectInScene = _addingPrefab.Spawn();
        EditorObjectSelection.Instance.AddObjectToSelection(addingObjectInScene.gameObject, true);
        // The id is the one passed in at construction, so every respawn gets the same id and the
        // same editor record.
        addingObjectInScene.uniqueID = _addingUdid;
        addingObjectInScene.editorObj = LevelSerializer.instance.GetLevelEditorObjectFormUniqueID(_addingUdid);
        addingObjectInScene.transform.position = _addPosition;
        addingObjectInScene.transform.rotation = _addRotation;
        addingObjectInScene.transform.localScale = _addScale;
        addingObjectInScene.floatOne = _addingPrefab.floatOne;
        addingObjectInScene.floatTwo = _addingPrefab.floatTwo;
        addingObjectInScene.floatThree = _addingPrefab.floatThree;
        addingObjectInScene.boolean = _addingPrefab.boolean;
        addingObjectInScene.color = _addingPrefab.color;
        // Special serializers run only after the values above are set, so they work on the
        // restored data.
        if(addingObjectInScene.specialSerialization != EditableSpecialSerialization.None)
        {
            addingObjectInScene.ExecuteSpecialSerializers();
        }
        HierarchyButton.CleanHierarchyOfGarbage();

    }


    public void Execute()
    {
        DoExecute();
    }

    /// <summary>
    /// Returns the spawned GameObject, so the caller gets the new object as well as the undo entry.
    /// </summary>
    public GameObject DoExecute()
    {
        addingObjectInScene = _addingPrefab.Spawn();

        addingObjectInScene.uniqueID = _addingUdid;
        addingObjectInScene.editorObj = LevelSerializer.instance.GetLevelEditorObjectFormUniqueID(_addingUdid);
        addingObjectInScene.transform.position = _addPosition;
        addingObjectInScene.transform.rotation = _addRotation;
        addingObjectInScene.transform.localScale = _addScale;
        addingObjectInScene.floatOne = _addingPrefab.floatOne;
        addingObjectInScene.floatTwo = _addingPrefab.floatTwo;
        addingObjectInScene.floatThree = _addingPrefab.floatThree;
        addingObjectInScene.boolean = _addingPrefab.boolean;
        addingObjectInScene.color = _addingPrefab.color;
        if (addingObjectInScene.specialSerialization != EditableSpecialSerialization.None)
        {
            addingObjectInScene.ExecuteSpecialSerializers();
        }
        HierarchyButton.CleanHierarchyOfGarbage();

        // Registration happens here only once, before the object is selected, so the undo system
        // holds this instance before any selection change.
        EditorUndoRedoSystem.Instance.RegisterAction(this);
        EditorObjectSelection.Instance.AddObjectToSelection(addingObjectInScene.gameObject, true);

        return addingObjectInScene.gameObject;
    }
}
