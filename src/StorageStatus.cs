/// <summary>
/// Immutable open flag paired with a collection number for one storage.
/// </summary>
public class StorageStatus {

	public StorageStatus(bool isopen, int collection) {
		IsOpen = isopen;
		Collection = collection;
	}

	public bool IsOpen { get; private set; }

	public int Collection { get; private set; }
}
