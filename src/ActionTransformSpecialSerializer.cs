/*
 * Records a change to an editable object's generic float, boolean and color fields as an undoable
 * action. The caller supplies both the old and the new values. Execute writes the new ones, pushes
 * them to the object's light through its special serializers and registers the action. Undo and
 * Redo write the old or new set and also refresh the inspector.
 */
using UnityEngine;

public class ActionTransformSpecialSerializer : RTEditor.IUndoableAndRedoableAction
{
	public GameObject _editableObject;
    float _oldFloatOne;
    float _oldFloatTwo;
    float _oldFloatThree;
    bool _oldBoolean;
    Color _oldColor;

    float _newFloatOne;
    float _newFloatTwo;
    float _newFloatThree;
    bool _newBoolean;
    Color _newColor;

    public ActionTransformSpecialSerializer(GameObject editableObject, float oldFloatOne, float oldFloatTwo, float oldFloatThree, bool oldBoolean, Color oldColor, float newFloatOne, float newFloatTwo, float newFloatThree, bool newBoolean, Color newColor)
	{
		this._editableObject = editableObject;

        _oldFloatOne = oldFloatOne;
        _oldFloatTwo = oldFloatTwo;
        _oldFloatThree = oldFloatThree;
        _oldBoolean = oldBoolean;
        _oldColor = oldColor;

		_newFloatOne = newFloatOne;
		_newFloatTwo = newFloatTwo;
		_newFloatThree = newFloatThree;
		_newBoolean = newBoolean;
		_newColor = newColor;
    }

	public void Undo()
	{
        // Acts only when the object's transform is still registered and the registered component
        // is not destroyed, which is what the bool conversion of a Unity object tests; otherwise
        // undo does nothing.
        if (EditableObject.editableDict.ContainsKey(_editableObject.transform) && (bool)EditableObject.editableDict[_editableObject.transform])
        {
			EditableObject.editableDict[_editableObject.transform].floatOne = _oldFloatOne;
			EditableObject.editableDict[_editableObject.transform].floatTwo = _oldFloatTwo;
			EditableObject.editableDict[_editableObject.transform].floatThree = _oldFloatThree;
			EditableObject.editableDict[_editableObject.transform].color = _oldColor;
			EditableObject.editableDict[_editableObject.transform].boolean = _oldBoolean;

			// Objects with no special serialization keep the values in their fields only; nothing
			// else is updated and the inspector is left as is.
			if(EditableObject.editableDict[_editableObject.transform].specialSerialization != EditableSpecialSerialization.None)
			{
				EditableObject.editableDict[_editableObject.transform].ExecuteSpecialSerializers(); 

				// Undo and Redo refresh the inspector, so inspector fields show the restored values
				// instead of the ones being undone or redone.
				LevelEditor.instance.SetInspectorFor(EditableObject.editableDict[_editableObject.transform]); 
			}
        }
    }


    public void Redo()
    {
		if(EditableObject.editableDict.ContainsKey(_editableObject.transform) && (bool)EditableObject.editableDict[_editableObject.transform])
		{
			EditableObject.editableDict[_editableObject.transform].floatOne = _newFloatOne;
			EditableObject.editableDict[_editableObject.transform].floatTwo = _newFloatTwo;
			EditableObject.editableDict[_editableObject.transform].floatThree = _newFloatThree;
			EditableObject.editableDict[_editableObject.transform].color = _newColor;
			EditableObject.editableDict[_editableObject.transform].boolean = _newBoolean;

			if (EditableObject.editableDict[_editableObject.transform].specialSerialization != EditableSpecialSerialization.None)
			{
				EditableObject.editableDict[_editableObject.transform].ExecuteSpecialSerializers();
				LevelEditor.instance.SetInspectorFor(EditableObject.editableDict[_editableObject.transform]);
			}
		}
	}


    /// <summary>
    /// Unlike Undo and Redo, this reads the registry without checking, so the object's transform
    /// must be registered or the lookup throws KeyNotFoundException.
    /// </summary>
    public void Execute()
    {

		EditableObject.editableDict[_editableObject.transform].floatOne = _newFloatOne;
		EditableObject.editableDict[_editableObject.transform].floatTwo = _newFloatTwo;
		EditableObject.editableDict[_editableObject.transform].floatThree = _newFloatThree;
		EditableObject.editableDict[_editableObject.transform].color = _newColor;
		EditableObject.editableDict[_editableObject.transform].boolean = _newBoolean;

		if (EditableObject.editableDict[_editableObject.transform].specialSerialization != EditableSpecialSerialization.None)
		{
			EditableObject.editableDict[_editableObject.transform].ExecuteSpecialSerializers();
		}  

		// Registration happens only here, so an action that is built but never executed is not in
		// the undo history.
		RTEditor.EditorUndoRedoSystem.Instance.RegisterAction(this);
    }
}
