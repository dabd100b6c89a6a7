/*
 * Marks an object as editable in the level editor and keeps static registries of every enabled
 * instance, keyed by transform so the undo actions and the selection code can look them up. Awake
 * caches the child transforms with their layers, renderers and materials, so selection can move
 * every child to one layer and deselection can restore the recorded layers. The generic float,
 * boolean and color fields double as storage for light settings, copied in by
 * GetDefaultsSpecialSerialization and back out by ExecuteSpecialSerializers. The selection
 * callbacks redirect selection to the registered object and refresh the hierarchy buttons.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using RTEditor;
using TinyJSON;
#pragma warning disable 0414

public class EditableObject : MonoBehaviour, IRTEditorEventListener
{
    /// <summary>
    /// Selection callbacks refresh the hierarchy UI only while fewer than this many objects are
    /// selected: with 99 selected it refreshes, with 100 it does not.
    /// </summary>
    const int NUMBER_OF_SELECTED_OBJECT_THRESHOLD_FOR_PERFORMANCE = 100;

    public static List<EditableObject> editableObjects = new List<EditableObject>();
	public static Dictionary<Transform, EditableObject> editableDict = new Dictionary<Transform, EditableObject>();
	public ushort uniqueID;

	public EditableSpecialSerialization specialSerialization;

    public bool deletable = true;
    public bool selectable = true;
	public bool spawnArea = false;

	public string floatOneLabelText = string.Empty;
	public string floatTwoLabelText = string.Empty;
	public string floatThreeLabelText = string.Empty;
	public string booleanLabelText = string.Empty;

	public bool serializeColor = false;
	public string colorLabelText = "Color";

	public float floatOne = 0;
    public float floatTwo = 0;
    public float floatThree = 0;
    public bool boolean = false;
    public Color color = Color.clear;

	[HideInInspector]
    public Collider col;
	[HideInInspector]
	public Vector3 objectScreenPos;
	[HideInInspector]
	public Vector3 objectOffset;

	public float yOffset = 0;

	[HideInInspector]
	public Vector3 originalScale;

	Renderer[] rend = new Renderer[0];
	Transform[] objs = new Transform[0];
	Material[][] mats = new Material[0][];
	int[] originalLayers = new int[0];
	Renderer[] _renderer = new Renderer[0];

    [HideInInspector]
    public bool visuallySelected = false;

    public LevelEditorObject editorObj;


    /// <summary>
    /// Fetched lazily and cached. An object with no renderers gets back an empty array, so the
    /// search runs again on every access.
    /// </summary>
    public Renderer[] mRenderers
	{
		get
		{
			if (_renderer.Length <= 0)
			{
				_renderer = gameObject.GetComponentsInChildren<Renderer>();
			}
			return _renderer;
		}
	}


    /// <summary>
    /// Returns null both for unregistered transforms and for registered ones whose component has
    /// selectable turned off.
    /// </summary>
    public static EditableObject GetEditable(Transform t)
    {
        if (editableDict.ContainsKey(t) && editableDict[t].selectable)
        {
            return editableDict[t];
        }
        else
            return null;
    }


	void OnEnable()
	{
		if(!editableObjects.Contains(this))
		{
			editableObjects.Add(this);
		}

		// Indexer assignment overwrites any existing entry instead of throwing on a duplicate key.
		editableDict[transform] = this;
    }

    void OnDisable()
    {
        if(editableObjects.Contains(this))
        {
            editableObjects.Remove(this);
        }

        if(editableDict.ContainsKey(transform))
        {
            editableDict.Remove(transform);
        }
    }

    void Awake()
    {
        originalScale = transform.localScale;

        // GetComponentsInChildren includes this object's own transform. originalLayers is filled
        // in the same order, so VisualDeselection can restore by index. Children added after Awake
        // are not in these arrays.
        objs = GetComponentsInChildren<Transform>();
        originalLayers = new int[objs.Length];

        for (int i = 0; i < objs.Length; i++)
        {
            originalLayers[i] = objs[i].gameObject.layer;
		    if(objs[i].GetComponent<SelectableObject>() == null)
            {
                objs[i].gameObject.AddComponent<SelectableObject>();
            }
        }

        rend = gameObject.GetComponentsInChildren<Renderer>();

        mats = new Material[rend.Length][];
        for (int i = 0; i < mats.Length; i++)
        {
            mats[i] = rend[i].sharedMaterials;
        }

        col = GetComponent<Collider>();

        // Only objects on these two layers get a NavMeshSourceTag, and only when one is missing.
        if(gameObject.layer == 9
        || gameObject.layer == 13)
        {
            NavMeshSourceTag nmsMod = GetComponent<NavMeshSourceTag>();

            if (nmsMod == null)
            {
                gameObject.AddComponent<NavMeshSourceTag>();
            }
        }
    }

    public void Select()
    {
        // Appends without checking membership, unlike Deselect, so each call adds another entry.
        LevelEditor.instance.selectedObjList.Add(this);
        VisualSelection();
    }

    public void VisualSelection()
    {
        for (int i = 0; i < objs.Length; i++)
        {
            objs[i].gameObject.layer = 2;
        }

        visuallySelected = true;
    }

    public void Deselect()
    {
        if(LevelEditor.instance.selectedObjList.Contains(this))
        {
            LevelEditor.instance.selectedObjList.Remove(this);
        }

        VisualDeselection();
    }

    public void VisualDeselection()
    {
        for (int i = 0; i < objs.Length; i++)
        {
            objs[i].gameObject.layer = originalLayers[i];
        }

        visuallySelected = false;
    }


	public void GetDefaultsSpecialSerialization()
	{
		switch(specialSerialization)
		{
			case EditableSpecialSerialization.DirectionalLight:

				Light dltmp = GetComponent<Light>();
				floatOne = dltmp.intensity;
				floatTwo = dltmp.shadowStrength;
				color = dltmp.color;
				// Only Soft shadows map to true, so a light with Hard shadows reads as false and
				// ExecuteSpecialSerializers would then set its shadows to None.
				boolean = dltmp.shadows == LightShadows.Soft ? true : false;

			break;

			// Point lights use all three floats (intensity, range, then shadow strength), whereas
			// directional lights leave floatThree unchanged.
			case EditableSpecialSerialization.PointLight:

				Light pltmp = GetComponent<Light>();
				floatOne = pltmp.intensity;
				floatTwo = pltmp.range;
				floatThree = pltmp.shadowStrength;
				color = pltmp.color;
				boolean = pltmp.shadows == LightShadows.Soft ? true : false;

			break;
		}
	}

	public void ExecuteSpecialSerializers()
	{
		// Reverses GetDefaultsSpecialSerialization using the same field mapping; any other
		// serialization value changes nothing.
		switch(specialSerialization)
		{
			case EditableSpecialSerialization.DirectionalLight:

				Light dltmp = GetComponent<Light>();
				dltmp.intensity = floatOne;
				dltmp.shadowStrength = floatTwo;
				dltmp.color = color;
				dltmp.shadows = boolean ? LightShadows.Soft : LightShadows.None;

			break;

			case EditableSpecialSerialization.PointLight:

				Light pltmp = GetComponent<Light>();
				pltmp.intensity = floatOne;
				pltmp.range = floatTwo;
				pltmp.shadowStrength = floatThree;
				pltmp.color = color;
				pltmp.shadows = boolean ? LightShadows.Soft : LightShadows.None; 

			break;
		}
	}

    public bool OnCanBeSelected(ObjectSelectEventArgs selectEventArgs)
    {
        return selectable;
    }

    public void OnSelected(ObjectSelectEventArgs selectEventArgs)
    {
        // This object's transform is missing from the registry while the component is disabled; in
        // that case the selection is moved from this object to the one returned by
        // GetFirstParentOfType.
        if(!editableDict.ContainsKey(gameObject.transform))
        {
            EditorObjectSelection editorSelection = EditorObjectSelection.Instance;
            GameObject editableObject = gameObject.GetFirstParentOfType<EditableObject>();

            editorSelection.RemoveObjectFromSelection(gameObject, false);
            editorSelection.AddObjectToSelection(editableObject, false);
        }

        if(RTEditor.EditorObjectSelection.Instance.NumberOfSelectedObjects < NUMBER_OF_SELECTED_OBJECT_THRESHOLD_FOR_PERFORMANCE)
        {
            HierarchyButton.UpdateSelectedColors();
            LevelEditor.instance.AddNewHierarchyButtons();
        }
    }

    public void OnDeselected(ObjectDeselectEventArgs deselectEventArgs)
    {
        if(RTEditor.EditorObjectSelection.Instance.NumberOfSelectedObjects < NUMBER_OF_SELECTED_OBJECT_THRESHOLD_FOR_PERFORMANCE)
        {
            HierarchyButton.UpdateSelectedColors();
            LevelEditor.instance.AddNewHierarchyButtons();
        }
    }

    public void OnAlteredByTransformGizmo(Gizmo gizmo)
    {
    }
}
