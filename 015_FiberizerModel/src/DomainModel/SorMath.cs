using System;

namespace Brasazo.SharedCommons
{
	/// <summary>OTDR power and time conversions (the owt/length/attenuation ones are in Brasazo.OtdrDataFormat.OtdrDataFormat.SorMath).</summary>
	public static class SorMath
	{
		/// <summary>Linear power of an OTDR level: trace dB are 5·log10 of the power (the light goes there and back).</summary>
		public static double PowW(double db)
		{
			// E.g. 10 dB gives 10^2 = 100.
			return Math.Pow(10, db / 5);
		}

		/// <summary>Pulse width in ns of a pulse one-way time (100 ps units): the pulse goes there and back.</summary>
		public static double OwtToNs(double owt)
		{
			// E.g. owt 50 (5 ns one way) gives 10 ns.
			return owt * 2 * 0.1;
		}

		public static double OwtToLen(double owt, double refractionIndex)
		{
			return Brasazo.OtdrDataFormat.OtdrDataFormat.SorMath.OwtToLen(owt, refractionIndex);
		}

		public static double GHzToNm(double frequency)
		{
			// c in m/s over GHz leaves units of 1e-9 m, so the result is in nm. E.g. 193400 GHz
			// gives about 1550.1 nm.
			return 299792458.0 / frequency;
		}
	}
}
