/*
 * A third-person follow camera for the locally owned player, driven by Rewired player 0 and the
 * mouse. Start removes the component from players not owned locally. Update handles cursor locking
 * and zoom switching; LateUpdate then calls Apply, which turns the yaw and pitch angles and a
 * smoothed distance into the main camera's position and rotation. While the local player is
 * spectating, Update runs SpectatingUpdate instead and LateUpdate skips Apply, so the camera
 * becomes a free-fly camera steered by keys and mouse drags.
 */
using System;
using UnityEngine;
using Rewired;
using DG.Tweening;

namespace WhatTheBox {
	public class CameraManager : MonoBehaviour {
		public bool lockToRearOfTarget;
		[Tooltip("Set this as false if a component of a prefab being instanciated by Photon Network, and manually call OnStartFollowing() when and if needed.")]
		public bool followOnStart = false;
		/// <summary>
		/// Static, so every instance shares one value; Start reloads it from saved settings,
		/// defaulting to 50.
		/// </summary>
		public static float sensitivity = 1000f;
		public CPlayerManager myPlayer;
		private Transform cameraTransform;
		private bool isFollowing;
		/// <summary>
		/// Yaw (xDeg) and pitch (yDeg) in degrees, accumulated from mouse input; Apply builds the
		/// camera rotation from them each frame.
		/// </summary>
		private float xDeg;
		private float yDeg;
		public float targetHeight = 0.85f;
		public float distance = 4f;
		/// <summary>
		/// currentDistance is the smoothed distance actually used, desiredDistance the requested
		/// one, and correctedDistance the requested one shortened by wall hits.
		/// </summary>
		private float currentDistance;
		public float desiredDistance;
		private float correctedDistance;
		public float offsetFromWall = 0.1f;
		public float maxDistance = 10f;
		public float minDistance = 2f;
		public float xSpeed = 200f;
		public float ySpeed = 200f;
		public float yMinLimit = -80f;
		public float yMaxLimit = 80f;
		public float zoomRate = 40f;
		public float rotationDampening = 3f;
		public float zoomDampening = 5f;
		/// <summary>
		/// -1 sets every layer bit, so the wall linecast tests all layers unless changed in the
		/// inspector.
		/// </summary>
		public LayerMask collisionLayers = -1;
		public bool allowMouseInputX = true;
		public bool allowMouseInputY = true;
		private bool rotateBehind;
		private bool mouseSideButton;
		/// <summary>
		/// Zoom preset index from 0 to 2, read by SetZoomToCurrent.
		/// </summary>
		public int currentZoom = 1;
		private float coolDown = .5f;
		private float turnSpeed = 2.0f;
		private float panSpeed = 1.0f;
		private float zoomSpeed = 1.0f;
		private float pbuffer;
		private Vector3 mouseOrigin;
		public bool isPanning;
		public bool isRotating;
		public bool isZooming;

		/// <summary>
		/// Start sets the index to 2 but does not call SetZoomToCurrent, so the distance fields
		/// keep their inspector values until the first switch.
		/// </summary>
		private void Start() {
			sensitivity = SaveManager.GetFloat("Sensitivity", 50f);
			currentZoom = 2;
			this.myPlayer = base.GetComponent<CPlayerManager>();
			if(this.myPlayer.photonView.isMine == false)
				Destroy(this);
			else if(this.followOnStart == true)
				OnStartFollowing();
		}
		
		private Rewired.Player _player;
		/// <summary>
		/// Fetches Rewired player 0 on first read if nothing was assigned.
		/// </summary>
		public Rewired.Player player { //Rewired Player for this unit, but instead of setting manually in script, may be better to use this instead
			get {
				if(_player == null) _player = ReInput.players.GetPlayer(0);
				return _player;
			}
			set { _player = value; }
		}
		
		[System.NonSerialized]
		private bool initialized = false;
		
		private void Initialize() { //haven't found a better time to do this AND have the mouse sensitivty set properly on startup
			player = ReInput.players.GetPlayer(0);
			initialized = true;
		}
		
		private bool wasLocked;
		/// <summary>
		/// Returns early in the "Reload" scene, for players not owned locally, and until Rewired is
		/// ready, so no input is read in those cases.
		/// </summary>
		private void Update() {
			if(CPlayerManager.ActiveSceneName == "Reload")
				return;
			
			if(this.myPlayer != null && this.myPlayer.photonView.isMine == false)
				return;
			
			if(!ReInput.isReady)
				return;
			if(initialized == false) Initialize();
			
			if (CPlayerManager.myPlayer != null && CPlayerManager.myPlayer.Spectating ) {
				this.SpectatingUpdate();
				return;
			}

			if (player.GetButtonDown("ZoomSwitch"))
				SwitchZoom();
			
			// Fire, right click or middle click relock the cursor, except when the pointer is over
			// a UI element; Esc unlocks it below.
			if(player.GetButtonDown("Fire") || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2)) {
				//try to regain lock
				if (
					UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
				{
					return; //don't lock cursor if the mouse is over the UI
				}

				Cursor.lockState = CursorLockMode.Locked;
				CGameManager.lastTimeLockedCursor = Time.realtimeSinceStartup;
			}

			if(player.GetButtonDown("Esc"))
				Cursor.lockState = CursorLockMode.None;
			
			// wasLocked only mirrors whether the cursor lock changed since the previous frame.
			if(Cursor.lockState != CursorLockMode.Locked && wasLocked) {
				//active game is no longer in focus
				//acts as a toggle
				wasLocked = false;
			}
			else if(Cursor.lockState == CursorLockMode.Locked && !wasLocked) {
				//active game is in focus again
				//acts as a toggle
				wasLocked = true;
			}
		}
		
		/// <summary>
		/// Free-fly spectator controls: the movement axes slide the camera along its forward and
		/// right vectors, and mouse drags rotate, pan or dolly it.
		/// </summary>
		private void SpectatingUpdate() {
			//unlock the mouse while spectating
			if (Cursor.lockState != CursorLockMode.None) {
				Cursor.lockState = CursorLockMode.None;
			}

			// A right click both toggles cursor visibility here and starts panning below.
			if (Input.GetMouseButtonDown(1)) {
				Cursor.visible = !Cursor.visible;
			}

			if (Input.GetAxisRaw("Vertical") != 0f) {
				this.cameraTransform.localPosition = Vector3.Lerp(this.cameraTransform.localPosition, this.cameraTransform.localPosition + this.cameraTransform.forward * Input.GetAxisRaw("Vertical") * 0.835f, Time.deltaTime *12f);
			}
			if (Input.GetAxisRaw("Horizontal") != 0f) {
				this.cameraTransform.localPosition = Vector3.Lerp(this.cameraTransform.localPosition, this.cameraTransform.localPosition + this.cameraTransform.right * Input.GetAxisRaw("Horizontal") * 0.835f, Time.deltaTime *12f);
			}
			if (Input.GetMouseButtonDown(0))
			{
				this.mouseOrigin = Input.mousePosition;
				this.isRotating = true;
			}
			if (Input.GetMouseButtonDown(1))
			{
				this.mouseOrigin = Input.mousePosition;
				this.isPanning = true;
			}
			if (Input.GetMouseButtonDown(2))
			{
				this.mouseOrigin = Input.mousePosition;
				this.isZooming = true;
			}
	
			// disable movements on button release
			if (!Input.GetMouseButton(0)) this.isRotating = false;
			if (!Input.GetMouseButton(1)) this.isPanning=false;
			if (!Input.GetMouseButton(2)) this.isZooming = false;

			// rotate camera
			if (this.isRotating)
			{
				// Drag amount is measured from the press point in viewport units and applied every
				// frame it is held, so the turn speed grows with how far the mouse has moved from
				// where it was pressed.
				Vector3 pos = Camera.main.ScreenToViewportPoint(Input.mousePosition - this.mouseOrigin);

				this.cameraTransform.RotateAround(this.cameraTransform.localPosition, this.cameraTransform.right, -pos.y * this.turnSpeed);
				this.cameraTransform.RotateAround(this.cameraTransform.localPosition, Vector3.up, pos.x * this.turnSpeed);
			}
	
			// move camera
			if (this.isPanning)
			{
				Vector3 pos = Camera.main.ScreenToViewportPoint(Input.mousePosition - this.mouseOrigin);
				Vector3 move = new Vector3(pos.x * this.panSpeed, pos.y * this.panSpeed, 0);

				this.cameraTransform.Translate(move, Space.Self);
			}
	
			// move camera on z-axis
			if (this.isZooming)
			{
				Vector3 pos = Camera.main.ScreenToViewportPoint(Input.mousePosition - this.mouseOrigin);
				Vector3 move = pos.y * zoomSpeed * this.cameraTransform.forward; 

				this.cameraTransform.Translate(move, Space.World);
			}
		}
		
		void LateUpdate() { //lateupdate gets the position of the character after any adjustments made in Update()
			if (CPlayerManager.myPlayer != null && CPlayerManager.myPlayer.Spectating ) {
				return;
			}
			
			// Picks up Camera.main again if the camera reference was lost while following.
			if(cameraTransform == null && isFollowing) OnStartFollowing();
			if(isFollowing) Apply();
		}
		
		/// <summary>
		/// Outside the editor, regaining window focus relocks the cursor.
		/// </summary>
		void OnApplicationFocus(bool focus) {
			if(!Application.isEditor) {
				if(focus)
					Cursor.lockState = CursorLockMode.Locked;
			}
		}
		
		/// <summary>
		/// Seeds yaw and pitch from this object's rotation, so following starts with the camera
		/// aligned to the target's facing, and resets all three distances to distance.
		/// </summary>
		public void OnStartFollowing() {
			cameraTransform = Camera.main.transform;
			isFollowing = true;
			Vector3 angles = transform.eulerAngles;
			xDeg = angles.y;
			yDeg = angles.x;
			
			currentDistance = distance;
			desiredDistance = distance;
			correctedDistance = distance;
			
			if(lockToRearOfTarget) rotateBehind = true;
			
			Cursor.lockState = CursorLockMode.Locked;
			CGameManager.lastTimeLockedCursor = Time.realtimeSinceStartup;
		}
		
		/// <summary>
		/// Computes the orbit position each frame; instant skips distance smoothing, which
		/// SetZoomToCurrent uses so a preset change takes effect at once.
		/// </summary>
		void Apply(bool instant = false) {
			if(!isFollowing)
				return;
			
			if(pbuffer > 0f)
				pbuffer -= Time.deltaTime;
			if(pbuffer < 0f)
				pbuffer = 0f;
			
			if(mouseSideButton) { if(player.GetAxisRaw("Vertical") != 0f) mouseSideButton = false; }
			
			Vector3 targetOffset;
			
			// Mouse look only applies when no IMGUI control holds the mouse and the cursor is
			// locked.
			if(GUIUtility.hotControl == 0 && Cursor.lockState != CursorLockMode.None) {
				float minStickPower = 0.01f;
				if(this.myPlayer != null && this.myPlayer.state == PlayerState.Live) {
					if(Get.IntervalElapsedSince(myPlayer.lastTimeMovedMouse, 0.8f))
						minStickPower = 0.025f;
					else
						minStickPower = 0.01f;
				}
				
				// With sensitivity 50, minStickPower 0.01 and xSpeed 200, each unit of axis input
				// adds 50*0.01*200*0.02 = 2 degrees of yaw; with 0.025 it adds 5.
				if(allowMouseInputX)
					xDeg += player.GetAxisRaw("MouseHorizontal") * (sensitivity * minStickPower) * xSpeed * 0.02f;
				else
					this.RotateBehindTarget();
				
				if(allowMouseInputY)
					yDeg -= player.GetAxisRaw("MouseVertical") * (sensitivity * minStickPower) * ySpeed * 0.02f;
				
				if(!lockToRearOfTarget) rotateBehind = false;
			}
			
			
			// Pitch is wrapped once by 360 and then kept between yMinLimit and yMaxLimit, -80 to
			// 80 by default.
			yDeg = ClampAngle(yDeg, yMinLimit, yMaxLimit);
			
			Quaternion rotation = Quaternion.Euler(yDeg, xDeg, 0);
			// With the default minDistance of 2, the zero distance set by preset 0 is raised to 2
			// here.
			this.desiredDistance = Mathf.Clamp (this.desiredDistance, this.minDistance, this.maxDistance);
			this.correctedDistance = this.desiredDistance;
			// The resulting position is targetHeight above the pivot, moved back along the view
			// direction by the distance, for example 1 up and 4 back for preset 2.
			targetOffset = new Vector3(0.0f, -this.targetHeight, 0.0f);
			// Calculate the desired position for the camera.
			Vector3 position = this.transform.position - (rotation * Vector3.forward * this.desiredDistance + targetOffset);
			// See if there is something between the camera position and the target.
			RaycastHit collisionHit;
			Vector3 trueTargetPosition = new Vector3(this.transform.position.x, this.transform.position.y + this.targetHeight, this.transform.position.z);
			bool isCorrected = false;
			if (Physics.Linecast(trueTargetPosition, position, out collisionHit, this.collisionLayers))
			{
				// A hit 3 units from the pivot with offsetFromWall 0.1 gives 2.9, keeping the
				// camera just in front of the wall.
				this.correctedDistance = Vector3.Distance(trueTargetPosition, collisionHit.point) - this.offsetFromWall;
				isCorrected = true;
			}
			// For smoothing, lerp distance only if either distance wasn't corrected, or correctedDistance is more than currentDistance.
			this.currentDistance = !isCorrected || this.correctedDistance > this.currentDistance ? Mathf.Lerp(this.currentDistance, this.correctedDistance, Time.deltaTime * this.zoomDampening) : this.correctedDistance;
			// The following line lerps the distance when it grows or is unobstructed but snaps it
			// when a wall pulls it in, so the camera never eases through geometry.
			if (instant) this.currentDistance = this.correctedDistance;
			// Keep within limits.
			this.currentDistance = Mathf.Clamp(this.currentDistance, this.minDistance, this.maxDistance);
			// Recalculate position based on the new currentDistance.
			position = this.transform.position - (rotation * Vector3.forward * this.currentDistance + targetOffset);
			
			if(cameraTransform != null) {
				// While the cursor is unlocked the camera keeps following in position but its
				// rotation is left unchanged.
				if(Cursor.lockState != CursorLockMode.None)
					cameraTransform.rotation = rotation;
				cameraTransform.position = position;
			}
		}
		
		/// <summary>
		/// Cycles 1 to 2, then 2 to 0, since 3 exceeds 2 and wraps.
		/// </summary>
		public void SwitchZoom() {
			this.currentZoom++;
			if(this.currentZoom > 2)
				this.currentZoom = 0;
			this.SetZoomToCurrent();
		}
		
		/// <summary>
		/// Each preset sets all four distance fields together so Apply has nothing left to lerp
		/// between.
		/// </summary>
		public void SetZoomToCurrent() {
			switch(this.currentZoom) {
				case 0:
					this.targetHeight = 0.75f;
					this.desiredDistance = 0f;
					this.currentDistance = 0f;
					this.correctedDistance = 0f;
					distance = 0f;
					this.Apply(true);
					break;
				case 1:
					this.targetHeight = 1f;
					this.desiredDistance = 2.5f;
					this.currentDistance = 2.5f;
					this.correctedDistance = 2.5f;
					distance = 2.5f;
					this.Apply(true);
					break;
				case 2:
					this.targetHeight = 1f;
					this.currentDistance = 4f;
					this.correctedDistance = 4f;
					this.desiredDistance = 4f;
					distance = 4f;
					this.Apply(true);
					break;
			}
		}
		
		/// <summary>
		/// Used when horizontal mouse input is off: yaw moves a fraction
		/// rotationDampening*deltaTime of the way to the target's yaw, about 0.048 at 3 and 60
		/// frames per second.
		/// </summary>
		void RotateBehindTarget() {
			float targetRotationAngle = this.transform.eulerAngles.y;
			float currentRotationAngle = this.cameraTransform.eulerAngles.y;
			xDeg = Mathf.LerpAngle(currentRotationAngle, targetRotationAngle, rotationDampening*Time.deltaTime);
			
			// Stop rotating behind once we're close
			if(targetRotationAngle == currentRotationAngle) {
				if(!lockToRearOfTarget) 
					rotateBehind = false;
			}
			else 
				rotateBehind = true;
		}

		/// <summary>
		/// One wrap only: 370 becomes 10 and -370 becomes -10, and the result is then clamped to
		/// the given range.
		/// </summary>
		float ClampAngle(float angle, float min, float max) {
			if(angle < -360F)
				angle += 360F;
			if(angle > 360F)
				angle -= 360F;
			return Mathf.Clamp (angle, min, max);
		}
	}
}
