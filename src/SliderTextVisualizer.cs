/*
 * Shows a slider's value as colored rich text on a Text or TMP_Text label on the same object. The
 * label is formatted with an optional prefix, suffix and zero replacement. The slider comes from
 * the inspector or, failing that, the nearest parent, and the label refreshes shortly after each
 * enable.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SliderTextVisualizer : MonoBehaviour
{

	Text mText;
	TMP_Text mTextP;
	public string zerotext = string.Empty;
	public bool wholeNumber = true;
	public string prefix;
	public string sufix;
	public Color valueColor = Color.white;
	public Slider pSlider;

	void Awake()
	{
		mText = GetComponent<Text>();
		mTextP = GetComponent<TMP_Text>();
		if (pSlider == null)
			pSlider = GetComponentInParent<Slider>();
	}

	void OnEnable()
	{
		// Runs by name after 0.05 seconds, and ChangeValueParent then checks again that the object
		// is still active in the hierarchy.
		Invoke("ChangeValueParent", 0.05f);
	}

	public void ChangeValueParent()
	{
		if (pSlider != null && gameObject.activeInHierarchy)
		{
			ChangeValue(pSlider);
		}
	}

	public void ChangeValue(Slider mSlider)
	{
		if (mSlider == null)
			return;

		Color32 color = valueColor;
		string hex = "#" + color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
		string Value = prefix + " <color=" + hex + ">" +  (!wholeNumber ? mSlider.value.ToString("0.0") : mSlider.value.ToString("0")) + "</color>" + sufix;

		// Values within ±0.005 count as zero, so 0.004 shows zerotext, but only when zerotext is
		// non-empty.
		if (mSlider.value > -0.005f && mSlider.value < 0.005f && !string.IsNullOrEmpty(zerotext))
			Value = zerotext;
		
		if (mText != null)
			mText.text = Value;

		if (mTextP != null)
			mTextP.text = Value;
	}
}
