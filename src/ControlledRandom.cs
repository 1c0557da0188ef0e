/// <summary>
/// The random numbers of the match simulation. A number depends only on the match seed, the frame
/// being simulated, the stream index the caller picks and how many numbers that stream already
/// gave in this frame; SetFrame starts every stream of the frame afresh. So every peer that shares
/// the seed draws the same numbers, and a frame simulated again after a rollback draws what it drew
/// the first time. Only integer arithmetic is used.
/// </summary>
public static class ControlledRandom
{
	private static uint seed;
	private static int frame;
	private static int[] draws = new int[8];

	/// <summary>
	/// Set once per match, the same on every peer (the host sends it to the others).
	/// </summary>
	public static void SetSeed(uint _seed)
	{
		seed = _seed;
		ResetDraws();
	}

	/// <summary>
	/// Called with the frame number whenever the match clock moves on or is rewound.
	/// </summary>
	public static void SetFrame(int _frame)
	{
		frame = _frame;
		ResetDraws();
	}

	/// <summary>
	/// From 0 up to, not including, 1.
	/// </summary>
	public static floatf GetF(int index)
	{
		// The 32 random bits are exactly the fraction bits of a floatf.
		return floatf.FromRaw(Next(index));
	}

	/// <summary>
	/// From min up to, not including, max.
	/// </summary>
	public static floatf GetF(int index, floatf min, floatf max)
	{
		return min + GetF(index) * (max - min);
	}

	/// <summary>
	/// An int from min up to, not including, max (min if the range is empty), as the engine's
	/// Random.Range(int, int).
	/// </summary>
	public static int Get(int index, int min, int max)
	{
		if (max <= min)
		{
			Next(index);
			return min;
		}
		ulong range = (ulong)((long)max - min);
		return (int)(min + (long)((Next(index) * range) >> 32));
	}

	private static void ResetDraws()
	{
		for (int i = 0; i < draws.Length; i++)
		{
			draws[i] = 0;
		}
	}

	private static uint Next(int index)
	{
		if (index < 0)
		{
			index = -index;
		}
		if (index >= draws.Length)
		{
			int[] grown = new int[index + 8];
			draws.CopyTo(grown, 0);
			draws = grown;
		}
		int n = draws[index]++;
		return (uint)(Mix(seed, frame, index, n) >> 32);
	}

	// A 64-bit hash of the four values (splitmix64 rounds), well spread in its high bits.
	private static ulong Mix(uint s, int f, int index, int n)
	{
		unchecked
		{
			ulong z = ((ulong)s << 32) | (uint)f;
			z = Scramble(z + 0x9E3779B97F4A7C15UL);
			z = Scramble(z ^ (((ulong)(uint)index << 32) | (uint)n));
			return Scramble(z + 0x9E3779B97F4A7C15UL);
		}
	}

	private static ulong Scramble(ulong z)
	{
		unchecked
		{
			z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
			z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
			return z ^ (z >> 31);
		}
	}
}
