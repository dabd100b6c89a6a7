/*
 * Represents one row of the editor's hierarchy list, tying a button to a scene object. Static
 * collections track every enabled button and the objects the buttons show. Clicks change the
 * editor selection. UpdateSelectedColors makes selected rows opaque and the rest faint.
 * CleanHierarchyOfGarbage recycles rows whose object is gone or inactive, then asks the level
 * editor to add new buttons.
 */
using System.Collections.Generic;
using RTEditor;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
#pragma warning disable 0414

public class HierarchyButton : MonoBehaviour
{
    public static List<HierarchyButton> hierarchyButtons = new List<HierarchyButton>();
    public static HashSet<GameObject> hierarchyObjects = new HashSet<GameObject>();

    public GameObject correspondentGameObject;
    public Image backgroundImage;
    public TextMeshProUGUI textNameLabel;

    /// <summary>
    /// The thresholds rewrite a color only when its alpha is far from the target. A selected row at
    /// alpha 0.95 is left alone and one at 0.5 goes to 1, while an unselected row goes to 0.1 only
    /// when its alpha is above 0.2.
    /// </summary>
    public static void UpdateSelectedColors()
    {
        for(int i = 0; i < hierarchyButtons.Count;i++)
        {
            if(EditorObjectSelection.Instance.SelectedGameObjects.Contains(hierarchyButtons[i].correspondentGameObject))
            {
                Color tmp = hierarchyButtons[i].backgroundImage.color;

                if(tmp.a < 0.9f)
                {
                    hierarchyButtons[i].backgroundImage.color = Get.SetAlpha(hierarchyButtons[i].backgroundImage.color, 1);
                }
            }
            else
            {
                if(hierarchyButtons[i].backgroundImage.color.a > 0.2f)
                {
                    hierarchyButtons[i].backgroundImage.color = Get.SetAlpha(hierarchyButtons[i].backgroundImage.color, 0.1f);
                }
            }
        }
    }

    public static void CleanHierarchyOfGarbage()
    {
        Debug.Log("Clean hierarchy of garbage");

        // Walking backwards keeps the indices still to be visited valid if entries are removed
        // from the list during the loop.
        for (int i = hierarchyButtons.Count - 1; i >= 0; i--)
        {
            Debug.Log("Checking " + hierarchyButtons[i] + " " + i);

            // Unity's null check also catches destroyed objects, so rows for deleted objects and
            // rows for hidden objects are both recycled.
            if ( hierarchyButtons[i].correspondentGameObject == null ||
                !hierarchyButtons[i].correspondentGameObject.activeInHierarchy)
            {
                Debug.Log("Found " + hierarchyButtons[i] + " " + i + " to be null or hidden so recycle button");
                hierarchyButtons[i].Recycle();
            }
        }

        LevelEditor.instance.AddNewHierarchyButtons();
	}

    void OnEnable()
    {
        if(!hierarchyButtons.Contains(this))
        {
            hierarchyButtons.Add(this);
        }
    }

    /// <summary>
    /// A null object leaves the label unchanged, and an earlier object is not removed from
    /// hierarchyObjects here; only OnDisable removes the current one.
    /// </summary>
    public void SetGameObject(GameObject newObject)
    {
        correspondentGameObject = newObject;

        if(correspondentGameObject != null)
        {
            if(!hierarchyObjects.Contains(correspondentGameObject))
            {
                hierarchyObjects.Add(correspondentGameObject);
            }

            textNameLabel.text = newObject.name;
        }
    }

    void OnDisable()
    {
        if (hierarchyButtons.Contains(this))
        {
            hierarchyButtons.Remove(this);
        }

        if(correspondentGameObject != null)
        {
            if (hierarchyObjects.Contains(correspondentGameObject))
            {
                hierarchyObjects.Remove(correspondentGameObject);
            }
        }
    }

    public void ClickButton()
    {
        if(correspondentGameObject != null)
        {
            // Clicking an object on this layer first turns spawn areas on if they are hidden.
            if (correspondentGameObject.layer == 14)
            {
                if (!LevelEditor.instance.showSpawnAreas)
                {
                    LevelEditor.instance.ToggleSpawnArea();
                }
            }

            // Left Control toggles this one object in or out of the selection. Without it,
            // clicking an already selected object narrows a multi-selection to that object, or
            // clears the selection if it was the only one. Clicking an unselected object replaces
            // the selection with it.
            if (EditorObjectSelection.Instance.SelectedGameObjects.Contains(correspondentGameObject))
            {
                if (Input.GetKey(KeyCode.LeftControl))
                {
                    EditorObjectSelection.Instance.RemoveObjectFromSelection(correspondentGameObject, true);
                }
                else
                {
                    if (EditorObjectSelection.Instance.SelectedGameObjects.Count > 1)
                    {
                        EditorObjectSelection.Instance.ClearSelection(true);
                        EditorObjectSelection.Instance.AddObjectToSelection(correspondentGameObject, true);
                    }
                    else
                    {
                        EditorObjectSelection.Instance.ClearSelection(true);
                    }
                }
            }
            else
            {
                if (Input.GetKey(KeyCode.LeftControl))
                {
                    EditorObjectSelection.Instance.AddObjectToSelection(correspondentGameObject, true);
                }
                else
                {
                    EditorObjectSelection.Instance.ClearSelection(true);
                    EditorObjectSelection.Instance.AddObjectToSelection(correspondentGameObject, true);
                }
            }

        }
    }
}
