using UnityEngine;

namespace WhatTheBox
{
	/// <summary>
	/// Bobs its object up and down around where it was enabled and turns it slowly.
	/// </summary>
	public class Breathe : MonoBehaviour
	{
		public float amplitude = 0.25f;
		public float speed = 2f;
		public float turnSpeed = 45f;

		private Vector3 origin;

		void OnEnable()
		{
			origin = transform.localPosition;
		}

		void Update()
		{
			transform.localPosition = origin + Vector3.up * Mathf.Sin(Time.time * speed) * amplitude;
			transform.Rotate(0f, turnSpeed * Time.deltaTime, 0f);
		}
	}
}
