namespace Obberio.FileReplication
{
	public enum FileReplicatorStatus
	{
		Idle,
		Syncing,
		Disconnected,
		Error
	}
}
