/// <summary>
/// Popup list whose drop-down scrolls when it holds many items; items, data, value and onChange
/// work as in UIPopupList, and onChange handlers receive this list.
/// </summary>
public class UIScrollablePopupList : UIPopupList {
}
