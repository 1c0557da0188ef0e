/*
 * Recycles WorldData objects through a stack, creating ten at a time on the first Get and whenever
 * the stack runs empty.
 */
using System.Collections.Generic;

public class WorldDataPool
{
	private static void Init()
	{
		WorldDataPool.unused = new Stack<WorldData>();
		WorldDataPool.AddSome();
		WorldDataPool.inited = true;
	}

	private static void AddSome()
	{
		for (int i = 0; i < 10; i++)
		{
			WorldDataPool.unused.Push(new WorldData());
		}
	}

	public static WorldData Get()
	{
		if (!WorldDataPool.inited)
		{
			WorldDataPool.Init();
		}
		if (WorldDataPool.unused.Count == 0)
		{
			WorldDataPool.AddSome();
		}
		return WorldDataPool.unused.Pop();
	}

	public static void Return(WorldData wd)
	{
		// Get must run before the first Return, because the stack only exists after Init.
		WorldDataPool.unused.Push(wd);
	}

	private static Stack<WorldData> unused;

	private static bool inited;
}
