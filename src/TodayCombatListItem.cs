/*
 * Row that shows a title and a content string in its two labels.
 */
using UnityEngine;

public class TodayCombatListItem : MonoBehaviour {

	[SerializeField] UILabel _lbtitle;
	[SerializeField] UILabel _lbcontent;

    public void Set(string title, string content)
    {
		_lbtitle.text = title;
		_lbcontent.text = content;
    }
}
