/*
 * Mirrors a list of objects across the active gizmo's position as one undoable action. The
 * constructor captures each object's world position, rotation, local scale and parent. Execute
 * reflects the objects and registers the action with the undo system. Undo writes the captured
 * values back, and Redo repeats the reflection against wherever the gizmo is at that moment. Every
 * operation ends by refreshing the gizmo's position and rotation from the changed objects.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActionTransformMirror : RTEditor.IUndoableAndRedoableAction
{
	/// <summary>
	/// Holds the caller's list itself, not a copy, and the old-value lists below line up with it by
	/// index.
	/// </summary>
	List<GameObject> _editableObjects = new List<GameObject>();
	List<Vector3> _oldPositions = new List<Vector3>();
	List<Quaternion> _oldRotation = new List<Quaternion>();
	List<Vector3> _oldScales = new List<Vector3>();
	List<Vector3> _newPositions = new List<Vector3>();
	List<Quaternion> _newRotation = new List<Quaternion>();
	List<Vector3> _newScales = new List<Vector3>();
	List<Transform> _parents = new List<Transform>();


    public ActionTransformMirror(List<GameObject> editingObject)
	{
		this._editableObjects = editingObject;

		for(int i = 0; i < editingObject.Count; i++)
		{
			if(editingObject[i] != null)
			{
				_oldPositions.Add(editingObject[i].transform.position);
				_oldRotation.Add(editingObject[i].transform.rotation);
				_oldScales.Add(editingObject[i].transform.localScale);

				_parents.Add(editingObject[i].transform.parent);
			}
			else
			{
				// A null entry still gets placeholder old values and parent so the lists keep the
				// same indices as _editableObjects.
				_oldPositions.Add(Vector3.one);
				_oldRotation.Add(Quaternion.identity);
				_oldScales.Add(Vector3.one);
				_parents.Add(null);
			}
		}
	}


	/// <summary>
	/// Restores the world pose captured in the constructor. Parents are not touched here, since
	/// Execute and Redo already put each object back under its original parent.
	/// </summary>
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

		RTEditor.EditorGizmoSystem.Instance.EstablishActiveGizmoPosition();
		RTEditor.EditorGizmoSystem.Instance.UpdateActiveGizmoRotation();
	}


	/// <summary>
	/// Recomputes the mirror from the objects' current state and the gizmo's current position
	/// rather than replaying stored results, so it matches Execute step for step.
	/// </summary>
	public void Redo()
    {
        var temporaryParent = new GameObject("TemporaryParent");
        temporaryParent.transform.position = RTEditor.EditorGizmoSystem.Instance.ActiveGizmo.transform.position;

        for (int i = 0; i < this._editableObjects.Count; i++)
        {
            if (_editableObjects[i] != null)
            {
                _editableObjects[i].transform.SetParent(temporaryParent.transform);
            }
        }

        // Parenting kept each world pose, so each object now holds a local offset from the gizmo
        // point, and a -1 X scale on the parent reflects that offset. Example: with the gizmo at
        // x=2, an object at x=5 has local x=3 and lands at world x=-1.
        temporaryParent.transform.localScale = new Vector3(-1, 1, 1);

        _newPositions.Clear();
        _newRotation.Clear();
        _newScales.Clear();


		for (int i = 0; i < this._editableObjects.Count;i++)
		{
			if(_editableObjects[i] != null)
            {
                // Reparenting back restores the original hierarchy while keeping the mirrored
                // world pose, so the values recorded next are the mirrored result.
                _editableObjects[i].transform.SetParent(_parents[i]);
                _newPositions.Add(_editableObjects[i].transform.position);
                _newRotation.Add(_editableObjects[i].transform.rotation);
                _newScales.Add(_editableObjects[i].transform.localScale);

            }
        }

        // The helper object is needed only for the reflection; Destroy removes it at the end of
        // the frame.
        GameObject.Destroy(temporaryParent);

        RTEditor.EditorGizmoSystem.Instance.EstablishActiveGizmoPosition();
		RTEditor.EditorGizmoSystem.Instance.UpdateActiveGizmoRotation();
	}

    public void Execute()
    {
        var temporaryParent = new GameObject("TemporaryParent");
        temporaryParent.transform.position = RTEditor.EditorGizmoSystem.Instance.ActiveGizmo.transform.position;

        for (int i = 0; i < this._editableObjects.Count; i++)
        {
            if (_editableObjects[i] != null)
            {
                _editableObjects[i].transform.SetParent(temporaryParent.transform);
            }
        }

        temporaryParent.transform.localScale = new Vector3(-1, 1, 1);

        _newPositions.Clear();
        _newRotation.Clear();
        _newScales.Clear();


        for (int i = 0; i < this._editableObjects.Count; i++)
        {
            if (_editableObjects[i] != null)
            {
                _editableObjects[i].transform.SetParent(_parents[i]);
                _newPositions.Add(_editableObjects[i].transform.position);
                _newRotation.Add(_editableObjects[i].transform.rotation);
                _newScales.Add(_editableObjects[i].transform.localScale);

            }
        }

		GameObject.Destroy(temporaryParent);

        RTEditor.EditorGizmoSystem.Instance.EstablishActiveGizmoPosition();
        RTEditor.EditorGizmoSystem.Instance.UpdateActiveGizmoRotation();
        RTEditor.EditorUndoRedoSystem.Instance.RegisterAction(this);
    }

}
