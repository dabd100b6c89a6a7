using UnityEngine;
using TMPro;
using DG.Tweening;

public class NameShower : MonoBehaviour
{
	/// <summary>
	/// Pooled instances are reset in OnEnable, so the fade-out timer restarts on every reuse.
	/// </summary>
	public float DisappearIn = 1.2f; //after the item is recycled and given again, it must have the same DisappearIn value or else it will bug out
	float timestarted;
	bool disappearing;
	TextMeshPro text;

	void OnEnable()
	{
		if (text == null)
			text = GetComponent<TextMeshPro>();
		timestarted = Time.time;
		disappearing = false;
		text.DOFade(1f, 0.5f);
	}

	public void SetName(string nameSet)
	{
		text.text = nameSet;
	}

	void Update()
	{
		// Faces the text the same way as the camera, so it reads correctly from any viewing angle.
		transform.LookAt(transform.position + Camera.main.transform.rotation * Vector3.forward, Camera.main.transform.rotation * Vector3.up);
		// The flag makes the fade-out tween start only once per activation.
		if (!disappearing)
		{
			if (Get.IntervalElapsedSince(timestarted, DisappearIn))
			{
				disappearing = true;
				// The object goes back to the pool only after the fade completes.
				text.DOFade(0f, 0.5f).OnComplete(Disappear);
			}
		}
	}

	void Disappear()
	{
		this.Recycle();
	}
}
