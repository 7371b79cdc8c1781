/*
 * Records through ChangedValue that a setting was edited; HaveBeenChanged reports that flag, and
 * nothing here clears it.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class Options : MonoBehaviour
{
	void Start()
	{
	}

	void Update()
	{

	}

    bool changed = false;

	public void ChangedValue()
	{
		changed = true;
	}

	public void LoadSettings()
	{
	}

	public void SaveSettings()
	{
	}

	public bool HaveBeenChanged()
	{
		return changed;
	}
}
