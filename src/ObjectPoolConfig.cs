/// <summary>
/// Settings of an ObjectPool: the prefab it copies, how many copies it makes up front and whether
/// it may make more when all are in use.
/// </summary>
public class ObjectPoolConfig
{
	public ObjectPoolAgent m_prefab;
	public int m_instancesToPreallocate;
	public bool m_allocateMoreInstancesIfNeeded;
}
