/*
 * Shows one LevelEditorObject's preview sprite and, on a single left click, hands that object to
 * LevelEditor.SelectedPrefabToPalette. Right clicks and double clicks do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ObjAllSelectButton : MonoBehaviour
{
    public Image img;

    private LevelEditorObject myObject;

    /// <summary>
    /// levelEditorObj is dereferenced for its preview, so it must not be null; the stored object is
    /// what a later left click sends.
    /// </summary>
    public void SetEditorObject(LevelEditorObject levelEditorObj)
    {
        myObject = levelEditorObj;
        img.sprite = levelEditorObj.previewImage;
        img.enabled = true;
    }

    public void Click(BaseEventData data)
    {
        PointerEventData pointerData = data as PointerEventData;

        GameObject pressed = pointerData.pointerPress;

        if (pointerData.button == PointerEventData.InputButton.Left)
        {
            if (pointerData.clickCount == 1)
            {
                OnLeftSingleClick(pressed);
            }
        }
        else if (pointerData.button == PointerEventData.InputButton.Right)
        {
            if (pointerData.clickCount == 1)
            {
                OnRightSingleClick(pressed);
            }
        }
    }

    void OnLeftSingleClick(GameObject pressed)
    {
        LevelEditor.instance.SelectedPrefabToPalette(myObject);
    }

    void OnRightSingleClick(GameObject pressed)
    {
    }
}
