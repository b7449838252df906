/// <summary>
/// Memory information.
/// </summary>
public static class MemoryInfo
{
	public static uint UsedMemory()
	{
		return 0;
	}
	
	public static uint FreeMemory()
	{
		return 0;
	}
}
