/*
 * Small helpers that pass Owt and Len values to matrix and Math calls through their Value, plus a
 * generic clamp.
 */
using System;
using Brasazo.PortableGeometry;
using Brasazo.PortableGeometry.Extensions;
using Brasazo.SorExaminer.DomainModel.Sor;

namespace Brasazo.FiberizerModel.Utils
{
	public static class SorMath
	{
		public static Owt TransformX(this Matrix m, Owt x)
		{
			return MatrixExt.TransformX(m, x.Value);
		}

		public static T Clamp<T>(T min, T max, T value) where T : IComparable<T>
		{
			// Checks min before max: Clamp(0, 10, 12) gives 10, and Clamp(0, 10, -3) gives 0.
			return value.CompareTo(min) < 0 ? min : value.CompareTo(max) > 0 ? max : value;
		}

		public static Len Abs(Len x)
		{
			return Math.Abs(x.Value);
		}

		public static int Sign(Len x)
		{
			return Math.Sign(x.Value);
		}
	}
}
