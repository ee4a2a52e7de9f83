/*
 * Component whose click handler gathers the account's token, name and two further account fields,
 * the selected character's CIDSTR and Name, and a marker for the chat connection state into one
 * string, then shows it as a toast for three seconds.
 */
using UnityEngine;
using System.Text;

public class TestLoginInfo : MonoBehaviour
{

    [SerializeField]
    private UILabel _label;

    public void OnClickLogininfo()
    {
        StringBuilder sb = new StringBuilder();
        Account acc = Account.Get;
        sb.Append("token : ").Append(acc.AccessToken).Append("name : " + acc.AccountName).Append("sn : " + acc.CyletixSN + "@@" + acc.NPID);
        sb.Append("cid" + CharacterManager.Instance.SeletedCharacter.CIDSTR);
        sb.Append("name" + CharacterManager.Instance.SeletedCharacter.Name);
        sb.Append(TalkChatManager.Instance.IsNullOrClose() ? "끊김!!!!!" : "열림@@@@");

        Toast.Show(3f,sb.ToString());
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
