/// <summary>
/// The game's own math helpers, on fixed-point numbers so that every peer gets the same result.
/// Being in the global namespace, this class is the Math of every file; System.Math has to be
/// named in full.
///
/// Angles are in degrees. A fly direction is measured clockwise from the right with y pointing
/// down, so AngleToDirection(0) is right, 90 is down, 270 is up (hit angles such as 340 aim up and
/// forward). DirectionToAngle gives the plain counterclockwise angle of a vector, as a rotation of
/// the engine takes it; FlyDirectionToAngle is the inverse of AngleToDirection.
/// </summary>
public static class Math
{
	private static readonly floatf PI = 3.1415926535897932384626433833m;
	private static readonly floatf DEG_TO_RAD = 3.1415926535897932384626433833m / 180m;
	private static readonly floatf RAD_TO_DEG = 180m / 3.1415926535897932384626433833m;
	// tan(15 degrees) and tan(30 degrees), for the arc tangent's reduction.
	private static readonly floatf TAN_15 = 0.2679491924311227064725536585m;
	private static readonly floatf TAN_30 = 0.5773502691896257645091487805m;

	private const int SERIES_TERMS = 8;

	/// <summary>
	/// The unit fly direction of an angle: (cos a, -sin a).
	/// </summary>
	public static Vector2f AngleToDirection(floatf angle)
	{
		floatf sin;
		floatf cos;
		SinCos(angle, out sin, out cos);
		return new Vector2f(cos, -sin);
	}

	/// <summary>
	/// The counterclockwise angle of a vector, 0 to 360 (0 for a zero vector). Returned as a float
	/// for rotating visuals; the value itself is computed in fixed point, so it is the same on
	/// every peer.
	/// </summary>
	public static float DirectionToAngle(Vector2f direction)
	{
		return (float)Atan2Degrees(direction.y, direction.x);
	}

	/// <summary>
	/// The angle AngleToDirection would take to give this direction, 0 to 360.
	/// </summary>
	public static floatf FlyDirectionToAngle(Vector2f flyDirection)
	{
		return Atan2Degrees(-flyDirection.y, flyDirection.x);
	}

	public static floatf Dot(Vector2f a, Vector2f b)
	{
		return a.x * b.x + a.y * b.y;
	}

	/// <summary>
	/// Minutes and seconds as a clock shows them: 95 gives "1:35". Negative times show 0:00.
	/// </summary>
	public static string SecondsToString(int seconds)
	{
		if (seconds < 0)
		{
			seconds = 0;
		}
		return (seconds / 60).ToString() + ":" + (seconds % 60).ToString("00");
	}

	/// <summary>
	/// Sine and cosine of an angle in degrees. Multiples of 90 give exact results.
	/// </summary>
	private static void SinCos(floatf angle, out floatf sin, out floatf cos)
	{
		floatf a = angle % 360;
		if (a < 0)
		{
			a += 360;
		}
		int quadrant = floatf.FloorToInt(a / 90);
		if (quadrant > 3)
		{
			quadrant = 3;
		}
		floatf r = a - quadrant * 90;

		// First quadrant, each half from the series around zero, so the argument stays below 45
		// degrees.
		floatf s;
		floatf c;
		if (r <= 45)
		{
			floatf x = r * DEG_TO_RAD;
			s = SinSeries(x);
			c = CosSeries(x);
		}
		else
		{
			floatf x = (90 - r) * DEG_TO_RAD;
			s = CosSeries(x);
			c = SinSeries(x);
		}

		switch (quadrant)
		{
			case 0:
				sin = s;
				cos = c;
				break;
			case 1:
				sin = c;
				cos = -s;
				break;
			case 2:
				sin = -s;
				cos = -c;
				break;
			default:
				sin = -c;
				cos = s;
				break;
		}
	}

	/// <summary>
	/// The counterclockwise angle of (x, y) in degrees, 0 to 360. Axis directions are exact.
	/// </summary>
	private static floatf Atan2Degrees(floatf y, floatf x)
	{
		if (x == 0 && y == 0)
		{
			return 0;
		}
		floatf ax = floatf.Abs(x);
		floatf ay = floatf.Abs(y);
		floatf a;
		if (ay <= ax)
		{
			a = AtanUnit(ay / ax) * RAD_TO_DEG;
		}
		else
		{
			a = 90 - AtanUnit(ax / ay) * RAD_TO_DEG;
		}
		// a is the angle in the first quadrant; mirror it into the quadrant of (x, y).
		if (x < 0)
		{
			a = 180 - a;
		}
		if (y < 0)
		{
			a = 360 - a;
		}
		if (a >= 360)
		{
			a -= 360;
		}
		return a;
	}

	// x in radians, at most pi/4: x - x^3/3! + x^5/5! ... in Horner form.
	private static floatf SinSeries(floatf x)
	{
		floatf x2 = x * x;
		floatf sum = floatf.one;
		for (int n = 2 * SERIES_TERMS; n >= 2; n -= 2)
		{
			sum = floatf.one - x2 / (n * (n + 1)) * sum;
		}
		return x * sum;
	}

	// 1 - x^2/2! + x^4/4! ...
	private static floatf CosSeries(floatf x)
	{
		floatf x2 = x * x;
		floatf sum = floatf.one;
		for (int n = 2 * SERIES_TERMS; n >= 2; n -= 2)
		{
			sum = floatf.one - x2 / (n * (n - 1)) * sum;
		}
		return sum;
	}

	// Arc tangent in radians of t from 0 to 1. Above tan 15 the angle is taken from 30 degrees
	// (atan t = pi/6 + atan((t - tan 30) / (1 + t tan 30))), so the series argument stays below
	// tan 15.
	private static floatf AtanUnit(floatf t)
	{
		floatf offset = 0;
		if (t > TAN_15)
		{
			t = (t - TAN_30) / (floatf.one + t * TAN_30);
			offset = PI / 6;
		}
		floatf t2 = t * t;
		floatf sum = 0;
		for (int k = SERIES_TERMS; k >= 0; k--)
		{
			sum = floatf.one / (2 * k + 1) - t2 * sum;
		}
		return offset + t * sum;
	}
}
