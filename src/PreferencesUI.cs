/*
 * Shows the sound and vibration icon pairs from the saved settings, keeping one image of each pair
 * enabled, at startup and whenever Refresh is called.
 */
using UnityEngine;
using UnityEngine.UI;
using Smart = SmartLocalization;

using Lean;

public class PreferencesUI : Singleton<PreferencesUI> {

	[SerializeField] Image vibrationOn;
	[SerializeField] Image vibrationOff;

	[SerializeField] Image soundOn;
	[SerializeField] Image soundOff;

	public static void Refresh(){

		if(!instance) return;

		instance.soundOff.enabled = SaveHelper.SOUND_ON;
		instance.soundOn.enabled = !SaveHelper.SOUND_ON;

		instance.vibrationOff.enabled = SaveHelper.VIBRATION_ON;
		instance.vibrationOn.enabled = !SaveHelper.VIBRATION_ON;


	}

	protected override void Initialize ()
	{
		Refresh();
	}


}
