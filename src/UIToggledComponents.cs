/*
 * Enables or disables the listed components to follow a UIToggle: each time its onChange fires,
 * activate entries take the toggle's value and deactivate entries take the opposite.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UIToggle))]
[AddComponentMenu("NGUI/Interaction/Toggled Components")]
[ExecuteInEditMode]
public class UIToggledComponents : MonoBehaviour
{
	public List<MonoBehaviour> activate;
	public List<MonoBehaviour> deactivate;

	[HideInInspector][SerializeField] MonoBehaviour target;
	[HideInInspector][SerializeField] bool inverse = false;

	void Awake()
	{
		// A single serialized target is moved into activate, or into deactivate when inverse is
		// set, only if both lists are empty; otherwise it is discarded.
		if (target != null)
		{
			if (activate.Count == 0 && deactivate.Count == 0)
			{
				if(inverse)
					deactivate.Add(target);
				else
					activate.Add(target);
			}
			else target = null;
		}

		UIToggle toggle = GetComponent<UIToggle>();
		EventDelegate.Add(toggle.onChange, Toggle);
	}

	public void Toggle()
	{
		// Reads UIToggle.current, so it expects to be called from a toggle's change notification.
		if (enabled)
		{
			for(int i = 0; i < this.activate.Count; ++i)
			{
				MonoBehaviour mb = this.activate[i];
				mb.enabled = UIToggle.current.value;
			}
			
			for(int i = 0; i < this.deactivate.Count; ++i)
			{
				MonoBehaviour mb = this.deactivate[i];
				mb.enabled = !UIToggle.current.value;
			}
		}
	}
}
