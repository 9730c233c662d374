/*
 * Holds one landmark's number, code, location, related event number and comment as plain settable
 * values, without change notification.
 */
using Brasazo.SharedCommons.Mvvm;

namespace Brasazo.SorExaminer.DomainModel.Sor
{
	public sealed class MyLandmark
	{
		public int Number { get; set; }

		public LandmarkCode Code { get; set; }

		public int Location { get; set; }

		public int RelatedEventNumber { get; set; }

		public string Comment { get; set; }
	}
}
