/*
 * Wraps doubles in small unit structs so that one-way time, length, level, attenuation and time
 * carry their unit in the type. Each struct holds a single Value and converts implicitly to and
 * from double. Arithmetic, comparison, equality and hashing all work on that Value. Owt, Len,
 * DbByKm and DbByOwt also convert between units through SorMath with a refraction index, and the
 * two attenuation types multiply by a distance or time to give dB. Because the conversions are
 * implicit in both directions, a plain double passes for any of these types without a cast.
 */
using System;
using System.Globalization;
using Brasazo.OtdrDataFormat.OtdrDataFormat;

namespace Brasazo.SorExaminer.DomainModel.Sor
{
	/// <summary>One-way time in the SR-4731 unit of 100 ps.</summary>
	public struct Owt : IDoubleWrapper, IComparable<Owt>, IEquatable<Owt>
	{
		/// <summary>
		/// Calling this() first zeroes every field, which older C# requires before a struct
		/// constructor may assign an auto-property; default(Owt) likewise has Value 0.
		/// </summary>
		public Owt(double value) : this() { Value = value; }
		/// <summary>
		/// One unit of the type, built through the implicit conversion from double.
		/// </summary>
		public static Owt Value1 => 1;
		/// <summary>
		/// The setter is private, so an Owt changes only when a whole new value is assigned to the
		/// variable.
		/// </summary>
		public double Value { get; private set; }

		/// <summary>
		/// A tie returns this. Any NaN makes the test false and returns other, so Min is not
		/// symmetric: NaN.Min(5) gives 5, but 5.Min(NaN) gives NaN.
		/// </summary>
		public Owt Min(Owt other) { return Value <= other.Value ? this : other; }
		/// <summary>
		/// Mirrors Min: a tie returns this, and a NaN on either side makes it return other.
		/// </summary>
		public Owt Max(Owt other) { return Value >= other.Value ? this : other; }
		/// <summary>
		/// Returns the magnitude, e.g. -3.5 becomes 3.5, as an Owt again through the implicit
		/// conversion.
		/// </summary>
		public Owt Abs() { return Math.Abs(Value); }
		/// <summary>
		/// The result comes entirely from SorMath.OwtToLen. The index is not stored, so the same
		/// Owt gives different lengths under different refraction indexes.
		/// </summary>
		public Len ToLen(double refractionIndex) { return SorMath.OwtToLen(Value, refractionIndex); }
		/// <summary>
		/// Together with the conversion to double below, lets operator bodies return plain double
		/// expressions and lets an Owt be passed wherever a double is expected.
		/// </summary>
		public static implicit operator Owt(double value) { return new Owt(value); }
		public static implicit operator double(Owt x) { return x.Value; }
		/// <summary>
		/// Sums follow double rules: there is no overflow check, and infinities and NaN pass
		/// through.
		/// </summary>
		public static Owt operator +(Owt a, Owt b) { return a.Value + b.Value; }
		public static Owt operator -(Owt a, Owt b) { return a.Value - b.Value; }
		public static Owt operator -(Owt a) { return -a.Value; }
		/// <summary>
		/// Scaling by a plain factor keeps the unit; no Owt × Owt overload is declared.
		/// </summary>
		public static Owt operator *(Owt a, double b) { return a.Value * b; }
		public static Owt operator *(double a, Owt b) { return a * b.Value; }
		/// <summary>
		/// Dividing by zero gives an infinity or NaN, as for double, never an exception.
		/// </summary>
		public static Owt operator /(Owt a, double b) { return a.Value / b; }
		/// <summary>
		/// Exact comparison, so values that differ in the last bit are unequal; DoubleUtil.AreClose
		/// applies a tolerance instead. NaN == NaN is false here, while Equals returns true.
		/// </summary>
		public static bool operator ==(Owt a, Owt b) { return a.Value == b.Value; }
		public static bool operator !=(Owt a, Owt b) { return a.Value != b.Value; }
		/// <summary>
		/// The ordering operators all return false when either side is NaN.
		/// </summary>
		public static bool operator <(Owt a, Owt b) { return a.Value < b.Value; }
		public static bool operator >(Owt a, Owt b) { return a.Value > b.Value; }
		public static bool operator <=(Owt a, Owt b) { return a.Value <= b.Value; }
		public static bool operator >=(Owt a, Owt b) { return a.Value >= b.Value; }
		/// <summary>
		/// double.CompareTo places NaN below every number and equal to itself, so sorting and
		/// binary searches stay consistent where the operators do not.
		/// </summary>
		public int CompareTo(Owt other) { return Value.CompareTo(other.Value); }
		/// <summary>
		/// double.Equals treats NaN as equal to NaN, which matches GetHashCode, so a NaN key can
		/// still be found in a dictionary or set.
		/// </summary>
		public bool Equals(Owt other) { return Value.Equals(other.Value); }
		/// <summary>
		/// Returns false for a boxed value of any other unit with the same number, e.g. a boxed Len
		/// 5 does not equal Owt 5.
		/// </summary>
		public override bool Equals(object obj) { return obj is Owt && Equals((Owt)obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		/// <summary>
		/// Uses the current culture, so 1.5 prints as "1,5" under a culture with a decimal comma;
		/// the text may not parse back under another culture.
		/// </summary>
		public override string ToString() { return Value.ToString(CultureInfo.CurrentCulture); }
	}

	/// <summary>Length along the fibre (km unless the member says otherwise).</summary>
	public struct Len : IDoubleWrapper, IComparable<Len>, IEquatable<Len>
	{
		/// <summary>
		/// As for Owt, the call to this() lets the auto-property be set; default(Len) is 0 km.
		/// </summary>
		public Len(double value) : this() { Value = value; }
		public double Value { get; private set; }

		/// <summary>
		/// The reverse of Owt.ToLen, through SorMath.LenToOwt. Use the same refraction index that
		/// gave the length.
		/// </summary>
		public Owt ToOwt(double refractionIndex) { return SorMath.LenToOwt(Value, refractionIndex); }
		/// <summary>
		/// Multiplies the km value by the factor at the enum's integer value: Value 2 with the unit
		/// at index 1 gives 2 × 1000 = 2000. A unit whose integer value is below 0 or above 4
		/// throws IndexOutOfRangeException.
		/// </summary>
		public double To(UnitOfDistance unit) { return Value * KmTo[(int)unit]; }
		/// <summary>
		/// Indexed by position, so the order here must follow the enum's integer values, and a new
		/// enum member needs its own factor here.
		/// </summary>
		private static readonly double[] KmTo = { 1, 1000, 3280.839895013, 3.280839895013, 0.6213711922373 }; // per UnitOfDistance member
		/// <summary>
		/// Any number becomes a Len without a check and is then read as km, so a value in another
		/// unit has to be converted before it gets here.
		/// </summary>
		public static implicit operator Len(double value) { return new Len(value); }
		public static implicit operator double(Len x) { return x.Value; }
		/// <summary>
		/// Plain double sum, e.g. 1.2 km + 0.8 km = 2 km, with no overflow check.
		/// </summary>
		public static Len operator +(Len a, Len b) { return a.Value + b.Value; }
		public static Len operator -(Len a, Len b) { return a.Value - b.Value; }
		public static Len operator -(Len a) { return -a.Value; }
		public static Len operator *(Len a, double b) { return a.Value * b; }
		public static Len operator *(double a, Len b) { return a * b.Value; }
		public static Len operator /(Len a, double b) { return a.Value / b; }
		/// <summary>
		/// Exact equality of the doubles; 0.1 + 0.2 does not equal 0.3.
		/// </summary>
		public static bool operator ==(Len a, Len b) { return a.Value == b.Value; }
		public static bool operator !=(Len a, Len b) { return a.Value != b.Value; }
		public static bool operator <(Len a, Len b) { return a.Value < b.Value; }
		public static bool operator >(Len a, Len b) { return a.Value > b.Value; }
		public static bool operator <=(Len a, Len b) { return a.Value <= b.Value; }
		public static bool operator >=(Len a, Len b) { return a.Value >= b.Value; }
		/// <summary>
		/// NaN sorts first and equals itself here, unlike under the operators.
		/// </summary>
		public int CompareTo(Len other) { return Value.CompareTo(other.Value); }
		public bool Equals(Len other) { return Value.Equals(other.Value); }
		/// <summary>
		/// Only a boxed Len can compare equal.
		/// </summary>
		public override bool Equals(object obj) { return obj is Len && Equals((Len)obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		/// <summary>
		/// The text depends on the current culture's decimal separator.
		/// </summary>
		public override string ToString() { return Value.ToString(CultureInfo.CurrentCulture); }
	}

	/// <summary>Level or loss in dB.</summary>
	public struct Db : IDoubleWrapper, IComparable<Db>, IEquatable<Db>
	{
		/// <summary>
		/// default(Db) is 0 dB.
		/// </summary>
		public Db(double value) : this() { Value = value; }
		public double Value { get; private set; }
		/// <summary>
		/// Implicit both ways: a Db added to a Db is a plain sum in dB, with no logarithmic
		/// conversion.
		/// </summary>
		public static implicit operator Db(double value) { return new Db(value); }
		public static implicit operator double(Db x) { return x.Value; }
		/// <summary>
		/// e.g. a 1.2 dB loss plus a 0.3 dB loss gives 1.5 dB.
		/// </summary>
		public static Db operator +(Db a, Db b) { return a.Value + b.Value; }
		public static Db operator -(Db a, Db b) { return a.Value - b.Value; }
		public static Db operator -(Db a) { return -a.Value; }
		/// <summary>
		/// Scaling keeps the dB unit, e.g. halving 3 dB gives 1.5 dB.
		/// </summary>
		public static Db operator *(Db a, double b) { return a.Value * b; }
		public static Db operator *(double a, Db b) { return a * b.Value; }
		public static Db operator /(Db a, double b) { return a.Value / b; }
		/// <summary>
		/// Exact equality; losses computed along different paths may differ in the last bit.
		/// </summary>
		public static bool operator ==(Db a, Db b) { return a.Value == b.Value; }
		public static bool operator !=(Db a, Db b) { return a.Value != b.Value; }
		public static bool operator <(Db a, Db b) { return a.Value < b.Value; }
		public static bool operator >(Db a, Db b) { return a.Value > b.Value; }
		public static bool operator <=(Db a, Db b) { return a.Value <= b.Value; }
		public static bool operator >=(Db a, Db b) { return a.Value >= b.Value; }
		/// <summary>
		/// Total order on the value, with NaN first.
		/// </summary>
		public int CompareTo(Db other) { return Value.CompareTo(other.Value); }
		public bool Equals(Db other) { return Value.Equals(other.Value); }
		/// <summary>
		/// A boxed value of another unit never equals a Db.
		/// </summary>
		public override bool Equals(object obj) { return obj is Db && Equals((Db)obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		/// <summary>
		/// Formatted in the current culture.
		/// </summary>
		public override string ToString() { return Value.ToString(CultureInfo.CurrentCulture); }
	}

	/// <summary>Attenuation in dB/km.</summary>
	public struct DbByKm : IDoubleWrapper, IComparable<DbByKm>, IEquatable<DbByKm>
	{
		/// <summary>
		/// default(DbByKm) is 0 dB/km.
		/// </summary>
		public DbByKm(double value) : this() { Value = value; }
		public double Value { get; private set; }

		/// <summary>
		/// Delegates to SorMath.DbByKmToDbByOwt; DbByOwt.ToDbByKm goes the other way with the same
		/// index.
		/// </summary>
		public DbByOwt ToDbByOwt(double refractionIndex) { return SorMath.DbByKmToDbByOwt(Value, refractionIndex); }
		/// <summary>
		/// Attenuation times length gives a loss: 0.35 dB/km × 10 km = 3.5 dB. Only this order of
		/// operands is declared.
		/// </summary>
		public static Db operator *(DbByKm k, Len x) { return k.Value * x.Value; }
		public static implicit operator DbByKm(double value) { return new DbByKm(value); }
		public static implicit operator double(DbByKm x) { return x.Value; }
		/// <summary>
		/// Sums and differences of two attenuations stay in dB/km.
		/// </summary>
		public static DbByKm operator +(DbByKm a, DbByKm b) { return a.Value + b.Value; }
		public static DbByKm operator -(DbByKm a, DbByKm b) { return a.Value - b.Value; }
		public static DbByKm operator -(DbByKm a) { return -a.Value; }
		public static DbByKm operator *(DbByKm a, double b) { return a.Value * b; }
		public static DbByKm operator *(double a, DbByKm b) { return a * b.Value; }
		public static DbByKm operator /(DbByKm a, double b) { return a.Value / b; }
		/// <summary>
		/// Exact comparison of the values.
		/// </summary>
		public static bool operator ==(DbByKm a, DbByKm b) { return a.Value == b.Value; }
		public static bool operator !=(DbByKm a, DbByKm b) { return a.Value != b.Value; }
		public static bool operator <(DbByKm a, DbByKm b) { return a.Value < b.Value; }
		public static bool operator >(DbByKm a, DbByKm b) { return a.Value > b.Value; }
		public static bool operator <=(DbByKm a, DbByKm b) { return a.Value <= b.Value; }
		public static bool operator >=(DbByKm a, DbByKm b) { return a.Value >= b.Value; }
		/// <summary>
		/// NaN sorts first and equals itself.
		/// </summary>
		public int CompareTo(DbByKm other) { return Value.CompareTo(other.Value); }
		public bool Equals(DbByKm other) { return Value.Equals(other.Value); }
		/// <summary>
		/// Only a boxed DbByKm can compare equal.
		/// </summary>
		public override bool Equals(object obj) { return obj is DbByKm && Equals((DbByKm)obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		/// <summary>
		/// Culture-dependent text.
		/// </summary>
		public override string ToString() { return Value.ToString(CultureInfo.CurrentCulture); }
	}

	/// <summary>Attenuation in dB per owt.</summary>
	public struct DbByOwt : IDoubleWrapper, IComparable<DbByOwt>, IEquatable<DbByOwt>
	{
		/// <summary>
		/// default(DbByOwt) is 0.
		/// </summary>
		public DbByOwt(double value) : this() { Value = value; }
		public double Value { get; private set; }

		/// <summary>
		/// Converts through SorMath.DbByOwtToDbByKm, using the refraction index that belongs to the
		/// trace.
		/// </summary>
		public DbByKm ToDbByKm(double refractionIndex) { return SorMath.DbByOwtToDbByKm(Value, refractionIndex); }
		/// <summary>
		/// A slope per owt times an owt span gives dB, e.g. 0.0001 × 2000 owt = 0.2 dB. Only this
		/// order of operands is declared.
		/// </summary>
		public static Db operator *(DbByOwt k, Owt x) { return k.Value * x.Value; }
		public static implicit operator DbByOwt(double value) { return new DbByOwt(value); }
		public static implicit operator double(DbByOwt x) { return x.Value; }
		/// <summary>
		/// Sums stay in dB per owt.
		/// </summary>
		public static DbByOwt operator +(DbByOwt a, DbByOwt b) { return a.Value + b.Value; }
		public static DbByOwt operator -(DbByOwt a, DbByOwt b) { return a.Value - b.Value; }
		public static DbByOwt operator -(DbByOwt a) { return -a.Value; }
		public static DbByOwt operator *(DbByOwt a, double b) { return a.Value * b; }
		public static DbByOwt operator *(double a, DbByOwt b) { return a * b.Value; }
		public static DbByOwt operator /(DbByOwt a, double b) { return a.Value / b; }
		/// <summary>
		/// Exact comparison.
		/// </summary>
		public static bool operator ==(DbByOwt a, DbByOwt b) { return a.Value == b.Value; }
		public static bool operator !=(DbByOwt a, DbByOwt b) { return a.Value != b.Value; }
		public static bool operator <(DbByOwt a, DbByOwt b) { return a.Value < b.Value; }
		public static bool operator >(DbByOwt a, DbByOwt b) { return a.Value > b.Value; }
		public static bool operator <=(DbByOwt a, DbByOwt b) { return a.Value <= b.Value; }
		public static bool operator >=(DbByOwt a, DbByOwt b) { return a.Value >= b.Value; }
		/// <summary>
		/// Consistent with Equals and GetHashCode, including for NaN.
		/// </summary>
		public int CompareTo(DbByOwt other) { return Value.CompareTo(other.Value); }
		public bool Equals(DbByOwt other) { return Value.Equals(other.Value); }
		/// <summary>
		/// A boxed DbByKm with the same number is not equal.
		/// </summary>
		public override bool Equals(object obj) { return obj is DbByOwt && Equals((DbByOwt)obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		/// <summary>
		/// Culture-dependent text.
		/// </summary>
		public override string ToString() { return Value.ToString(CultureInfo.CurrentCulture); }
	}

	/// <summary>dB per ns.</summary>
	public struct DbByNs : IDoubleWrapper, IComparable<DbByNs>, IEquatable<DbByNs>
	{
		/// <summary>
		/// default(DbByNs) is 0. This type declares no conversion and no product with Ns; any such
		/// product goes through double, and the caller must track the unit.
		/// </summary>
		public DbByNs(double value) : this() { Value = value; }
		public double Value { get; private set; }
		public static implicit operator DbByNs(double value) { return new DbByNs(value); }
		public static implicit operator double(DbByNs x) { return x.Value; }
		/// <summary>
		/// Sums stay in dB per ns.
		/// </summary>
		public static DbByNs operator +(DbByNs a, DbByNs b) { return a.Value + b.Value; }
		public static DbByNs operator -(DbByNs a, DbByNs b) { return a.Value - b.Value; }
		public static DbByNs operator -(DbByNs a) { return -a.Value; }
		public static DbByNs operator *(DbByNs a, double b) { return a.Value * b; }
		public static DbByNs operator *(double a, DbByNs b) { return a * b.Value; }
		public static DbByNs operator /(DbByNs a, double b) { return a.Value / b; }
		/// <summary>
		/// Exact comparison.
		/// </summary>
		public static bool operator ==(DbByNs a, DbByNs b) { return a.Value == b.Value; }
		public static bool operator !=(DbByNs a, DbByNs b) { return a.Value != b.Value; }
		public static bool operator <(DbByNs a, DbByNs b) { return a.Value < b.Value; }
		public static bool operator >(DbByNs a, DbByNs b) { return a.Value > b.Value; }
		public static bool operator <=(DbByNs a, DbByNs b) { return a.Value <= b.Value; }
		public static bool operator >=(DbByNs a, DbByNs b) { return a.Value >= b.Value; }
		/// <summary>
		/// NaN sorts first.
		/// </summary>
		public int CompareTo(DbByNs other) { return Value.CompareTo(other.Value); }
		public bool Equals(DbByNs other) { return Value.Equals(other.Value); }
		/// <summary>
		/// Only a boxed DbByNs can compare equal.
		/// </summary>
		public override bool Equals(object obj) { return obj is DbByNs && Equals((DbByNs)obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public override string ToString() { return Value.ToString(CultureInfo.CurrentCulture); }
	}

	/// <summary>Time in ns.</summary>
	public struct Ns : IDoubleWrapper, IComparable<Ns>, IEquatable<Ns>
	{
		/// <summary>
		/// default(Ns) is 0 ns. No conversion to Owt or Second is declared here.
		/// </summary>
		public Ns(double value) : this() { Value = value; }
		public double Value { get; private set; }
		public static implicit operator Ns(double value) { return new Ns(value); }
		public static implicit operator double(Ns x) { return x.Value; }
		/// <summary>
		/// e.g. 10 ns + 5 ns = 15 ns.
		/// </summary>
		public static Ns operator +(Ns a, Ns b) { return a.Value + b.Value; }
		public static Ns operator -(Ns a, Ns b) { return a.Value - b.Value; }
		public static Ns operator -(Ns a) { return -a.Value; }
		public static Ns operator *(Ns a, double b) { return a.Value * b; }
		public static Ns operator *(double a, Ns b) { return a * b.Value; }
		public static Ns operator /(Ns a, double b) { return a.Value / b; }
		/// <summary>
		/// Exact comparison of the doubles.
		/// </summary>
		public static bool operator ==(Ns a, Ns b) { return a.Value == b.Value; }
		public static bool operator !=(Ns a, Ns b) { return a.Value != b.Value; }
		public static bool operator <(Ns a, Ns b) { return a.Value < b.Value; }
		public static bool operator >(Ns a, Ns b) { return a.Value > b.Value; }
		public static bool operator <=(Ns a, Ns b) { return a.Value <= b.Value; }
		public static bool operator >=(Ns a, Ns b) { return a.Value >= b.Value; }
		/// <summary>
		/// NaN sorts first and equals itself.
		/// </summary>
		public int CompareTo(Ns other) { return Value.CompareTo(other.Value); }
		public bool Equals(Ns other) { return Value.Equals(other.Value); }
		/// <summary>
		/// A boxed Second or Owt with the same number is not equal.
		/// </summary>
		public override bool Equals(object obj) { return obj is Ns && Equals((Ns)obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		/// <summary>
		/// Culture-dependent text.
		/// </summary>
		public override string ToString() { return Value.ToString(CultureInfo.CurrentCulture); }
	}

	/// <summary>Time in seconds.</summary>
	public struct Second : IDoubleWrapper, IComparable<Second>, IEquatable<Second>
	{
		/// <summary>
		/// default(Second) is 0 s. Nothing here converts between seconds and ns; 1 s would be 1e9
		/// ns.
		/// </summary>
		public Second(double value) : this() { Value = value; }
		public double Value { get; private set; }
		public static implicit operator Second(double value) { return new Second(value); }
		public static implicit operator double(Second x) { return x.Value; }
		/// <summary>
		/// Sums stay in seconds.
		/// </summary>
		public static Second operator +(Second a, Second b) { return a.Value + b.Value; }
		public static Second operator -(Second a, Second b) { return a.Value - b.Value; }
		public static Second operator -(Second a) { return -a.Value; }
		public static Second operator *(Second a, double b) { return a.Value * b; }
		public static Second operator *(double a, Second b) { return a * b.Value; }
		public static Second operator /(Second a, double b) { return a.Value / b; }
		/// <summary>
		/// Exact comparison.
		/// </summary>
		public static bool operator ==(Second a, Second b) { return a.Value == b.Value; }
		public static bool operator !=(Second a, Second b) { return a.Value != b.Value; }
		public static bool operator <(Second a, Second b) { return a.Value < b.Value; }
		public static bool operator >(Second a, Second b) { return a.Value > b.Value; }
		public static bool operator <=(Second a, Second b) { return a.Value <= b.Value; }
		public static bool operator >=(Second a, Second b) { return a.Value >= b.Value; }
		/// <summary>
		/// NaN sorts first and equals itself.
		/// </summary>
		public int CompareTo(Second other) { return Value.CompareTo(other.Value); }
		public bool Equals(Second other) { return Value.Equals(other.Value); }
		/// <summary>
		/// Only a boxed Second can compare equal.
		/// </summary>
		public override bool Equals(object obj) { return obj is Second && Equals((Second)obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		/// <summary>
		/// Formatted in the current culture, e.g. "0,5" under a culture with a decimal comma.
		/// </summary>
		public override string ToString() { return Value.ToString(CultureInfo.CurrentCulture); }
	}

}
