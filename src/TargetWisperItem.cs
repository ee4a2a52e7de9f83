/*
 * Row that shows a whisper target as a grey "@name" label and, when clicked, puts that name into
 * the linked input field.
 */
using UnityEngine;

public class TargetWisperItem : MonoBehaviour {

	[SerializeField] UILabel _lbTargetWisper;
    public UIInput IptWisper { get; set; }
    string TagetName { get; set; }

	public void OnClickWisperItem(){
        if (IptWisper != null)
        {
            IptWisper.ClearText();
            IptWisper.value = TagetName;
        }
	}

    public void SetTargetWisperName(string name)
    {
        // An empty or null name leaves the row unchanged.
        if (!string.IsNullOrEmpty(name))
        {
            _lbTargetWisper.text = string.Format("[999999]@{0}", name);
            TagetName = name;
            BoxCollider col = GetComponent<BoxCollider>();
            // The collider grows to the label size plus 13 wide and 40 high so the whole text is
            // clickable.
            col.size = new Vector3(_lbTargetWisper.width + 13, _lbTargetWisper.height + 40);
        }
    }
}
