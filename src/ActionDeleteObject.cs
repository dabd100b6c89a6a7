/*
 * Deletes a group of editable objects in a way that can be undone. At construction it stores, for
 * each one, its prefab (looked up by unique id), its id, its transform and its float, bool and
 * color values in parallel lists that share one index. Execute recycles the objects and registers
 * the action only if at least one was captured. Undo respawns each stored prefab with its saved
 * state. Redo recycles whatever instances Undo created.
 */
using System.Collections.Generic;
using UnityEngine;
using RTEditor;

public class ActionDeleteObject : IUndoableAndRedoableAction
{
    private List<EditableObject> _deletePrefab = new List<EditableObject>();
    private List<ushort> _addingUdid = new List<ushort>();
    private List<Vector3> _addPosition = new List<Vector3>();
    private List<Quaternion> _addRotation = new List<Quaternion>();
    private List<Vector3> _addScale = new List<Vector3>();
    public List<EditableObject> deleteObjectInScene = new List<EditableObject>();
    private List<float> floatone = new List<float>();
    private List<float> floattwo = new List<float>();
    private List<float> floatthree = new List<float>();
    private List<Color> color = new List<Color>();
    private List<bool> boolean = new List<bool>();
    
    /// <summary>
    /// The snapshot is taken here, before Execute, so it holds each object's state as it was before
    /// deletion.
    /// </summary>
    public ActionDeleteObject(List<GameObject> objToDelete)
    {
        for (int i = 0; i < objToDelete.Count; i++)
        {
            EditableObject script = objToDelete[i].GetComponent<EditableObject>();
            // Objects without an EditableObject are skipped in every list at once, so the indexes
            // stay aligned. For example, with three objects where one has no component, each list
            // gets two entries.
            if (script != null)
            {
                deleteObjectInScene.Add(script);
                _deletePrefab.Add(LevelSerializer.instance.GetObjectPrefabFromUniqueID(script.uniqueID));
                _addingUdid.Add(script.uniqueID);
                _addPosition.Add(script.transform.position);
                _addRotation.Add(script.transform.rotation);
                _addScale.Add(script.transform.localScale);
                floatone.Add(script.floatOne);
                floattwo.Add(script.floatTwo);
                floatthree.Add(script.floatThree);
                color.Add(script.color);
                boolean.Add(script.boolean);
            }
        }
    }

    public void Undo()
    {
        // Cleared so the list then holds only the new instances, and the next Redo recycles these
        // rather than the originals that were already recycled.
        deleteObjectInScene.Clear();
        for (int i = 0; i < _deletePrefab.Count; i++)
        {
            // A missing prefab is skipped, which can leave deleteObjectInScene shorter than the
            // stored lists; Redo only walks deleteObjectInScene, so it still lines up.
            if (_deletePrefab[i] != null)
            {
                EditableObject obj = _deletePrefab[i].Spawn();
                deleteObjectInScene.Add(obj);
                obj.uniqueID = _addingUdid[i];
                obj.editorObj = LevelSerializer.instance.GetLevelEditorObjectFormUniqueID(_addingUdid[i]);
                obj.transform.position = _addPosition[i];
                obj.transform.rotation = _addRotation[i];
                obj.transform.localScale = _addScale[i];
                obj.floatOne = floatone[i];
                obj.floatTwo = floattwo[i];
                obj.floatThree = floatthree[i];
                obj.boolean = boolean[i];
                obj.color = color[i];
                if (obj.specialSerialization != EditableSpecialSerialization.None)
                {
                    obj.ExecuteSpecialSerializers();
                }
            }
        }
        HierarchyButton.CleanHierarchyOfGarbage();
    }

    public void Redo()
    {
        // Walks from last to first and recycles each instance that is still alive.
        for (int i = deleteObjectInScene.Count -1; i >= 0 ; i--)
        {
            if (deleteObjectInScene[i] != null)
            {
                deleteObjectInScene[i].Recycle();
            }
        }
        HierarchyButton.CleanHierarchyOfGarbage();
    }


    public void Execute()
    {
        for (int i = deleteObjectInScene.Count - 1; i >= 0; i--)
        {
            if (deleteObjectInScene[i] != null)
            {
                deleteObjectInScene[i].Recycle();
            }
        }
        // An empty selection, or one with no editable objects, deletes nothing and leaves no entry
        // in the undo history.
        if (deleteObjectInScene.Count > 0)
            EditorUndoRedoSystem.Instance.RegisterAction(this);
        HierarchyButton.CleanHierarchyOfGarbage();
    }
}
