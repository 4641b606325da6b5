/*
 * Shows RequestManager's advertising ID in the InputField on this GameObject; on the production
 * server it instead disables that field and clears its text.
 */
using UnityEngine;
using EVDENIX.Unity;

public class DeviceDisplay : MonoBehaviour {

	private UnityEngine.UI.InputField _inputField;

	// Use this for initialization
	private void Start () {
		_inputField = GetComponent<UnityEngine.UI.InputField>();
	
		UpdateDisplay();
	}
	
	public void UpdateDisplay() {
		if ( RequestManager.Server == ServerType.Prod ) {
			var inputField = GetComponent<UnityEngine.UI.InputField>();
			if ( inputField != null )
			{
				inputField.enabled = false;
			}

			_inputField.text = string.Empty;
		} else {
			_inputField.text = RequestManager.AdvertisingID;
		}
	}
}
