/*
 * Fills one row of the gold-transfer history from a SentGoldHistory record given by the list. It
 * compares the selected character's name with the record's sender and receiver to choose whose
 * name to show, the minus or plus icon, and the sent or received label. The date, balance and
 * amount are filled in every case.
 */
using UnityEngine;

public class SentGoldHistoryListItem : BaseListItem
{
    [SerializeField]
    private UILabel _lbNickName = null;

    [SerializeField]
    private UILabel _lbDate = null;

    [SerializeField]
    private UILabel _lbType = null;

    [SerializeField]
    private UILabel _lbBalanceGold = null;

    [SerializeField]
    private UILabel _lbGold = null;

    [SerializeField]
    private UISprite _spTypeIcon = null;

    public SentGoldHistory _CurrentItem;

    public override void OnStopedList()
    {
        base.OnStopedList();
    }

    public override void OnSetItemData(int index, object obj)
    {
        // The base list item handles its own bookkeeping first; obj must be a SentGoldHistory, or
        // the cast throws.
        base.OnSetItemData(index, obj);

        _CurrentItem = (SentGoldHistory)obj;

        GameCharacter currentCharacter = CharacterManager.Instance.SeletedCharacter;

        // CompareTo returns 0 only for an exact match. If the character is neither sender nor
        // receiver, the name, icon and type labels keep whatever they showed before.
        if (currentCharacter.Name.CompareTo(_CurrentItem.SenderName) == 0)
        {
            _lbNickName.text = _CurrentItem.ReciverName;
            _spTypeIcon.spriteName = "05_gold_minner";
            // The bracketed hex prefix is NGUI color markup that tints the localized label.
            _lbType.text = string.Format("[205174]{0}", Localization.Get("sent_gold"));
        }
        else if(currentCharacter.Name.CompareTo(_CurrentItem.ReciverName) == 0)
        {
            _lbNickName.text = _CurrentItem.SenderName;
            _spTypeIcon.spriteName = "05_gold_plus";
            _lbType.text = string.Format("[d73939]{0}", Localization.Get("got_gold"));
        }        

        _lbDate.text = _CurrentItem.LogDate;
        // The "n0" format adds group separators and drops decimals, so 1234567 prints as
        // "1,234,567" under an English culture.
        _lbBalanceGold.text = string.Format("{0} {1}", Localization.Get("balance"), _CurrentItem.AfterGoldCount.ToString("n0"));
        _lbGold.text = _CurrentItem.SendGoldCount.ToString("n0");
    }
}
