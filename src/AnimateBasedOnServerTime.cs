/*
 * Eases this object's local position and/or rotation toward offsets scaled by an animation curve
 * sampled over time. Start records the starting local pose, and each FixedUpdate samples the
 * curve, adds the curve-scaled movementAmount and rotationAmount to that pose, and interpolates
 * toward the result. Online with more than one real player, the clock is
 * CGameManager.ElapsedTimeInTurn rather than local Time.time.
 */
using UnityEngine;
using WhatTheBox;

public class AnimateBasedOnServerTime : MonoBehaviour {

	public float animationSpeed = 30;
	
	public bool animateMovement;
	
	private Vector3 originalPos;
	
	public Vector3 movementAmount;

	public AnimationCurve curve;
	
	public bool animateRotation;
	
	private Quaternion originalRotation;
	
	public Vector3 rotationAmount;
	
	// Use this for initialization
	void Start () {
		
		// The base pose is captured once, so offsets never pile up from frame to frame.
		originalRotation = this.transform.localRotation;
		
		originalPos = this.transform.localPosition;
	}
	
	// Update is called once per frame
	void FixedUpdate () {
		
			
		float curveTime = Time.time;
        
        if(PhotonNetwork.connected &&  CPlayerManager.realPlayersList.Count > 1)
        {
            curveTime = CGameManager.ElapsedTimeInTurn;
        }

            // For example, speed 30 at time 2 samples the curve at 60; the curve's wrap modes
            // decide the value past its last key.
            curveTime *= animationSpeed;

			if(animateMovement)
			{
				Vector3 desiredPos = new Vector3(originalPos.x + movementAmount.x  *
                    curve.Evaluate(curveTime),
					originalPos.y + movementAmount.y * curve.Evaluate(curveTime),
					originalPos.z + movementAmount.z * curve.Evaluate(curveTime));
			
				// A factor of deltaTime × 20 closes 40% of the remaining gap per 0.02 s step.
				this.transform.localPosition = Vector3.Lerp(this.transform.localPosition, desiredPos, Time.deltaTime * 20);
			}
			
			if(animateRotation)
			{
				Quaternion desiredRotation =
					Quaternion.Euler(originalRotation.eulerAngles.x +
					rotationAmount.x * curve.Evaluate(curveTime),
					originalRotation.eulerAngles.y + rotationAmount.y * curve.Evaluate(curveTime),
					originalRotation.eulerAngles.z + rotationAmount.z * curve.Evaluate(curveTime));
				
				this.transform.localRotation = Quaternion.Slerp(this.transform.localRotation, desiredRotation, Time.deltaTime * 20);
			}
		
	}
}
