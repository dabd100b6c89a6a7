/*
 * Applies caller-supplied world positions, rotations and local scales to a list of objects as one
 * undoable action. The constructor reads the current values as the undo state and keeps the
 * caller's new-value lists. Execute and Redo write the new values, and Execute also registers the
 * action. Undo writes the captured values back, and each operation finishes with a gizmo refresh.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActionTransformWithNumbers : RTEditor.IUndoableAndRedoableAction
{
	List<GameObject> _editableObjects = new List<GameObject>();
	List<Vector3> _oldPositions = new List<Vector3>();
	List<Quaternion> _oldRotation = new List<Quaternion>();
	List<Vector3> _oldScales = new List<Vector3>();
	List<Vector3> _newPositions = new List<Vector3>();
	List<Quaternion> _newRotation = new List<Quaternion>();
	List<Vector3> _newScales = new List<Vector3>();


    /// <summary>
    /// The new-value lists are indexed by the same i as editingObject, so each must have an entry
    /// at every index that holds a non-null object; null objects are skipped and their entries are
    /// never read.
    /// </summary>
    public ActionTransformWithNumbers(List<GameObject> editingObject, List<Vector3> newPositions, List<Quaternion> newRotations, List<Vector3> newScales)
	{
		this._editableObjects = editingObject;

		for(int i = 0; i < editingObject.Count; i++)
		{
			if(editingObject[i] != null)
			{
				_oldPositions.Add(editingObject[i].transform.position);
				_oldRotation.Add(editingObject[i].transform.rotation);
				_oldScales.Add(editingObject[i].transform.localScale);
			}
			else
			{
				_oldPositions.Add(Vector3.one);
				_oldRotation.Add(Quaternion.identity);
				_oldScales.Add(Vector3.one);
			}
		}

		// The lists are stored by reference, so changes the caller makes to them later also change
		// what Redo applies.
		_newPositions = newPositions;
		_newRotation = newRotations;
		_newScales = newScales;
	}


	public void Undo()
	{
		for (int i = 0; i < this._editableObjects.Count; i++)
		{
			if (_editableObjects[i] != null)
			{
				_editableObjects[i].transform.position = _oldPositions[i];
				_editableObjects[i].transform.rotation = _oldRotation[i];
				this._editableObjects[i].transform.localScale = this._oldScales[i];
			}
		}


		// Runs after every object has moved, so the gizmo is placed from the final poses.
		RTEditor.EditorGizmoSystem.Instance.EstablishActiveGizmoPosition();
		RTEditor.EditorGizmoSystem.Instance.UpdateActiveGizmoRotation();
	}


	public void Redo()
	{
		for (int i = 0; i < this._editableObjects.Count;i++)
		{
			if(_editableObjects[i] != null)
            {
                _editableObjects[i].transform.position = _newPositions[i];
                _editableObjects[i].transform.rotation = _newRotation[i];
                this._editableObjects[i].transform.localScale = this._newScales[i];
            }
        }
		RTEditor.EditorGizmoSystem.Instance.EstablishActiveGizmoPosition();
		RTEditor.EditorGizmoSystem.Instance.UpdateActiveGizmoRotation();
    }


    public void Execute()
    {
        for (int i = 0; i < this._editableObjects.Count; i++)
        {
			if(_editableObjects[i] != null)
            {
                _editableObjects[i].transform.position = _newPositions[i];
                _editableObjects[i].transform.rotation = _newRotation[i];
                _editableObjects[i].transform.localScale = _newScales[i];
            }
        }

        RTEditor.EditorGizmoSystem.Instance.EstablishActiveGizmoPosition();
        RTEditor.EditorGizmoSystem.Instance.UpdateActiveGizmoRotation();
        RTEditor.EditorUndoRedoSystem.Instance.RegisterAction(this);
    }

}
