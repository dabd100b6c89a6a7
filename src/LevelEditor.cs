/*
 * Runs the in-game level editor scene. Awake builds one palette button and one select-all button
 * for each entry in the serializer's object list, then starts an empty map. Update polls keyboard
 * shortcuts and, on timers, keeps the transform panel, hierarchy list and extended inspector in
 * step with the selection that EditorObjectSelection holds. Edits are not written to transforms
 * directly: adding, deleting, moving, mirroring, random rotation and inspector changes each build
 * an action object and call Execute. Photon runs in offline mode with a local room, so play mode
 * can spawn and destroy the player through PhotonNetwork. The load, save and workshop methods scan
 * level folders and chain popups through callbacks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using UnityEngine.UI;
using System.Linq;
using TMPro;
using EasyEditor;
using RTEditor;
using UnityEngine.UI.Extensions;
using UnityEngine.SceneManagement;
using WhatTheBox;
using TorsaNex.Steam.Data;
using TorsaNex.uMyGUI;
using TorsaNex.Steam.UI;
using TorsaNex.Steam;
using Steamworks;

/// <summary>
/// Other scripts reach the editor through the static instance field, which Awake sets. Deriving
/// from PunBehaviour lets the class override Photon callbacks such as OnJoinedRoom.
/// </summary>
public class LevelEditor : Photon.PunBehaviour {
    /// <summary>
    /// Used by the per-frame mouse ray that tracks groundMousePosition, and in play mode to place
    /// players back on the ground.
    /// </summary>
    [Inspector(group = "Setup")]
    public LayerMask groundEnvLayerMask;
    [Inspector(group = "Setup")]
    public LayerMask selectableLayerMask;
    float lastTriedToGetToolHelper;

    /// <summary>
    /// Cached Camera.main
    /// </summary>
    [HideInInspector]
    public Camera cam;
    /// <summary>
    /// Awake assigns this, so it points to the most recently awoken editor.
    /// </summary>
    public static LevelEditor instance;

    /// <summary>
    /// Decides which branch Update takes. playing skips all editor input, addingObject is forced
    /// while addingObjectInScene is set, and moving, rotating and scaling fall back to viewing once
    /// nothing is selected.
    /// </summary>
    private State currentState;
    /// <summary>
    /// Holds the JSON of the last copy. It is kept after a paste, so the same content can be pasted
    /// again.
    /// </summary>
    private string clipboardJson;

    [Tooltip("The prefab to use for representing the player")]
    public CPlayerManager playerPrefab;

    protected Vector3 hidePosition = new Vector3(0, -100000, 0);
    protected Vector3 lastCameraPos = Vector3.zero;

    /// <summary>
    /// Start sets moving, StartPlayer sets playing, and Update moves between addingObject and
    /// viewing.
    /// </summary>
    public enum State {
        moving,
        rotating,
        scaling,
        addingObject,
        deleting,
        viewing,
        playing
    }

    /// <summary>
    /// When this is non-null, Update forces the addingObject state and Q turns it about Y in 45
    /// degree steps.
    /// </summary>
    private EditableObject addingObjectInScene;
    private ObjPaletteButton currentlySelectingButton;

    /// <summary>
    /// Returns the prefab of the palette button currently selected, or null when no palette button
    /// is selected.
    /// </summary>
    private EditableObject addingObjectPrefab {
        get {
            if (ObjPaletteButton.selectedPalette != null) {
                return ObjPaletteButton.selectedPalette.editorObject.Prefab;
            } else return null;
        }
    }

    public ObjAllSelectButton AllSelectPrefab;

    public ObjPaletteButton PaletteButtonPrefab;
    public LoadLevelButton LoadLevelButtonPrefab;

    /// <summary>
    /// Update's ground raycast checks it, and ToggleSpawnArea prunes spawn-area entries from it.
    /// Start empties it.
    /// </summary>
    public List<EditableObject> selectedObjList = new List<EditableObject>();

    public GameObject levelEditorMenu;

    public Transform TransformPanel;
    public TMP_InputField tmPosXInput;
    public TMP_InputField tmPosYInput;
    public TMP_InputField tmPosZInput;
    public TMP_InputField tmRotXInput;
    public TMP_InputField tmRotYInput;
    public TMP_InputField tmRotZInput;
    public TMP_InputField tmScaleXInput;
    public TMP_InputField tmScaleYInput;
    public TMP_InputField tmScaleZInput;

    /// <summary>
    /// The last point where the mouse ray hit the ground layers. OnDrawGizmos draws it as a yellow
    /// sphere.
    /// </summary>
    private Vector3 groundMousePosition = Vector3.zero;
    public TextMeshProUGUI selectedObjectsText;
    /// <summary>
    /// Update uses this and the next field to throttle work: the selection text every 0.3 s, the
    /// hierarchy scan every 1 s.
    /// </summary>
    private float lastTimeUpdatedSelectedText;
    private float lastTimeCheckedIfShouldAddToHierarchy;

    public Transform bottomPaletteGrid;
    public Transform allSelectGrid;
    public Transform LoadSceneGrid;
    public Transform SaveSceneGrid;

    public InputField saveMapNameInput;

    /// <summary>
    /// FindAllCustomMaps fills this with one entry per level file it parses. The load and save
    /// dialogs create one button per entry.
    /// </summary>
    public List<Level> mLevels = new List<Level>();

    /// <summary>
    /// ChangeTransformValues receives a plain int and casts it to this enum, so the values follow
    /// declaration order: PosX is 0 and SnapScale is 11. Any caller that passes a raw number
    /// depends on this order.
    /// </summary>
    public enum transformBoxType {
        PosX,
        PosY,
        PosZ,
        RotX,
        RotY,
        RotZ,
        ScaleX,
        ScaleY,
        ScaleZ,
        SnapPos,
        SnapRot,
        SnapScale
    }

    public Toggle wallToggle;
    public Toggle stairsToggle;
    public Toggle groundToggle;
    public Toggle utilToggle;
    public Toggle decorToggle;
    public Toggle moveToggle;
    public Toggle rotateToggle;
    public Toggle scaleToggle;
    public Toggle scaleUToggle;
    public Toggle pivotToggle;
    public Toggle globalLocalToggle;
    public Image centerPivotImage;
    public Image localTransformImage;

    public GameObject DialogPanel;
    public GameObject LoadSceneDialogPanel;
    public GameObject SaveSceneDialogPanel;

    public HierarchyButton hierarchyButtonPrefab;
    public Transform hierarchyHolder;
    public ScrollRect hierarchyScrollRect;

    public SteamWorkshopUploader WorkshopUploaderCanvas;


    [HideInInspector]
    public bool showSetupVars;
    /// <summary>
    /// TryBounds rebuilds this before play. OnDrawGizmos draws it as a white wire cube.
    /// </summary>
    private Bounds totalBounds = new Bounds();
    public RuntimeEditorApplication rtEditorApplication;

    /// <summary>
    /// Yaw for the object being placed. Each Q adds 45 and the value resets to 0 on reaching 360,
    /// so 315 + 45 gives 0 and not 360.
    /// </summary>
    private float lastYRot;
    public GameObject ShowSpawnText;
    public GameObject HideSpawnText;

    public GameObject GridMagnetOn;
    public GameObject GridMagnetOff;


    public GameObject ExtendedInspector;
    public GameObject SteamWorkshopChoicePanel;

    public TextMeshProUGUI floatOneLabel;
    public TextMeshProUGUI floatTwoLabel;
    public TextMeshProUGUI floatThreeLabel;
    public TextMeshProUGUI colorLabel;
    public TextMeshProUGUI booleanLabel;

    public TMP_InputField FloatOneInput;
    public TMP_InputField FloatTwoInput;
    public TMP_InputField FloatThreeInput;
    public Button SerializedColorButton;
    public Toggle SerializedBooleanToggle;

    public HSVPicker hsvPicker;
    public Canvas colorPickerCanvas;


    public bool showingHierarchy;
    public ScrollRect ObjectsScrollRect;
    public CanvasGroup paletteGroup;
    public CanvasGroup preferencesGroup;
    public CanvasGroup hierarchyGroup;

    /// <summary>
    /// These two flags only change through ToggleSpawnArea and ToggleGridMagnet.
    /// HandleSpawnAreaGridVisual mirrors both in the UI.
    /// </summary>
    public bool showSpawnAreas;
    public bool gridMagnet;

    public int currentSkybox;

    /// <summary>
    /// ChangedSerializedBooleanToggle does nothing while this is false. SetInspectorFor clears it
    /// while it writes into the widgets, so values filled in by code are not recorded as user
    /// edits.
    /// </summary>
    private bool acceptChangesToSpecialSerializers = true;
    /// <summary>
    /// Update compares the selected transform with this one to decide whether to rebuild the
    /// extended inspector.
    /// </summary>
    private Transform lastSpecialSerializedInspected;
    public void SelectSkybox(int skyboxNumber) {
        currentSkybox = skyboxNumber;
        // The number is passed as given to LevelSerializer.SetSkybox. No range check is made here.
        LevelSerializer.instance.SetSkybox(currentSkybox);
    }
    /// <summary>
    /// The palette, preferences and hierarchy panels are exclusive: each Show method enables one
    /// canvas group and disables the other two. The editor camera background stays visible for the
    /// palette and hierarchy and is hidden for preferences.
    /// </summary>
    public void ShowHierarchy() {
        Get.SetCanvasGroupActive(paletteGroup, false);
        Get.SetCanvasGroupActive(preferencesGroup, false);
        Get.SetCanvasGroupActive(hierarchyGroup, true);
        EditorCamera.Instance.Background.IsVisible = true;
    }

    public void ShowPalette() {
        Get.SetCanvasGroupActive(paletteGroup, true);
        Get.SetCanvasGroupActive(preferencesGroup, false);
        Get.SetCanvasGroupActive(hierarchyGroup, false);
        EditorCamera.Instance.Background.IsVisible = true;
    }
    public void ShowPreferences() {
        EditorCamera.Instance.Background.IsVisible = false;
        Get.SetCanvasGroupActive(paletteGroup, false);
        Get.SetCanvasGroupActive(hierarchyGroup, false);
        Get.SetCanvasGroupActive(preferencesGroup, true);
    }
    private void Awake() {
        // Needs LevelSerializer.instance to exist already, since both loops below read
        // levelEditorObjects from it.
        cam = Camera.main;
        instance = this;

        // Only the palette button prefab gets a pool created here. The select-all buttons are
        // spawned through ObjectPoolExtensions.Spawn as well.
        ObjectPoolExtensions.CreatePool(PaletteButtonPrefab);

        for (int i = 0; i < LevelSerializer.instance.levelEditorObjects.Count; i++) {
            ObjPaletteButton levelEditorButton = ObjectPoolExtensions.Spawn(PaletteButtonPrefab);
            levelEditorButton.transform.SetParent(bottomPaletteGrid);
            // SetParent keeps the world position, so z and scale are reset to keep the buttons
            // flat and at unit size inside the grid.
            levelEditorButton.transform.SetZ(0);
            levelEditorButton.transform.localScale = Vector3.one;
            levelEditorButton.SetEditorObject(LevelSerializer.instance.levelEditorObjects[i]);
        }
        for (int i = 0; i < LevelSerializer.instance.levelEditorObjects.Count; i++) {
            ObjAllSelectButton levelEditorButton = ObjectPoolExtensions.Spawn(AllSelectPrefab);
            levelEditorButton.transform.SetParent(allSelectGrid);
            levelEditorButton.transform.SetZ(0);
            levelEditorButton.transform.localScale = Vector3.one;
            levelEditorButton.SetEditorObject(LevelSerializer.instance.levelEditorObjects[i]);
        }
        // The category toggles filter the new palette buttons before the first frame.
        // ConfirmNewFile then starts an empty map that holds one ground object.
        ChangeToggleShowBrushes();
        ConfirmNewFile();
    }
    /// <summary>
    /// This is the first half of a two-step pick: the dialog opens and remembers the button, and
    /// SelectedPrefabToPalette later writes the chosen object into it. Calling
    /// SelectedPrefabToPalette without this first leaves currentlySelectingButton null.
    /// </summary>
    public void SelectPrefabForButton(ObjPaletteButton paletteButton) {
        DialogPanel.gameObject.SetActive(true);
        currentlySelectingButton = paletteButton;
    }
    public void SelectedPrefabToPalette(LevelEditorObject levelEditorObj) {
        currentlySelectingButton.editorObject = levelEditorObj;
        currentlySelectingButton = null;
        DialogPanel.gameObject.SetActive(false);
    }
	// Use this for initialization
	void Start () {
        // Photon is disconnected first and then put into offline mode. The room created afterwards
        // is local, which lets StartPlayer use PhotonNetwork.Instantiate and Update use
        // PhotonNetwork.Destroy without a server.
        lastTriedToGetToolHelper = Time.time;
        selectedObjList.Clear();
        currentState = State.moving;

        MixerManager.instance.executeTransition("LevelEditor", 1.0f);
        PhotonNetwork.Disconnect();
        PhotonNetwork.offlineMode = true;

        PhotonNetwork.CreateRoom("some name");
        HandleSpawnAreaGridVisual();
        // The pivot change and toggle refresh run 0.15 s after Start from a coroutine, not
        // directly here.
        StartCoroutine(DelayedSetPivot());
	}
    IEnumerator DelayedSetPivot() {
        yield return new WaitForSeconds(.15f);
        EditorGizmoSystem.Instance.ChangeTransformPivotPoint(TransformPivotPoint.MeshPivot);
        UpdateToggleIcons();
    }

    // Update is called once per frame
    void Update () {
        // In play mode, each frame any player whose state is not Live is set back to Live and
        // moved onto the ground under it, 2.5 units as the offset passed to FindGroundPosition.
        // The early return keeps every editor shortcut and panel refresh off while playing.
        if (currentState == State.playing) {
            if (CPlayerManager.myPlayer != null) {
                for (int i = 0; i < CPlayerManager.playersList.Count; i++) {
                    if (CPlayerManager.playersList[i].state != WhatTheBox.PlayerState.Live) {
                        CPlayerManager.playersList[i].state = WhatTheBox.PlayerState.Live;
                        CPlayerManager.playersList[i].transform.position = Get.FindGroundPosition(CPlayerManager.playersList[i].transform.position, groundEnvLayerMask, 2.5f);
                    }
                }
            }

            if (Input.GetKeyUp(KeyCode.Escape)) {
                // Iterates from the end, which stays correct if destroying a player removes it
                // from playersList. Escape then restores the editor UI and the spawn-area
                // visibility the user had chosen.
                for (int i = CPlayerManager.playersList.Count-1; i >= 0; i--) { 
                PhotonNetwork.Destroy(CPlayerManager.playersList[i].photonView);
                }
                currentState = State.viewing;
                levelEditorMenu.gameObject.SetActive(true);
                rtEditorApplication.gameObject.SetActive(true);
                SpawnArea.SetAllVisible(showSpawnAreas);
            }
            return;
        }
        // Shift+S snaps the selection on the axis type of the active gizmo. Both scale gizmos use
        // SnapScale. Like copy and paste, it is ignored while a local player exists.
        if (CPlayerManager.myPlayer == null && Input.GetKeyUp(KeyCode.S) && Input.GetKey(KeyCode.LeftShift)) {
            switch (EditorGizmoSystem.Instance.ActiveGizmoType) {
                case GizmoType.Translation:
                    ChangeTransformValues((int)transformBoxType.SnapPos);
                    break;
                case GizmoType.Rotation:
                    ChangeTransformValues((int)transformBoxType.SnapRot);
                    break;
                case GizmoType.Scale:
                    ChangeTransformValues((int)transformBoxType.SnapScale);
                    break;
                case GizmoType.VolumeScale:
                    ChangeTransformValues((int)transformBoxType.SnapScale);
                    break;
            }
        }
        // The shortcut fires when C or V is released while left Control or left Command is still
        // held down.
        if (CPlayerManager.myPlayer == null && Input.GetKeyUp(KeyCode.C)) {
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.LeftCommand)) {
                CopySelected();
            }
        }
        if (CPlayerManager.myPlayer == null && Input.GetKeyUp(KeyCode.V)) {
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.LeftCommand)) {
                PasteSelected();
            }
        }

        // AddNewHierarchyButtons resets the timer itself, so it can also be called on its own.
        if (Get.IntervalElapsedSince(lastTimeCheckedIfShouldAddToHierarchy, 1)) {
            AddNewHierarchyButtons();
        }

        if (Get.IntervalElapsedSince(lastTimeUpdatedSelectedText, .3f)) {
            lastTimeUpdatedSelectedText = Time.time;
            // Tracks a left-Control press across the 0.3 s ticks. On release, hierarchy colours
            // are refreshed only if the number of selected objects changed. For example, Ctrl goes
            // down with 2 selected, one more is added, and on release 3 does not equal 2, so the
            // colours update.
            if (controlPressed) {
                if (!Input.GetKey(KeyCode.LeftControl)) {
                    controlPressed = false;
                    if (amountSelectedWhenControlPressed != RTEditor.EditorObjectSelection.Instance.NumberOfSelectedObjects) {
                        HierarchyButton.UpdateSelectedColors();
                    }
                }
            }else if (Input.GetKey(KeyCode.LeftControl)) {
                controlPressed = true;
                amountSelectedWhenControlPressed = RTEditor.EditorObjectSelection.Instance.NumberOfSelectedObjects;
            }
            // With nothing selected the transform panel hides. The single-object branch below may
            // still change the label text.
            if (RTEditor.EditorObjectSelection.Instance.NumberOfSelectedObjects < 1) {
                selectedObjectsText.text = "No Objects selected";
                if (TransformPanel.gameObject.activeInHierarchy) {
                    TransformPanel.gameObject.SetActive(false);
                }
            } else {
                string selLabel = "Multiple Objects";
                string soPos_x = "";
                string soPos_y = "";
                string soPos_z = "";
                string soRot_x = "";
                string soRot_y = "";
                string soRot_z = "";
                string soScale_x = "";
                string soScale_y = "";
                string soScale_z = "";

                if (!TransformPanel.gameObject.activeInHierarchy) {
                    TransformPanel.gameObject.SetActive(true);
                }

                // collect variables to check if they are shared between all selected objects
                bool soPosMatchX = true;
                bool soPosMatchY = true;
                bool soPosMatchZ = true;
                bool soRotMatchX = true;
                bool soRotMatchY = true;
                bool soRotMatchZ = true;
                bool soScaleMatchX = true;
                bool soScaleMatchY = true;
                bool soScaleMatchZ = true;

                // The last selected object is the reference. A box shows a value only if every
                // selected object has exactly the same float on that axis, rounded to 3 decimals,
                // and is blank otherwise. For example, x values of 1 and 1 with y values of 2 and
                // 3 show X as "1" and Y empty.
                Vector3 lastSelPos = RTEditor.EditorObjectSelection.Instance.LastSelectedGameObject.transform.position;
                Vector3 lastSelRot = RTEditor.EditorObjectSelection.Instance.LastSelectedGameObject.transform.rotation.eulerAngles;
                Vector3 lastSelScale = RTEditor.EditorObjectSelection.Instance.LastSelectedGameObject.transform.localScale;
                // check how many matches
                foreach (GameObject objSel in RTEditor.EditorObjectSelection.Instance.SelectedGameObjects) {
                    // Selected objects not yet in the hierarchy get a button now, without waiting
                    // for the 1 s scan.
                    if (!HierarchyButton.hierarchyObjects.Contains(objSel)) {
                        CreateHierarchyButtonFor(objSel);
                    }
                    if(lastSelPos.x != objSel.transform.position.x) {
                        soPosMatchX = false;
                    }
                    if(lastSelPos.y != objSel.transform.position.y) {
                        soPosMatchY = false;
                    }
                    if(lastSelPos.z != objSel.transform.position.z) {
                        soPosMatchZ = false;
                    }
                    // Rotation is compared as Euler angles read back from the quaternion. Two
                    // rotations that look alike can fail to match if their decomposed angles
                    // differ.
                    if (lastSelRot.x != objSel.transform.rotation.eulerAngles.x) {
                        soRotMatchX = false;
                    }
                    if (lastSelRot.y != objSel.transform.rotation.eulerAngles.y) {
                        soRotMatchY = false;
                    }
                    if (lastSelRot.z != objSel.transform.rotation.eulerAngles.z) {
                        soRotMatchZ = false;
                    }
                    if (lastSelScale.x != objSel.transform.localScale.x) {
                        soScaleMatchX = false;
                    }
                    if (lastSelScale.y != objSel.transform.localScale.y) {
                        soScaleMatchY = false;
                    }
                    if (lastSelScale.z != objSel.transform.localScale.z) {
                        soScaleMatchZ = false;
                    }
                }

                // adjust values based on matching status
                if (soPosMatchX) {
                    soPos_x = Math.Round(lastSelPos.x, 3).ToString();
                }
                if (soPosMatchY) {
                    soPos_y = Math.Round(lastSelPos.y, 3).ToString();
                }
                if (soPosMatchZ) {
                    soPos_z = Math.Round(lastSelPos.z, 3).ToString();
                }
                if (soRotMatchX) {
                    soRot_x = Math.Round(lastSelRot.x, 3).ToString();
                }
                if (soRotMatchY) {
                    soRot_y = Math.Round(lastSelRot.y, 3).ToString();
                }
                if (soRotMatchZ) {
                    soRot_z = Math.Round(lastSelRot.z, 3).ToString();
                }
                if (soScaleMatchX) {
                    soScale_x = Math.Round(lastSelScale.x, 3).ToString();
                }
                if (soScaleMatchY) {
                    soScale_y = Math.Round(lastSelScale.y, 3).ToString();
                }
                if (soScaleMatchZ) {
                    soScale_z = Math.Round(lastSelScale.z, 3).ToString();
                }
                // While the user types in a transform box, the refresh would replace the text
                // under the cursor, so all nine boxes are left alone.
                if(!isEditingTransformValues()) {
                    tmPosYInput.text = soPos_y;
                    tmPosZInput.text = soPos_z;
                    tmPosXInput.text = soPos_x;
                    tmRotYInput.text = soRot_y;
                    tmRotZInput.text = soRot_z;
                    tmRotXInput.text = soRot_x;
                    tmScaleYInput.text = soScale_y;
                    tmScaleZInput.text = soScale_z;
                    tmScaleXInput.text = soScale_x;
                }
                selectedObjectsText.text = selLabel;
            }
            // With one object selected, the label becomes its name and the extended inspector
            // appears only if the object is registered in editableDict with a special
            // serialization. The inspector is rebuilt only when it is hidden or the selection
            // changed, so values being edited are not reset every tick.
            if (EditorObjectSelection.Instance.NumberOfSelectedObjects == 1) {
                selectedObjectsText.text = "<size=15>" + EditorObjectSelection.Instance.LastSelectedGameObject.name + "</size>";
                if (EditableObject.editableDict.ContainsKey(EditorObjectSelection.Instance.LastSelectedGameObject.transform) && EditableObject.editableDict[EditorObjectSelection.Instance.LastSelectedGameObject.transform].specialSerialization != EditableSpecialSerialization.None) {
                    if (!ExtendedInspector.gameObject.activeInHierarchy || EditorObjectSelection.Instance.LastSelectedGameObject.transform != lastSpecialSerializedInspected) {
                        SetInspectorFor(EditableObject.editableDict[EditorObjectSelection.Instance.LastSelectedGameObject.transform]);
                    }
                } else {
                    if (ExtendedInspector.gameObject.activeInHierarchy) {
                        ExtendedInspector.gameObject.SetActive(false);
                    }
                }
            } else {
                if (ExtendedInspector.gameObject.activeInHierarchy) {
                    ExtendedInspector.gameObject.SetActive(false);
                }
            }
        }

        // The wheel only scrolls panels while isOverUI is true. It moves the palette list if the
        // palette group is interactable and the hierarchy list otherwise, scaled by deltaTime
        // times 80.
        float mouseWheel = isOverUI() ? Input.GetAxis("Mouse ScrollWheel") : 0;
        if (mouseWheel != 0) {
            if (paletteGroup.interactable) {
                ObjectsScrollRect.verticalScrollbar.value += mouseWheel * Time.deltaTime * 80;
            } else {
                hierarchyScrollRect.verticalScrollbar.value += mouseWheel * Time.deltaTime * 80;
            }
        }

        if (addingObjectInScene != null && currentState != State.addingObject) {
            currentState = State.addingObject;
        }
        if (currentState == State.addingObject) {
            if (Input.GetKeyUp(KeyCode.Q)) {
                lastYRot += 45f;
                if (lastYRot >= 360) {
                    lastYRot = 0;
                }
                if(addingObjectInScene != null) {
                    addingObjectInScene.transform.rotation = Quaternion.Euler(addingObjectInScene.transform.rotation.eulerAngles.x, lastYRot, addingObjectInScene.transform.rotation.eulerAngles.z);
                }
            }
            // Releasing W, E or R drops the palette selection. The check below then leaves
            // addingObject for viewing.
            if (Input.GetKeyUp(KeyCode.W) || Input.GetKeyUp(KeyCode.E) || Input.GetKeyUp(KeyCode.R)) {
                ObjPaletteButton.DeselectAll();
            }
            if (ObjPaletteButton.selectedPalette == null) {
                currentState = State.viewing;
            }
        }
        if (currentState == State.moving || currentState == State.rotating || currentState == State.scaling) {
            if (RTEditor.EditorObjectSelection.Instance.NumberOfSelectedObjects <= 0) {
                currentState = State.viewing;
            }
        }

        // Delete/Backspace must not delete objects while any numeric box or the map name has
        // focus, because those keys edit the text there.
        if (!saveMapNameInput.isFocused
            && !tmPosXInput.isFocused
            && !tmPosZInput.isFocused
            && !tmPosYInput.isFocused
            && !tmRotXInput.isFocused
            && !tmRotZInput.isFocused
            && !tmRotYInput.isFocused
            && !tmScaleXInput.isFocused
            && !tmScaleZInput.isFocused
            && !tmScaleYInput.isFocused
            && !FloatOneInput.isFocused
            && !FloatTwoInput.isFocused
            && !FloatThreeInput.isFocused
            && RTEditor.EditorObjectSelection.Instance.NumberOfSelectedObjects > 0) {
            if (Input.GetKeyUp(KeyCode.Delete) || Input.GetKeyUp(KeyCode.Backspace)) {
                DeleteSelected();
            }
        }
        // The ray reaches 1000 units on the ground layers. When exactly one object is selected and
        // the ray hits that object, the previous ground point is kept.
        RaycastHit hit;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        if (Physics.Raycast(ray, out hit, 1000, groundEnvLayerMask)) {
            if (selectedObjList.Count == 1 && hit.transform == selectedObjList[0].transform) { } else {
                groundMousePosition = hit.point;
            }
        }

        // A selected palette button spawns its prefab right away. Deselecting afterwards stops the
        // same prefab from spawning again on the next frame.
        if (ObjPaletteButton.selectedPalette != null) {
            HandleAddingObject();
            ObjPaletteButton.DeselectAll();
        }
    }
    /// <summary>
    /// One entry is added per selected object, and the result replaces whatever the clipboard held
    /// before.
    /// </summary>
    void CopySelected() {
        List<EditableObject> editableObjs = new List<EditableObject>();
        foreach (GameObject objectSelected in EditorObjectSelection.Instance.SelectedGameObjects) {
            editableObjs.Add(objectSelected.GetComponent<EditableObject>());
        }
        clipboardJson = LevelSerializer.instance.SerializeJson(editableObjs, null, true);
    }
    /// <summary>
    /// The stored JSON is kept, so every paste deserializes the same content.
    /// </summary>
    void PasteSelected() {
        LevelSerializer.instance.DeserializeJson(clipboardJson, false, true);
    }
    /// <summary>
    /// Each editable object is checked with Contains against hierarchyObjects, and only the missing
    /// ones get a button.
    /// </summary>
    public void AddNewHierarchyButtons() {
        lastTimeCheckedIfShouldAddToHierarchy = Time.time;
        for (int i = 0; i < EditableObject.editableObjects.Count; i++) {
            if (!HierarchyButton.hierarchyObjects.Contains(EditableObject.editableObjects[i].gameObject)) {
                CreateHierarchyButtonFor(EditableObject.editableObjects[i].gameObject);
            }
        }
    }
    /// <summary>
    /// The button comes from the pool. Scale and local position are reset after reparenting so it
    /// appears at unit size.
    /// </summary>
    HierarchyButton CreateHierarchyButtonFor(GameObject _gameObjectSel) {
        HierarchyButton hierarchyButton = ObjectPoolExtensions.Spawn(hierarchyButtonPrefab);
        hierarchyButton.transform.SetParent(hierarchyHolder);
        hierarchyButton.transform.localScale = Vector3.one;
        hierarchyButton.transform.localPosition = Vector3.zero;
        hierarchyButton.SetGameObject(_gameObjectSel);
        return hierarchyButton;
    }
    /// <summary>
    /// Builds parallel lists in which index i of each list belongs to goList[i], then hands the
    /// whole selection to one ActionTransformWithNumbers.
    /// </summary>
    public void ChangeTransformValues(int boxChanged = 0) {
        transformBoxType tbt = (transformBoxType)boxChanged;
        List<GameObject> goList = new List<GameObject>();
        List<Vector3> positions = new List<Vector3>();
        List<Quaternion> rotations = new List<Quaternion>();
        List<Vector3> scales = new List<Vector3>();

        foreach (GameObject objSel in RTEditor.EditorObjectSelection.Instance.SelectedGameObjects) {
            goList.Add(objSel);
            float soPos_x = objSel.transform.position.x;
            float soPos_y = objSel.transform.position.y;
            float soPos_z = objSel.transform.position.z;
            // Only the field named by tbt is read from its input box; the rest keep the object's
            // current value. So editing one box on a multi-selection changes just that axis and
            // leaves the others per object. If the text does not parse (a blank box of a
            // multi-selection), each object keeps its own value.
            if (tbt == transformBoxType.PosX)
                soPos_x = tmPosXInput.text.ParseToFloat(soPos_x);
            if (tbt == transformBoxType.PosY)
                soPos_y = tmPosYInput.text.ParseToFloat(soPos_y);
            if (tbt == transformBoxType.PosZ)
                soPos_z = tmPosZInput.text.ParseToFloat(soPos_z);
            // Snaps position to the nearest 0.5, with halves rounded away from zero. 1.26 becomes
            // 2.52, rounds to 3 and gives 1.5. -1.25 becomes -2.5, rounds to -3 and gives -1.5.
            if (tbt == transformBoxType.SnapPos) {
                soPos_x = (float)Math.Round(soPos_x * 2, MidpointRounding.AwayFromZero) / 2;
                soPos_y = (float)Math.Round(soPos_y * 2, MidpointRounding.AwayFromZero) / 2;
                soPos_z = (float)Math.Round(soPos_z * 2, MidpointRounding.AwayFromZero) / 2;
            }

            // Rotation values are read as Euler angles in 0 to 360, and typed values pass through
            // Quaternion.Euler. An entry of -90 therefore shows as 270 on the next refresh.
            float soRot_x = objSel.transform.rotation.eulerAngles.x;
            float soRot_y = objSel.transform.rotation.eulerAngles.y;
            float soRot_z = objSel.transform.rotation.eulerAngles.z;
            if (tbt == transformBoxType.RotX)
                soRot_x = tmRotXInput.text.ParseToFloat(soRot_x);
            if (tbt == transformBoxType.RotY)
                soRot_y = tmRotYInput.text.ParseToFloat(soRot_y);
            if (tbt == transformBoxType.RotZ)
                soRot_z = tmRotZInput.text.ParseToFloat(soRot_z);
            // Rotation snaps to whole degrees with Mathf.Round, which rounds an exact .5 to the
            // even integer.
            if (tbt == transformBoxType.SnapRot) {
                soRot_x = Mathf.Round(soRot_x);
                soRot_y = Mathf.Round(soRot_y);
                soRot_z = Mathf.Round(soRot_z);
            }

            float soScale_x = objSel.transform.localScale.x;
            float soScale_y = objSel.transform.localScale.y;
            float soScale_z = objSel.transform.localScale.z;
            if (tbt == transformBoxType.ScaleX)
                soScale_x = tmScaleXInput.text.ParseToFloat(soScale_x);
            if (tbt == transformBoxType.ScaleY)
                soScale_y = tmScaleYInput.text.ParseToFloat(soScale_y);
            if (tbt == transformBoxType.ScaleZ)
                soScale_z = tmScaleZInput.text.ParseToFloat(soScale_z);
            // Scale snaps to whole numbers, so 0.4 becomes 0 and 1.6 becomes 2.
            if (tbt == transformBoxType.SnapScale) {
                soScale_x = Mathf.Round(soScale_x);
                soScale_y = Mathf.Round(soScale_y);
                soScale_z = Mathf.Round(soScale_z);
            }

            positions.Add(new Vector3(soPos_x, soPos_y, soPos_z));
            rotations.Add(Quaternion.Euler(soRot_x, soRot_y, soRot_z));
            scales.Add(new Vector3(soScale_x, soScale_y, soScale_z));

        }
        ActionTransformWithNumbers actionText = new ActionTransformWithNumbers(goList, positions, rotations, scales);
        actionText.Execute();
    }
    public void DoAttemptSave() {
        LevelSerializer.instance.AttemptSave();
    }
    /// <summary>
    /// Only the nine transform boxes count here. The float inputs of the extended inspector do not.
    /// </summary>
    public bool isEditingTransformValues() {
        return tmPosXInput.isFocused || tmPosYInput.isFocused || tmPosZInput.isFocused || tmScaleXInput.isFocused || tmScaleYInput.isFocused || tmScaleZInput.isFocused || tmRotXInput.isFocused || tmRotYInput.isFocused || tmRotZInput.isFocused;
    }
    /// <summary>
    /// Called without an argument, it needs a selected palette button, because it reads that
    /// button's prefab. The object is placed 15 units in front of the editor camera and takes its
    /// rotation and scale from the prefab.
    /// </summary>
    public GameObject HandleAddingObject(EditableObject addObject = null) {
        if (addObject == null) {
            addObject = ObjPaletteButton.selectedPalette.editorObject.Prefab;
        }
        EditorObjectSelection.Instance.ClearSelection(true);
        Vector3 spawnPoint = EditorCamera.Instance.transform.position + EditorCamera.Instance.transform.forward * 15;
        // The spawn point can be below ground when the camera looks down; y is clamped to 0
        // before the action keeps it, so a redo puts the object back at the same place.
        if (spawnPoint.y < 0) {
            spawnPoint.y = 0;
        }
        ActionAddObject addAction = new ActionAddObject(addObject, addObject.uniqueID, spawnPoint, addObject.transform.rotation, addObject.transform.localScale);
        // The object comes back from the add action, so callers such as ConfirmNewFile can adjust
        // it further.
        GameObject beingAdded = addAction.DoExecute();
        return beingAdded;
    }
    /// <summary>
    /// Draws only in the Unity editor's scene view, as debug aids for the ground point and the
    /// bounds from TryBounds.
    /// </summary>
    void OnDrawGizmos() {
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(groundMousePosition, 1);

        Vector3 center = totalBounds.center;
        Vector3 size = totalBounds.size;

        Gizmos.color = Color.white;
        Gizmos.DrawWireCube(center, size);
    }
    /// <summary>
    /// State for the Control tracking in Update: whether Control was down at the last tick, and the
    /// selection count at that moment.
    /// </summary>
    private bool controlPressed;
    private int amountSelectedWhenControlPressed;

    /// <summary>
    /// Each selected object's EditableObject is looked up on the object, then its parents, then its
    /// children, so selecting a child part still reaches its owner. Objects that are not deletable
    /// are skipped without notice. The selection is cleared even when nothing qualifies, and no
    /// action is made for an empty list.
    /// </summary>
    public void DeleteSelected() {
        List<GameObject> editableObjList = new List<GameObject>();
        foreach (GameObject objSel in RTEditor.EditorObjectSelection.Instance.SelectedGameObjects) {
            EditableObject eo = objSel.GetComponent<EditableObject>();
            if (eo == null) {
                eo = objSel.GetComponentInParent<EditableObject>();
            }
            if (eo == null) {
                eo = objSel.GetComponentInChildren<EditableObject>();
            }
            if (eo != null && eo.deletable) {
                editableObjList.Add(eo.gameObject);
            }
        }
        RTEditor.EditorObjectSelection.Instance.ClearSelection(false);
        if (editableObjList.Count > 0) {
            ActionDeleteObject actionDelete = new ActionDeleteObject(editableObjList);
            actionDelete.Execute();
        }
    }
    /// <summary>
    /// Scans one level deep: every .json file in every subfolder of the levels path. Files directly
    /// in that path are not read. Each file that parses into a non-null Level is added, and an
    /// exception skips that file after a log line.
    /// </summary>
    [Inspector]
    public void FindAllCustomMaps() {
        mLevels.Clear();
        string fullPath = LevelSerializer.GetPath();
        foreach (string directory in Directory.GetDirectories(fullPath)) {
            foreach (string file in Directory.GetFiles(directory)) {
                if (file.EndsWith(".json")) {
                    try {
                        StreamReader sr = new StreamReader(file);
                        string json = sr.ReadToEnd();
                        sr.Close();
                        Level lvl = LevelSerializer.instance.DeserializeJson(json, false, false);
                        if (lvl != null) mLevels.Add(lvl);
                    } catch (Exception) {
                        Debug.Log("Couldn't find file");
                    }
                    Debug.Log(file);
                }
            }
        }
    }
    /// <summary>
    /// Filling the widgets happens with acceptChangesToSpecialSerializers off. DirectionalLight
    /// shows float one, float two, the colour and the boolean. PointLight also shows float three.
    /// Any other kind hides every row but still opens the panel. Rows are toggled through the
    /// parent of each label, and floats are shown rounded to 3 decimals.
    /// </summary>
    public void SetInspectorFor(EditableObject settingEditableObject) {
        acceptChangesToSpecialSerializers = false;
        lastSpecialSerializedInspected = settingEditableObject.transform;

        bool show_float_one = false;
        bool show_float_two = false;
        bool show_float_three = false;
        bool show_boolean = false;
        bool show_color = false;
        switch(settingEditableObject.specialSerialization) {
            case EditableSpecialSerialization.DirectionalLight:
                show_float_one = true;
                show_float_two = true;
                show_color = true;
                show_boolean = true;
                break;
            case EditableSpecialSerialization.PointLight:
                show_float_one = true;
                show_float_two = true;
                show_float_three = true;
                show_color = true;
                show_boolean = true;
                break;
        }
        
        if (show_float_one) {
            floatOneLabel.transform.parent.gameObject.SetActive(true);
            floatOneLabel.text = settingEditableObject.floatOneLabelText;
            FloatOneInput.text = Math.Round(settingEditableObject.floatOne, 3).ToString();
        }else {
            floatOneLabel.transform.parent.gameObject.SetActive(false);
        }
        if (show_float_two) {
            floatTwoLabel.transform.parent.gameObject.SetActive(true);
            floatTwoLabel.text = settingEditableObject.floatTwoLabelText;
            FloatTwoInput.text = Math.Round(settingEditableObject.floatTwo, 3).ToString();
        }else {
            floatTwoLabel.transform.parent.gameObject.SetActive(false);
        }
        if (show_float_three) {
            floatThreeLabel.transform.parent.gameObject.SetActive(true);
            floatThreeLabel.text = settingEditableObject.floatThreeLabelText;
            FloatThreeInput.text = Math.Round(settingEditableObject.floatThree, 3).ToString();
        }else {
            floatThreeLabel.transform.parent.gameObject.SetActive(false);
        }
        if (show_boolean) {
            booleanLabel.transform.parent.gameObject.SetActive(true);
            booleanLabel.text = settingEditableObject.booleanLabelText;
            SerializedBooleanToggle.isOn = settingEditableObject.boolean;
        }else {
            booleanLabel.transform.parent.gameObject.SetActive(false);
        }
        if (show_color) {
            colorLabel.transform.parent.gameObject.SetActive(true);
            colorLabel.text = settingEditableObject.colorLabelText;
            // The colour swatch is forced opaque, so the alpha of the stored colour does not show
            // here.
            SerializedColorButton.targetGraphic.color = settingEditableObject.color.SetAlpha(1);
        }else {
            colorLabel.transform.parent.gameObject.SetActive(false);
        }
        acceptChangesToSpecialSerializers = true;
        ExtendedInspector.gameObject.SetActive(true);
    }
    /// <summary>
    /// True when the mouse is in the bottom-left region: left 20% of the width and lower half of
    /// the height. At 1920x1080 the point (300, 400) maps to about (0.16, 0.37), so it counts.
    /// </summary>
    public bool isOverUI() {
        Vector3 mouseVpPos = Camera.main.ScreenToViewportPoint(Input.mousePosition);
        return (mouseVpPos.x < 0.2f && mouseVpPos.y < 0.5f);
    }
    /// <summary>
    /// The selection is copied into a new list before the action receives it.
    /// </summary>
    public void DoRandomYRotation() {
        List<GameObject> goList = new List<GameObject>();
        foreach (GameObject objSel in RTEditor.EditorObjectSelection.Instance.SelectedGameObjects) {
            goList.Add(objSel);
        }
        ActionRandomYRot actionRandomYRot = new ActionRandomYRot(goList);
        actionRandomYRot.Execute();
    }
    public void DoMirror() {
        ActionTransformMirror actionMirror = new ActionTransformMirror(new List<GameObject>(RTEditor.EditorObjectSelection.Instance.SelectedGameObjects));
        actionMirror.Execute();
    }
    /// <summary>
    /// The codes come from UI buttons: 0 to 3 pick a gizmo, 4 switches the pivot between Center and
    /// MeshPivot, 5 switches between Global and Local space.
    /// </summary>
    public void ClickToggleIcons(int clickType) { 
        switch(clickType) {
            case 0: // gizmo translate toggle
                EditorGizmoSystem.Instance.ChangeActiveGizmo(GizmoType.Translation);
                break;
            case 1: // gizmo rotate toggle
                EditorGizmoSystem.Instance.ChangeActiveGizmo(GizmoType.Rotation);
                break;
            case 2: // gizmo scale toggle
                EditorGizmoSystem.Instance.ChangeActiveGizmo(GizmoType.Scale);
                break;
            case 3: // gizmo volume scale toggle
                EditorGizmoSystem.Instance.ChangeActiveGizmo(GizmoType.VolumeScale);
                break;
            case 4: // gizmo pivot toggle
                EditorGizmoSystem.Instance.ChangeTransformPivotPoint(EditorGizmoSystem.Instance.TransformPivotPoint == TransformPivotPoint.Center ? TransformPivotPoint.MeshPivot : TransformPivotPoint.Center);
                break;
            case 5: // gizmo global local toggle
                EditorGizmoSystem.Instance.ChangeTransformSpace(EditorGizmoSystem.Instance.TransformSpace == TransformSpace.Global ? TransformSpace.Local : TransformSpace.Global);
                break;
        }
    }
    /// <summary>
    /// All four gizmo toggles are cleared first, so at most one is on afterwards. The pivot toggle
    /// is on for any pivot other than Center, and the center image shows only for Center. Space
    /// works the same way with Global.
    /// </summary>
    public void UpdateToggleIcons() {
        moveToggle.isOn = false;
        rotateToggle.isOn = false;
        scaleToggle.isOn = false;
        scaleUToggle.isOn = false;
        switch (EditorGizmoSystem.Instance.ActiveGizmoType) {
            case GizmoType.Translation:
                moveToggle.isOn = true;
                break;
            case GizmoType.Rotation:
                rotateToggle.isOn = true;
                break;
            case GizmoType.Scale:
                scaleToggle.isOn = true;
                break;
            case GizmoType.VolumeScale:
                scaleUToggle.isOn = true;
                break;
        }
        if (EditorGizmoSystem.Instance.TransformPivotPoint == TransformPivotPoint.Center) {
            pivotToggle.isOn = false;
            centerPivotImage.enabled = true;
        }else {
            pivotToggle.isOn = true;
            centerPivotImage.enabled = false;
        }
        if (EditorGizmoSystem.Instance.TransformSpace == TransformSpace.Global) {
            globalLocalToggle.isOn = false;
            localTransformImage.enabled = true;
        }else {
            globalLocalToggle.isOn = true;
            localTransformImage.enabled = false;
        }
    }
    /// <summary>
    /// Each palette button is shown or hidden by the toggle of its category. Null entries are
    /// skipped and any other type stays visible. The category toggles are then given an alpha of 1
    /// or .25 by their state.
    /// </summary>
    public void ChangeToggleShowBrushes() {
        for(int i = 0; i < ObjPaletteButton.objPaletteButtons.Count; i++) {
            if (ObjPaletteButton.objPaletteButtons[i] != null) {
                switch(ObjPaletteButton.objPaletteButtons[i].editorObject.Type) {
                    case LevelEditorObject.ObjType.Wall:
                        ObjPaletteButton.objPaletteButtons[i].gameObject.SetActive(wallToggle.isOn);
                        break;
                    case LevelEditorObject.ObjType.Decor:
                        ObjPaletteButton.objPaletteButtons[i].gameObject.SetActive(decorToggle.isOn);
                        break;
                    case LevelEditorObject.ObjType.Util:
                        ObjPaletteButton.objPaletteButtons[i].gameObject.SetActive(utilToggle.isOn);
                        break;
                    case LevelEditorObject.ObjType.Stairs:
                        ObjPaletteButton.objPaletteButtons[i].gameObject.SetActive(stairsToggle.isOn);
                        break;
                    case LevelEditorObject.ObjType.Ground:
                        ObjPaletteButton.objPaletteButtons[i].gameObject.SetActive(groundToggle.isOn);
                        break;
                    default:
                        ObjPaletteButton.objPaletteButtons[i].gameObject.SetActive(true);
                        break;
                }
            }
        }
        Get.SetAlphaBasedOnToggle(wallToggle, Color.white, 1, .25f);
        Get.SetAlphaBasedOnToggle(decorToggle, Color.white, 1, .25f);
        Get.SetAlphaBasedOnToggle(utilToggle, Color.white, 1, .25f);
        Get.SetAlphaBasedOnToggle(stairsToggle, Color.white, 1, .25f);
        Get.SetAlphaBasedOnToggle(groundToggle, Color.white, 1, .25f);
    }

    /// <summary>
    /// Each flag drives a pair of objects so that one of each pair is active. Checking
    /// activeInHierarchy first avoids setting an active state that is already set.
    /// </summary>
    public void HandleSpawnAreaGridVisual() {
        if (gridMagnet) {
            if (GridMagnetOff.activeInHierarchy) {
                GridMagnetOff.gameObject.SetActive(false);
            }
            if (!GridMagnetOn.activeInHierarchy) {
                GridMagnetOn.gameObject.SetActive(true);
            }
        } else {
            if (!GridMagnetOff.activeInHierarchy) {
                GridMagnetOff.gameObject.SetActive(true);
            }
            if (GridMagnetOn.activeInHierarchy) {
                GridMagnetOn.gameObject.SetActive(false);
            }
        }
        if (showSpawnAreas) {
            if (!ShowSpawnText.activeInHierarchy) {
                ShowSpawnText.gameObject.SetActive(true);
            }
            if (HideSpawnText.activeInHierarchy) {
                HideSpawnText.gameObject.SetActive(false);
            }
        }else {
            if (ShowSpawnText.activeInHierarchy) {
                ShowSpawnText.gameObject.SetActive(false);
            }
            if (!HideSpawnText.activeInHierarchy) {
                HideSpawnText.gameObject.SetActive(true);
            }
        }
    }
    public void ToggleGridMagnet() {
        gridMagnet = !gridMagnet;
        HandleSpawnAreaGridVisual();
    }


    public void OpenMapsFolder() {
        LevelSerializer.instance.OpenLevelsFolder();
    }
    /// <summary>
    /// The dialog calls ConfirmBackToMenu only on yes. Loading Loader in Single mode unloads the
    /// editor scene with all unsaved work.
    /// </summary>
    public void BackToMenu() {
        DialogManager.PopUpDialog("Are you sure?", "Are you sure you want to go back to the main menu? Any unsaved progress will be discarded", DialogManager.DialogType.YesNoDialog, new DialogManager.dialogAnswer(ConfirmBackToMenu));
    }
    public void ConfirmBackToMenu() {
        SceneManager.LoadScene("Loader", LoadSceneMode.Single);
    }
    /// <summary>
    /// When spawn areas are hidden, they are removed from selectedObjList, walking backwards so
    /// RemoveAt does not skip entries. Bit 14 of the selectable layers is set with OR when shown
    /// and toggled with XOR when hidden.
    /// </summary>
    public void ToggleSpawnArea() {
        showSpawnAreas = !showSpawnAreas;
        SpawnArea.SetAllVisible(showSpawnAreas);
        HandleSpawnAreaGridVisual();
        if (!showSpawnAreas) {
            for (int i = selectedObjList.Count - 1; i >= 0; i--) {
                if (selectedObjList[i].spawnArea) {
                    selectedObjList.RemoveAt(i);
                }
            }
        }
        if (showSpawnAreas) {
            EditorObjectSelection.Instance.ObjectSelectionSettings.SelectableLayers |= (1 << 14);
        }else {
            EditorObjectSelection.Instance.ObjectSelectionSettings.SelectableLayers ^= (1 << 14);
        }
    }
    /// <summary>
    /// TryBounds runs first so the map bounds and highest point hold the current layout before
    /// play. Editor UI and spawn areas are hidden, and a local player is spawned only if the prefab
    /// is set and none exists yet.
    /// </summary>
    public void StartPlayer() {
        TryBounds();
        currentState = State.playing;
        rtEditorApplication.gameObject.SetActive(false);
        levelEditorMenu.gameObject.SetActive(false);
        SpawnArea.SetAllVisible(false);

        if (playerPrefab == null) {
            Debug.LogError("<Color=Red><b>Missing</b></Color> playerPrefab Reference. Please set it up in GameObject 'Game Manager'", this);
        } else if (CPlayerManager.LocalPlayerInstance == null) {

            Debug.Log("We are Instantiating LocalPlayer from " + SceneManagerHelper.ActiveSceneName);
            // we're in a room. spawn a character for the local player. it gets synced by using PhotonNetwork.Instantiate

            WhatTheBox.SpawnPoint.RepickRandomPoints(0);
            // PhotonNetwork.Instantiate looks the prefab up by name. The start point is a random
            // spawn point's ground position, and the player is then raised 5 units above it.
            GameObject localPlayer = PhotonNetwork.Instantiate(this.playerPrefab.name, WhatTheBox.SpawnPoint.points[UnityEngine.Random.Range(0, WhatTheBox.SpawnPoint.points.Count)].GetGroundPosition(2.5f), Quaternion.identity, 0);
            CPlayerManager cpm = localPlayer.GetComponent<CPlayerManager>();
            cpm.transform.SetY(cpm.transform.localPosition.y + 5);
            cpm.state = WhatTheBox.PlayerState.Live;
            Debug.Log("We are Instantiating AI from " + SceneManagerHelper.ActiveSceneName);
            WhatTheBox.SpawnPoint.RepickRandomPoints(0);
        } else {

            Debug.Log("Ignoring scene load for " + SceneManagerHelper.ActiveSceneName);
        }
    }
    [Inspector]
    public void TryBounds() {
        // Bounds start again from the first renderer, so neither the origin nor objects gone since
        // an earlier play stay inside the total.
        totalBounds = new Bounds();
        bool started = false;
        // The first renderer seeds the bounds, and every renderer's min and max are then added.
        // With no renderers at all, the bounds stay a zero-size box at the origin, and the markers
        // below are set to that.
        for(int i = 0; i < EditableObject.editableObjects.Count; i++) {
            for (int j = 0; j < EditableObject.editableObjects[i].mRenderers.Length; j++) {
                if (!started) {
                    totalBounds = EditableObject.editableObjects[i].mRenderers[j].bounds;
                    started = true;
                }
                totalBounds.Encapsulate(EditableObject.editableObjects[i].mRenderers[j].bounds.min);
                totalBounds.Encapsulate(EditableObject.editableObjects[i].mRenderers[j].bounds.max);
            }
        }

        MapMinMax.max.position = totalBounds.max;
        MapMinMax.min.position = totalBounds.min;

        // HighestPoint is optional. When present, its object moves to the top of the bounds and
        // its static highest and lowest values are set.
        if (HighestPoint.instance != null) {
            HighestPoint.instance.transform.SetWorldY(totalBounds.max.y);
            HighestPoint.highest = totalBounds.max.y;
            HighestPoint.lowest = totalBounds.min.y;
        }
    }
    /// <summary>
    /// Records all three float boxes and the toggle as one action, not only the boolean. A box
    /// whose text does not parse keeps the object's current value. The colour is passed as both old
    /// and new, so it does not change. ExecuteSpecialSerializers then applies the values to the
    /// object.
    /// </summary>
    public void ChangedSerializedBooleanToggle() {
        if(acceptChangesToSpecialSerializers && EditorObjectSelection.Instance.NumberOfSelectedObjects == 1) {
            if(EditorObjectSelection.Instance.LastSelectedGameObject != null && EditableObject.editableDict.ContainsKey(EditorObjectSelection.Instance.LastSelectedGameObject.transform) && EditableObject.editableDict[EditorObjectSelection.Instance.LastSelectedGameObject.transform].specialSerialization != EditableSpecialSerialization.None) {
                EditableObject lastEditableSelect = EditableObject.editableDict[EditorObjectSelection.Instance.LastSelectedGameObject.transform];
                EditableObject editableObject = EditableObject.editableDict[EditorObjectSelection.Instance.LastSelectedGameObject.transform];
                ActionTransformSpecialSerializer actionSpS = new ActionTransformSpecialSerializer(editableObject.gameObject, editableObject.floatOne, editableObject.floatTwo, editableObject.floatThree, editableObject.boolean, editableObject.color, Get.ParseToFloat(FloatOneInput.text, lastEditableSelect.floatOne), Get.ParseToFloat(FloatTwoInput.text, lastEditableSelect.floatTwo), Get.ParseToFloat(FloatThreeInput.text, lastEditableSelect.floatThree), SerializedBooleanToggle.isOn, editableObject.color);
                actionSpS.Execute();
                lastEditableSelect.ExecuteSpecialSerializers();
            }
        }
    }
    /// <summary>
    /// The picker starts from the swatch colour, made opaque.
    /// </summary>
    public void DoOpenColorPicker() {
        OpenColorPicker(SerializedColorButton.targetGraphic.color.SetAlpha(1));
    }
    public void OpenColorPicker(Color usingColor) {
        colorPickerCanvas.gameObject.SetActive(true);
        hsvPicker.AssignColor(usingColor);
    }
    public void OpenSteamWorkshopChoice() {
        SteamWorkshopChoicePanel.gameObject.SetActive(true);
    }
    public void CloseSteamWorkshopChoice() {
        SteamWorkshopChoicePanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Opens the upload window for the LevelEditor
    /// </summary>
    public void OpenEasyWorkshopUpload() {
        // The upload popup gets an item whose content path is the folder last loaded or saved by
        // the serializer.
        CloseSteamWorkshopChoice();
        TorsaNex.Steam.Data.WorkshopItemUpdate itemUpdate = new TorsaNex.Steam.Data.WorkshopItemUpdate();
        itemUpdate.ContentPath = LevelSerializer.instance.lastFolderLoadedOrSaved;
        var m_popup = uMyGUI_PopupManager.Instance.ShowPopup("steam_ugc_upload") as SteamWorkshopPopupUpload;
        m_popup.UploadUI.SetItemData(itemUpdate);
    }

    /// <summary>
    /// Shows a loading popup, asks for page 1 of the items this user owns, and continues in
    /// OnOwnedItemListLoaded when the list arrives.
    /// </summary>
    public void OpenUpdateFromSubscription() {
        CloseSteamWorkshopChoice();
        SteamWorkshopMain.Instance.IsDebugLogEnabled = true;
        uMyGUI_PopupManager.Instance.ShowPopup("loading");
        SteamWorkshopMain.Instance.Sorting = new WorkshopSortMode(EWorkshopSource.OWNED);
        SteamWorkshopMain.Instance.GetItemList(1, this.OnOwnedItemListLoaded);
    }

    /// <summary>
    /// On error the loading popup closes and nothing more happens. Otherwise a dropdown lists item
    /// names, and the lambda maps the chosen index back into the same Items list it captured. An
    /// empty list gives a message popup.
    /// </summary>
    private void OnOwnedItemListLoaded(WorkshopItemListEventArgs p_itemListArgs) {
        uMyGUI_PopupManager.Instance.HidePopup("loading");
        if (p_itemListArgs.IsError) {
            return;
        }

        if (p_itemListArgs.ItemList.Items.Count > 0) {
            string[] labels = new string[p_itemListArgs.ItemList.Items.Count];
            for (int index = 0; index < labels.Length; index++) {
                labels[index] = p_itemListArgs.ItemList.Items[index].Name;
            }

            var m_popup = uMyGUI_PopupManager.Instance.ShowPopup("dropdown") as uMyGUI_PopupDropdown;
            m_popup.SetEntries(labels)
                .SetOnSelected((int p_selectedIndex) => {
                    this.OnOwnedItemSelectedForUpdate(p_itemListArgs.ItemList.Items[p_selectedIndex]);
                })
                .SetText("Select Item", "Select the item, which you want to update");
        } else {
            var m_popup = uMyGUI_PopupManager.Instance.ShowPopup("text") as uMyGUI_PopupText;
            m_popup
                .SetText("No Items Found", "Cannot find any items to update, it seems that you haven't uploaded any items yet.")
                .ShowButton("ok");
        }
    }

    /// <summary>
    /// An item that is not installed shows a message and restarts the owned-item flow. For an
    /// installed one, the file to touch defaults to ItemData.txt in its content folder, and any
    /// .json file found replaces that path. If several exist, the last one in Directory.GetFiles
    /// order wins.
    /// </summary>
    private void OnOwnedItemSelectedForUpdate(WorkshopItem p_item) {
        uMyGUI_PopupManager.Instance.HidePopup("dropdown");
        if (!p_item.IsInstalled) {
            var popup = uMyGUI_PopupManager.Instance.ShowPopup("text") as uMyGUI_PopupText;
            popup.SetText("Not Installed", "This item is not installed. Please subscribe this item first!")
                .ShowButton("ok");
            OpenUpdateFromSubscription();
            return;
        } else {
            WorkshopItemUpdate itemUpdate = new WorkshopItemUpdate(p_item);
            string levelItemDataPath = Path.Combine(itemUpdate.ContentPath, "ItemData.txt");
            foreach (string file in Directory.GetFiles(itemUpdate.ContentPath)) {
                Debug.Log("Found file: " + Get.ColorString(file, Color.cyan));
                if (Path.GetFileName(file).EndsWith(".json")) {
                    try {
                        levelItemDataPath = Path.GetFullPath(file);
                    } catch (Exception) { }
                    Debug.Log(file);
                } 
            }
            // A line with the current local time is appended to that file before the upload popup
            // opens, so the content always differs from the previous upload.
            if (File.Exists(levelItemDataPath)) {
                File.AppendAllText(levelItemDataPath, "\nUpdate - " + DateTime.Now);
                var m_popup = uMyGUI_PopupManager.Instance.ShowPopup("steam_ugc_upload") as SteamWorkshopPopupUpload;
                m_popup.UploadUI.SetItemData(itemUpdate);
            } else {
                var popup = uMyGUI_PopupManager.Instance.ShowPopup("text") as uMyGUI_PopupText;
                popup.SetText("Not Installed", "This item is subscribed, but not installed. Please sync local files in Steam!")
                    .ShowButton("ok");
                OpenUpdateFromSubscription();
            }
        }
    }

    /// <summary>
    /// Each level subfolder is offered to GetItemUpdateFromFolder, and folders for which it returns
    /// null are left out. The chosen entry goes to OnExistingItemSelectedForUpdate through the
    /// captured list.
    /// </summary>
    public void OpenUpdateWorkshopFromFolder() {
        CloseSteamWorkshopChoice();
        SteamWorkshopMain.Instance.IsDebugLogEnabled = true;
        List<WorkshopItemUpdate> itemsAvailableForUpdate = new List<WorkshopItemUpdate>();
        string fullPath = LevelSerializer.GetPath();
        foreach (string directory in Directory.GetDirectories(fullPath)) {
            WorkshopItemUpdate directoryToUpdate = SteamWorkshopMain.Instance.GetItemUpdateFromFolder(directory);
            if(directoryToUpdate != null) {
                itemsAvailableForUpdate.Add(directoryToUpdate);
            }
        }

        if (itemsAvailableForUpdate.Count > 0) {
            string[] labels = new string[itemsAvailableForUpdate.Count];
            for (int index = 0; index < labels.Length; index++) {
                labels[index] = itemsAvailableForUpdate[index].Name;
            }

            var m_popup = uMyGUI_PopupManager.Instance.ShowPopup("dropdown") as uMyGUI_PopupDropdown;
            m_popup.SetEntries(labels)
                .SetOnSelected((int p_selectedIndex) => {
                    this.OnExistingItemSelectedForUpdate(itemsAvailableForUpdate[p_selectedIndex]);
                })
                .SetText("Select Item", "Select the item, which you want to update");
        } else {
            var m_popup = uMyGUI_PopupManager.Instance.ShowPopup("text") as uMyGUI_PopupText;
            m_popup
                .SetText("No Items Found", "Cannot find any items to update, it seems that you haven't uploaded any items yet.")
                .ShowButton("ok");
        }


    }

    /// <summary>
    /// Handles if the update from folder is clicked and the user has selected which one to upload to steam
    /// </summary>
    /// <param name="p_updateExistingItem">The workshop item data, based on the file path</param>
    private void OnExistingItemSelectedForUpdate(WorkshopItemUpdate p_updateExistingItem) {
        // Picks and stamps the file the same way as OnOwnedItemSelectedForUpdate, but a missing
        // file only shows a message and does not reopen the list.
        uMyGUI_PopupManager.Instance.HidePopup("dropdown");
        string levelItemDataPath = Path.Combine(p_updateExistingItem.ContentPath, "ItemData.txt");
        foreach (string file in Directory.GetFiles(p_updateExistingItem.ContentPath)) {
            Debug.Log("Found file: " + Get.ColorString(file, Color.cyan));
            if (Path.GetFileName(file).EndsWith(".json")) {
                try {
                    levelItemDataPath = Path.GetFullPath(file); 
                } catch (Exception) { }
                Debug.Log(file);
            }
        }
        Debug.Log("Content Path " + Get.ColorString(levelItemDataPath, Color.cyan));
        if (File.Exists(levelItemDataPath)) {
            File.AppendAllText(levelItemDataPath, "\nUpdate - " + DateTime.Now);
            var m_popup = uMyGUI_PopupManager.Instance.ShowPopup("steam_ugc_upload") as SteamWorkshopPopupUpload;
            m_popup.UploadUI.SetItemData(p_updateExistingItem);
        } else {
            var popup = uMyGUI_PopupManager.Instance.ShowPopup("text") as uMyGUI_PopupText;
            popup.SetText("Content File Is Missing", "Have you changed this item's data?!").ShowButton("ok");
        }
    }

    public void ShowBugReporter() {
        SRDebug.Instance.ShowBugReportSheet(null, false, null);
    }
    /// <summary>
    /// Opens a help page on the Steam community site in the system browser.
    /// </summary>
    public void OpenLevelEditorHelp() {
        Application.OpenURL("http://steamcommunity.com/sharedfiles/filedetails/?id=933979359");
    }

    /// <summary>
    /// Commits the picker colour as an action only when exactly one object with a special
    /// serialization is selected. Floats and the boolean pass through unchanged. The picker closes
    /// in every case, so closing with another selection drops the chosen colour.
    /// </summary>
    public void CloseColorPicker() {
        if(EditorObjectSelection.Instance.NumberOfSelectedObjects == 1) {
            if (EditorObjectSelection.Instance.LastSelectedGameObject != null && EditableObject.editableDict.ContainsKey(EditorObjectSelection.Instance.LastSelectedGameObject.transform) && EditableObject.editableDict[EditorObjectSelection.Instance.LastSelectedGameObject.transform].specialSerialization != EditableSpecialSerialization.None) {
                EditableObject editableObject = EditableObject.editableDict[EditorObjectSelection.Instance.LastSelectedGameObject.transform];
                ActionTransformSpecialSerializer actionSpS = new ActionTransformSpecialSerializer(editableObject.gameObject, editableObject.floatOne, editableObject.floatTwo, editableObject.floatThree, editableObject.boolean, editableObject.color, editableObject.floatOne, editableObject.floatTwo, editableObject.floatThree, editableObject.boolean, hsvPicker.currentColor);
                actionSpS.Execute();
                SetInspectorFor(EditableObject.editableDict[EditorObjectSelection.Instance.LastSelectedGameObject.transform]);
                EditableObject.editableDict[EditorObjectSelection.Instance.LastSelectedGameObject.transform].ExecuteSpecialSerializers();
            }
        }
        colorPickerCanvas.gameObject.SetActive(false);
    }
    /// <summary>
    /// Photon callback after a room is joined. Here it only writes a log line.
    /// </summary>
    public override void OnJoinedRoom() {
        Debug.Log("Test");
    }
    public void OpenWorkshopUploader() {
        WorkshopUploaderCanvas.gameObject.SetActive(true);
    }
    /// <summary>
    /// Pending uploader changes are applied and saved before the canvas hides.
    /// </summary>
    public void CloseWorkshopUploader() {
        WorkshopUploaderCanvas.ApplyChangesAndSaveCurrent();
        WorkshopUploaderCanvas.gameObject.SetActive(false);
    }
    [Inspector]
    public void OpenLoadLevelDialog() {
        FindAllCustomMaps();
        LoadSceneDialogPanel.gameObject.SetActive(true);
        for (int i = LoadLevelButton.loadLevelButtons.Count - 1; i >= 0; i--) {
            ObjectPoolExtensions.Recycle(LoadLevelButton.loadLevelButtons[i]);
        }
        LoadLevelButton.loadLevelButtons.Clear();
        for (int i = 0; i < mLevels.Count; i++) {
            LoadLevelButton levelButton = ObjectPoolExtensions.Spawn(LoadLevelButtonPrefab);
            levelButton.Load = true;
            levelButton.transform.SetParent(LoadSceneGrid);
            levelButton.transform.localScale = Vector3.one;
            levelButton.transform.SetZ(0);
            levelButton.SetLevel(mLevels[i]);
        }
    }
    [Inspector]
    public void OpenSaveLevelDialog() {
        FindAllCustomMaps();
        SaveSceneDialogPanel.gameObject.SetActive(true);

        saveMapNameInput.text = LevelSerializer.instance.mapName;
        for (int i = LoadLevelButton.loadLevelButtons.Count - 1; i >= 0; i--) {
            ObjectPoolExtensions.Recycle(LoadLevelButton.loadLevelButtons[i]);
        }
        LoadLevelButton.loadLevelButtons.Clear();
        for (int i = 0; i < mLevels.Count; i++) {
            LoadLevelButton levelButton = ObjectPoolExtensions.Spawn(LoadLevelButtonPrefab);
            levelButton.Load = false;
            levelButton.transform.SetParent(SaveSceneGrid);
            levelButton.transform.localScale = Vector3.one;
            levelButton.transform.SetZ(0);
            levelButton.SetLevel(mLevels[i]);
        }
    }
    /// <summary>
    /// Asks for confirmation only when editable objects exist. An empty map is reset right away.
    /// </summary>
    public void NewFile() {
        if (EditableObject.editableObjects.Count > 0) {
            DialogManager.PopUpDialog("New File", "Creating a new map will erase any unsaved progress on your current map, are you sure you want to do this?", DialogManager.DialogType.YesNoDialog, new DialogManager.dialogAnswer(ConfirmNewFile));
        } else {
            ConfirmNewFile();
        }
        
    }
    /// <summary>
    /// Also runs from Awake. The level is replaced and cleared and the name emptied. The starting
    /// object for unique ID 23 is then added through HandleAddingObject, which clears the selection
    /// and records the camera-based spawn point in its action.
    /// </summary>
    public void ConfirmNewFile() {
        LevelSerializer.currentLevel = new Level();
        LevelSerializer.instance.ClearLevel();
        LevelSerializer.instance.mapName = string.Empty;
        GameObject startingGround = HandleAddingObject(LevelSerializer.instance.GetObjectPrefabFromUniqueID(23));
        // The move to (0, 5, 0) happens after the add action, outside it. The camera is then set
        // at (3, 7, -8), pitched 30 degrees and yawed -30.
        startingGround.transform.position = new Vector3(0f, 5f, 0f);
        EditorCamera.Instance.Camera.transform.position = new Vector3(3, 7, -8);
        EditorCamera.Instance.Camera.transform.rotation = Quaternion.Euler(30, -30, 0);
        // Runs after the old objects have been cleared.
        HierarchyButton.CleanHierarchyOfGarbage();
    }
    public void CloseLoadLevelDialog() {
        LoadSceneDialogPanel.gameObject.SetActive(false);
    }
    public void CloseSaveLevelDialog() {
        SaveSceneDialogPanel.gameObject.SetActive(false);
    }
}
