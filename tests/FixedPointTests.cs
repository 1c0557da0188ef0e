using Xunit;

public class FixedPointTests
{
	[Fact]
	public void ConversionsFromDecimalIntAndFloatLandOnTheSameSteps()
	{
		// Mantissa 2 with scale 1 is 2 / 10^1 = 0.2.
		floatf fromDecimal = new decimal(2, 0, 0, false, 1);
		Assert.Equal((floatf)0.2m, fromDecimal);
		Assert.Equal(floatf.one * 3, (floatf)3);
		floatf gravity = 684M / 10;
		Assert.Equal((floatf)68.4m, gravity);
		floatf fromFloat = 0.5f;
		Assert.Equal((floatf)0.5m, fromFloat);
		Assert.Equal(0.25, (double)(floatf)0.25m);
		// The int cast truncates toward zero, so -2.75 gives -2, unlike FloorToInt.
		Assert.Equal(-2, (int)(floatf)(-2.75m));
	}

	[Fact]
	public void ArithmeticFollowsTheNumbers()
	{
		floatf a = (floatf)1.5m, b = (floatf)0.25m;
		Assert.Equal((floatf)1.75m, a + b);
		Assert.Equal((floatf)1.25m, a - b);
		Assert.Equal((floatf)0.375m, a * b);
		Assert.Equal((floatf)6, a / b);
		Assert.Equal((floatf)(-1.5m), -a);
		Assert.Equal((floatf)90, (floatf)450 % (floatf)360);
		Assert.Equal((floatf)3, floatf.Sqrt((floatf)9));
	}

	[Fact]
	public void DivisionAndMultiplicationRoundDown()
	{
		// 1/3 has no exact step: the result is the step below, and three of them fall short of one.
		floatf third = floatf.one / 3;
		Assert.True(third * 3 < floatf.one);
		Assert.Equal(floatf.one, third * 3 + floatf.Precision);
		// Division rounds toward negative infinity, so -1/3 lands one step below the negated
		// third.
		Assert.Equal(-(third + floatf.Precision), -floatf.one / 3);
		Assert.Equal(floatf.zero, floatf.Precision * (floatf)0.5m);
		// Multiplication also rounds down: half a step becomes zero when positive but a whole step
		// down when negative.
		Assert.Equal(-floatf.Precision, -floatf.Precision * (floatf)0.5m);
	}

	[Fact]
	public void RoundingToWholeNumbers()
	{
		Assert.Equal(2, floatf.FloorToInt((floatf)2.99m));
		Assert.Equal(-3, floatf.FloorToInt((floatf)(-2.01m)));
		Assert.Equal((floatf)3, floatf.Round((floatf)2.5m));
		Assert.Equal((floatf)2, floatf.Round((floatf)2.49m));
		// The frame timing of Entity: 2 frames at 60 fps less two steps stays below 2/60.
		floatf oneFrame = (floatf)1 / 60;
		Assert.True((floatf)2 * oneFrame - floatf.Precision * 2 < (floatf)2 / 60);
	}

	[Fact]
	public void ComparisonsAndLimits()
	{
		Assert.True((floatf)0.1m < (floatf)0.2m);
		Assert.True((floatf)(-1) <= floatf.zero);
		Assert.True(floatf.MaxValue > (floatf)1000000);
		Assert.True(floatf.MinValue < (floatf)(-1000000));
		Assert.Equal((floatf)2, floatf.Max((floatf)2, (floatf)(-5)));
		Assert.Equal((floatf)(-5), floatf.Min((floatf)2, (floatf)(-5)));
		Assert.Equal((floatf)5, floatf.Abs((floatf)(-5)));
		Assert.Equal(floatf.one, floatf.Clamp((floatf)7, floatf.zero, floatf.one));
	}

	[Fact]
	public void VectorsAndBounds()
	{
		Vector2f v = new Vector2f(3, 4);
		Assert.Equal((floatf)5, v.magnitude);
		// Sqrt and division round down, so the unit vector is compared within 16 steps.
		Assert.Equal(new Vector2f((floatf)0.6m, (floatf)0.8m), v.normalized, new VectorNear());
		Assert.Equal(new Vector2f(-1, -1), -new Vector2f((floatf)100.0m, (floatf)100.0m) / 100);
		Boundsf b = new Boundsf(Vector2f.zero, new Vector2f(2, 4));
		Assert.Equal(new Vector2f(1, 2), b.max);
		Assert.Equal(new Vector2f(-1, -2), b.min);
	}

	private class FloatfNear : System.Collections.Generic.IEqualityComparer<floatf>
	{
		public bool Equals(floatf a, floatf b) { return floatf.Abs(a - b) <= floatf.Precision * 16; }
		/// <summary>
		/// All values share one hash, because values within the tolerance must hash alike to stay
		/// consistent with Equals.
		/// </summary>
		public int GetHashCode(floatf f) { return 0; }
	}

	private class VectorNear : System.Collections.Generic.IEqualityComparer<Vector2f>
	{
		public bool Equals(Vector2f a, Vector2f b) { return new FloatfNear().Equals(a.x, b.x) && new FloatfNear().Equals(a.y, b.y); }
		public int GetHashCode(Vector2f f) { return 0; }
	}
}
