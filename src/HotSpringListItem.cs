using UnityEngine;

/// <summary>
/// One hot spring row; Channel and TownName are kept so a row can be matched without reading
/// labels.
/// </summary>
public class HotSpringListItem : MonoBehaviour {
	[SerializeField] private UILabel _lbChannel;
	[SerializeField] private UILabel _lbPlace;
	[SerializeField] private UILabel _lbDate;
    [SerializeField]    private UILabel _lbitemnames;
    [SerializeField]    private UILabel _lbOwner;

	public int Channel {
		get;
		private set;
	}
	
	public string TownName {
		get;
		private set;
	}

    public void SetHotSpringItem(int remaining, int channel, string townname, string names) {
		Channel = channel;
		_lbChannel.text = Channel.ToString();
		// TownName is stored as well as shown so Equal can compare against it.
		_lbPlace.text = TownName = townname;
		// Remaining time is shown in minutes, e.g. 15 shows as "15분".
		_lbDate.text = string.Format("{0}분", remaining);
        _lbitemnames.text = names;
	}

	public bool Equal(int channel, string townname) {
		// TownName is null until SetHotSpringItem or Summit sets it, so Equal must not be called before that.
		if(Channel == channel && TownName.Equals(townname))
			return true;
		return false;
	}

	// Group header caption (EventAlram).
	public string Summit {
		set { _lbPlace.text = TownName = value; }
	}

	// The group's item names.
	public string Titles {
		set { _lbitemnames.text = value; }
	}

	public void Show() {
		gameObject.SetActive(true);
	}

	// Shows when the group was last refreshed.
	public void ReflashTime() {
		_lbDate.text = System.DateTime.Now.ToString("HH:mm");
	}

	// Called by name through DelayExe: lays out the news table once the labels have their size.
	public void Reposition() {
		GetComponentInParent<UITable>().Reposition();
	}

}
