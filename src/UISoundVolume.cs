/*
 * Keeps a slider and NGUITools.soundVolume in step: Awake copies the volume into the slider, and
 * each slider change writes it back.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Sound Volume")]
[RequireComponent(typeof(UISlider))]
public class UISoundVolume : MonoBehaviour
{
	void Awake ()
	{
		UISlider slider = GetComponent<UISlider>();
		slider.value = NGUITools.soundVolume;
		EventDelegate.Add(slider.onChange, OnChange);
	}

	void OnChange ()
	{
		NGUITools.soundVolume = UIProgressBar.current.value;
	}
}
