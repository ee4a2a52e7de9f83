/*
 * Keeps a list of member names, each tagged as an app or game member, and answers queries over it.
 * Names are unique across both kinds because AddMember checks only the name. Every getter builds a
 * new list in insertion order.
 */
using System.Collections.Generic;
using System.Linq;

public class ChatMember {
	public enum Kind { APP, GAME };

	private List< KeyValuePair< Kind , string> > _members;

	public  ChatMember() {
		_members = new List<KeyValuePair<Kind, string>> ();
	}

	public string GuildName {
		get ; set;
	}

	public string AddMember(Kind kind, string name) {
		// A name already present under either kind is skipped, so its stored kind is not changed.
		// CompareTo here is a culture-sensitive comparison.
		var c = _members.Count (s => s.Value.CompareTo(name) == 0 );
		if(c == 0) {
			_members.Add(new KeyValuePair<Kind, string>(kind, name));
		}

		return name;
	}

	public int GetMemberCount() {
		return _members.Count;
	}

	public bool IsGameMember(string name) {
		KeyValuePair<Kind, string> m = _members.Find( v => v.Value == name);

		// For a name not in the list, Find returns the default pair, whose Key is APP, so the
		// result is false.
		if(m.Key == Kind.GAME)
			return true;

		return false;
	}

	public bool RemoveMember(Kind kind, string name) {
		return _members.Remove (_members.Find (m => m.Key == kind && m.Value == name));
	}

	public List<string> GetAppMembers() {
		List<string> app = new List<string> ();
		foreach (var p in _members.Where( k => k.Key == Kind.APP)) {
			app.Add(p.Value);
		}

		return app;
	}
	
	public List<string> GetGameMembers() {
		List<string> game = new List<string> ();
		foreach (var p in _members.Where(k => k.Key == Kind.GAME)) {
			game.Add(p.Value);
		}
		
		return game;
	} 

	public List<string> GetMembers(Kind kind) {
		return (from kv in _members where kv.Key == kind select kv.Value).ToList ();
	}

	public List<string> GetMembers() {
		return (from kv in _members select kv.Value).ToList ();
	} 
}
