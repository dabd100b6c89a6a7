/*
 * Gives each selected object a random yaw while keeping its x and z Euler angles. The old and new
 * rotations are worked out once in the constructor, so Execute and every Redo apply the same
 * random result. Undo puts back the old rotations. After each step the active gizmo is moved and
 * turned to match.
 */
using UnityEngine;
using System.Collections.Generic;
using RTEditor;

public class ActionRandomYRot : IUndoableAndRedoableAction
{
    private List<GameObject> _editableObjects = new List<GameObject>();
    private List<Quaternion> _oldRotation = new List<Quaternion>();
    private List<Quaternion> _newRotation = new List<Quaternion>();

    public ActionRandomYRot(List<GameObject> editingObject)
    {
        // Keeps the caller's own list rather than a copy, so the rotation lists stay aligned only
        // while that list is left unchanged.
        this._editableObjects = editingObject;
        for(int i = 0; i < editingObject.Count; i++)
        {
            if(editingObject[i] != null)
            {
                _oldRotation.Add(editingObject[i].transform.rotation);
                // With int arguments, Random.Range returns a whole-number degree from 0 to 359.
                _newRotation.Add(Quaternion.Euler(editingObject[i].transform.rotation.eulerAngles.x, Random.Range(0,360), editingObject[i].transform.rotation.eulerAngles.z));
            }
            else
            {
                // Identity placeholders for null entries keep each rotation at the same index as
                // its object.
                _oldRotation.Add(Quaternion.identity);
                _newRotation.Add(Quaternion.identity);
            }
        }           
    }

    public void Undo()
    {
        for (int i = 0; i < _editableObjects.Count; i++)
        {
            if (_editableObjects[i] != null)
            {
                _editableObjects[i].transform.rotation = _oldRotation[i];
            }
        }

        // The gizmo is repositioned and rotated so it matches the changed selection.
        EditorGizmoSystem.Instance.EstablishActiveGizmoPosition();
        EditorGizmoSystem.Instance.UpdateActiveGizmoRotation();
    }

    public void Redo()
    {
        for (int i = 0; i < _editableObjects.Count; i++)
        {
            if (_editableObjects[i] != null)
            {
                _editableObjects[i].transform.rotation = _newRotation[i];
            }
        }
        EditorGizmoSystem.Instance.EstablishActiveGizmoPosition();
        EditorGizmoSystem.Instance.UpdateActiveGizmoRotation();
    }


    public void Execute()
    {
        for (int i = 0; i < _editableObjects.Count; i++)
        {
            if (_editableObjects[i] != null)
            {
                _editableObjects[i].transform.rotation = _newRotation[i];
            }
        }
        EditorGizmoSystem.Instance.EstablishActiveGizmoPosition();
        EditorGizmoSystem.Instance.UpdateActiveGizmoRotation();
        EditorUndoRedoSystem.Instance.RegisterAction(this);
    }
}
