/*
 * Holds talk lists keyed by name. The constructor sets nothing, so ByName starts null.
 */
using System.Collections.Generic;

public class STalks {

	public STalks() {
	}

	public long lastUpdate{ get; private set; }

	public Dictionary<string, List<STalk>> ByName{ get; private set; }
}
