using UnityEngine;

/// <summary>
/// One item row under a hot spring group in the news tab: class, name, remaining time and a "new"
/// mark.
/// </summary>
public class HotSpringTitle : MonoBehaviour {
	[SerializeField] private UILabel _lbItemClass;
	[SerializeField] private UILabel _lbItemName;
	[SerializeField] private UILabel _lbTime;
	[SerializeField] private GameObject _goNew;

	public string ItemClass {
		set { _lbItemClass.text = value; }
	}

	public string ItemName {
		set { _lbItemName.text = value; }
	}

	public string Time {
		set { _lbTime.text = value; }
	}

	public bool New {
		set { _goNew.SetActive(value); }
	}
}
