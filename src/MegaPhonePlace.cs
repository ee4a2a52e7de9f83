/*
 * Hosts the megaphone list, logging an analytics event on wake and reloading the list when the
 * screen starts showing or refresh is pressed.
 */
using UnityEngine;

public class MegaPhonePlace : MonoBehaviour {

	[SerializeField] private MegaphoneList _megaphoneList;

	void Awake() {
		AnalyticsBox.ClickAnalytics ("ON_MEGAPHONE_PLACE");
	}

	public void OnShowNotify(bool finisedanim) {
		if( !finisedanim ) {
			_megaphoneList.InitMegaphoneList();
		}
	}

	public void OnHideNotify(bool finisedanim) {

	}

	public void OnClickReflash() {
		_megaphoneList.InitMegaphoneList();
	}
}
