/*
 * Holds two markers at the normalized positions given to the constructor. UpdateParams is empty,
 * so moving them recomputes nothing.
 */
using FiberizerWeb.AbstractUi.Markers;
using FiberizerWeb.InputModes.Base;

namespace Brasazo.SorExaminer.InputModes
{
	public class FixedMarkersViewModel : MarkersViewModel
	{
		public Controller SpanBegin { get; set; }
		public Controller SpanEnd { get; set; }

		public FixedMarkersViewModel(double m1Norm, double m2Norm)
		{
			SpanBegin = new Controller("SpanBegin");
			SpanEnd = new Controller("SpanEnd");

			SpanBegin.Value = m1Norm;
			SpanEnd.Value = m2Norm;
		}

		/// <inheritdoc />
		protected override void UpdateParams()
		{
		}
	}
}
