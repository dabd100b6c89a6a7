/*
 * Lets RTEditor ask a child object whether it may be selected and, when it is picked, moves the
 * selection to the nearest parent holding an EditableObject. The remaining listener callbacks are
 * empty.
 */
using UnityEngine;

/// <summary>
/// Handles selection of a scene object through RTEditor.IRTEditorEventListener, redirecting the
/// selection to the parent editable object.
/// </summary>
public class SelectableObject : MonoBehaviour, RTEditor.IRTEditorEventListener
{
    public EditableObject editableObject;

    public bool OnCanBeSelected(RTEditor.ObjectSelectEventArgs selectEventArgs)
    {
        // With no editableObject assigned the object is always selectable; only an assigned one
        // with selectable false blocks it.
        if (editableObject != null)
        {
            if (!editableObject.selectable)
            {
                return false;
            }
        }
        return true;
    }

    public void OnSelected(RTEditor.ObjectSelectEventArgs selectEventArgs)
    {
        // When this object carries EditableObject itself, the selection is left as it is.
        if (!gameObject.GetComponent<EditableObject>())
        {

            RTEditor.EditorObjectSelection selection = RTEditor.EditorObjectSelection.Instance;

            GameObject parentEditableObject = RTEditor.GameObjectExtensions.GetFirstParentOfType<EditableObject>(transform.gameObject);
            // Removing the child before adding the parent keeps the child out of the final
            // selection.
            selection.RemoveObjectFromSelection(transform.gameObject, false);
            selection.AddObjectToSelection(parentEditableObject, false);
        }
    }

    public void OnDeselected(RTEditor.ObjectDeselectEventArgs deselectEventArgs)
    {
    }

    public void OnAlteredByTransformGizmo(RTEditor.Gizmo gizmo)
    {
    }

}
