using Brasazo.SorExaminer.DomainModel.Sor;

namespace Brasazo.SorExaminer.DomainModel.Sor
{
	public struct Pulse
	{
		/// <summary>
		/// @brief Duration of the time of the event lasted in optical space by the defined width.
		/// </summary>
		public Ns Length { get; set; }

		/// <summary>
		/// @brief Returns range covered by this pulse. Depends on the current setting of data spacing.
		/// </summary>
		public Owt PointsRange
		{
			get
			{
				return DataSpacing * PointsCount;
			}
		}


		/// <summary>
		/// @brief Returns number of Points that define the pulse. Depends on the settings of data spacing.
		/// </summary>
		public int PointsCount { get; set; }

		/// <summary>
		/// @brief Gets the range between the two points.
		/// </summary>
		public Owt DataSpacing { get; set; }

		/// <summary>
		/// @brief Creates an instance of Pulse model.
		/// </summary>
		/// <param name="length">the duration of the event</param>
		/// <param name="dataSpacing">the data spacing</param>
		/// <param name="pointsCount">the point count of the event</param>
		public Pulse(Ns length, Owt dataSpacing, int pointsCount)
			: this()
		{
			Length = length;
			DataSpacing = dataSpacing;
			PointsCount = pointsCount;
		}
	}
}
