/*
 * One slot of the level editor's object palette. Setting editorObject updates the brush image, and
 * a single left click on a slot whose object has a Prefab marks it as the selected slot by tinting
 * its Button cyan. Empty slots, and any right click, ask LevelEditor to choose a prefab for the
 * slot. Every slot is kept in the static objPaletteButtons list, and the static selectedPalette
 * and originalUnselectedColor are shared by all slots.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ObjPaletteButton : MonoBehaviour
{
    public Image borderImg;
    public Image actualBrushImg;

    [HideInInspector]
    public Button b;

    /// <summary>
    /// Null when no slot is selected; DeselectAll and a second click on the selected slot reset it.
    /// </summary>
    public static ObjPaletteButton selectedPalette;

    public LevelEditorObject _editorObject;
    public LevelEditorObject editorObject
    {
        get
        {
            return _editorObject;
        }
        set
        {
            _editorObject = value;
            // A non-null object without a preview leaves the previous sprite and its enabled state
            // unchanged.
            if (_editorObject != null && _editorObject.previewImage != null)
            {
                actualBrushImg.sprite = _editorObject.previewImage;
                actualBrushImg.enabled = true;
            }

            if (_editorObject == null)
            {
                actualBrushImg.sprite = null;
                actualBrushImg.enabled = false;
            }
        }
    }

    public void SetEditorObject(LevelEditorObject levelEditorObj)
    {
        editorObject = levelEditorObj;
    }

    void Awake()
    {
        b = GetComponent<Button>();
        // The colour is static, so each Awake overwrites it and all slots restore to the last
        // value read.
        originalUnselectedColor = b.colors.normalColor;
    }

    void OnEnable()
    {
        if (!objPaletteButtons.Contains(this))
        {
            objPaletteButtons.Add(this);
        }
    }

    /// <summary>
    /// Removal happens only on destroy, so disabled slots stay listed and are still recoloured by
    /// DeselectAll.
    /// </summary>
    void OnDestroy()
    {
        if (objPaletteButtons.Contains(this))
        {
            objPaletteButtons.Remove(this);
        }
    }

    static public List<ObjPaletteButton> objPaletteButtons = new List<ObjPaletteButton>();

    static public Color originalUnselectedColor = Color.black;

    public static void DeselectAll()
    {
        for (int i = 0; i < objPaletteButtons.Count; i++)
        {
            // ColorBlock is a struct, so it is copied, edited and assigned back for the change to
            // reach the Button.
            var colors = objPaletteButtons[i].b.colors;
            colors.normalColor = originalUnselectedColor;
            objPaletteButtons[i].b.colors = colors;
        }
        selectedPalette = null;
    }

    private void SelectThis()
    {
        // Clicking the selected slot again toggles the selection off.
        if (selectedPalette == this)
        {
            DeselectAll();
            return;
        }
        for (int i = 0; i < objPaletteButtons.Count; i++)
        {
            var colors = b.colors;
            colors.normalColor = objPaletteButtons[i] != this ? originalUnselectedColor : Color.cyan;
            objPaletteButtons[i].b.colors = colors;
        }
        selectedPalette = this;
    }

    public void Click(BaseEventData data)
    {
        PointerEventData pointerData = data as PointerEventData;

        GameObject pressed = pointerData.pointerPress;

        if (pointerData.button == PointerEventData.InputButton.Left)
        {
            //SINGLE LEFT CLICK GOOD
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
        // A slot with no object or no Prefab behaves like a right click.
        if (editorObject != null && editorObject.Prefab != null)
        {
            SelectThis();
        }
        else
        {
            OnRightSingleClick(pressed);
        }
    }

    void OnRightSingleClick(GameObject pressed)
    {
        LevelEditor.instance.SelectPrefabForButton(this);
    }
}
