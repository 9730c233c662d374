/*
 * Builds LINQ expression filters for File and SorFile queries from a FilterParameters object. Each
 * criterion list becomes one predicate that ORs a test for each value in the list. ToPredicate and
 * ToSorPredicate then AND the non-empty criteria together. A criterion with an empty list adds no
 * condition, and when every list is empty the result is null rather than an always-true
 * expression, so callers must treat null as "no filter". All lists must be non-null, because their
 * Count is read directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FiberizerShared;
using FiberizerShared.Filter;
using FiberizerWeb.Site.DataAccessLayer.Entities;

namespace Fiberizer.Dal
{
	public static class PredicateExtensions
	{
		public static System.Linq.Expressions.Expression<Func<File, bool>> ToPredicate(this FilterParameters filter)
		{
			return And(
				BuildFileNamePredicate<File>(filter.FileNameParts),
				BuildTagIdsPredicate<File>(filter.TagIds),
				BuildRelationTypePredicate<File>(filter.RelationTypes),
				BuildLastModificationPredicate<File>(filter.LastModificationPeriods)
			);
		}

		public static System.Linq.Expressions.Expression<Func<SorFile, bool>> ToSorPredicate(this FilterParameters filter)
		{
			return And(
				BuildFileNamePredicate<SorFile>(filter.FileNameParts),
				BuildNominalWaveLenghtsPredicate(filter.NominalWaveLengths),
				BuildCableIdsPredicate(filter.CableIds),
				BuildLocationIdsPredicate(filter.LocationIds),
				BuildTagIdsPredicate<SorFile>(filter.TagIds),
				BuildRelationTypePredicate<SorFile>(filter.RelationTypes),
				BuildLastModificationPredicate<SorFile>(filter.LastModificationPeriods)
			);
		}

		/// <summary>
		/// Drops the null predicates left by empty criteria before combining. With no predicates
		/// left it returns null instead of calling PredicateBuilder.
		/// </summary>
		private static System.Linq.Expressions.Expression<Func<T, bool>> And<T>(params System.Linq.Expressions.Expression<Func<T, bool>>[] predicates)
		{
			if (predicates == null)
				throw new ArgumentNullException("predicates");

			var notNullPredicates = predicates
				.Where(predicate => predicate != null)
				.ToArray();

			if (notNullPredicates.Length == 0)
				return null;

			return PredicateBuilder.And(notNullPredicates);
		}

		/// <summary>
		/// Matches a file whose Name contains any of the given parts as a substring. For example,
		/// parts "abc" and "x" match "abc.sor" and "box.sor".
		/// </summary>
		private static System.Linq.Expressions.Expression<Func<T, bool>> BuildFileNamePredicate<T>(List<string> fileNameParts) where T : File
		{
			if (fileNameParts.Count == 0)
				return null;

			return PredicateBuilder.Or(fileNameParts
				.Select(fileNamePart => (System.Linq.Expressions.Expression<Func<T, bool>>)(file =>
					file.Name.Contains(fileNamePart)))
				.ToArray());
		}

		/// <summary>
		/// Each entry adds one alternative. NoRelation tests for the absence of a Cable-typed
		/// LeftRelation, while every other type looks for a RightRelation whose stored byte equals
		/// that enum value.
		/// </summary>
		private static System.Linq.Expressions.Expression<Func<T, bool>> BuildRelationTypePredicate<T>(List<RelationType> relationTypes) where T : File
		{
			if (relationTypes.Count == 0)
				return null;

			var predicates = new List<System.Linq.Expressions.Expression<Func<T, bool>>>();
			foreach (var relationType in relationTypes)
			{
				var r = relationType;
				if (relationType == RelationType.NoRelation)
				{
					predicates.Add(file => !file.LeftRelations.Any(x => x.Type == (byte)RelationType.Cable));
					continue;
				}

				predicates.Add(file => file
					.RightRelations
					.Any(x => x.Type == (byte)r));
			}

			return PredicateBuilder.Or(predicates.ToArray());
		}

		/// <summary>
		/// Exact equality on doubles, so a wavelength matches only when its stored value equals a
		/// listed one exactly.
		/// </summary>
		private static System.Linq.Expressions.Expression<Func<SorFile, bool>> BuildNominalWaveLenghtsPredicate(List<double> nominalWaveLengths)
		{
			if (nominalWaveLengths.Count == 0)
				return null;

			return PredicateBuilder.Or(nominalWaveLengths
				.Select(waveLength => (System.Linq.Expressions.Expression<Func<SorFile, bool>>)(file =>
					file.NominalWaveLength == waveLength)).ToArray());
		}

		private static System.Linq.Expressions.Expression<Func<T, bool>> BuildTagIdsPredicate<T>(List<Guid> tagIds) where T : File
		{
			if (tagIds.Count == 0)
				return null;

			return PredicateBuilder.Or(tagIds
				.Select(tagId => (System.Linq.Expressions.Expression<Func<T, bool>>)(file =>
					file.ParentTagId == tagId))
				.ToArray());
		}

		private static System.Linq.Expressions.Expression<Func<SorFile, bool>> BuildCableIdsPredicate(List<Guid> cableIds)
		{
			if (cableIds.Count == 0)
				return null;

			return PredicateBuilder.Or(cableIds
				.Select(cableId => (System.Linq.Expressions.Expression<Func<SorFile, bool>>)(file =>
					file.CableId == cableId))
				.ToArray());
		}

		private static System.Linq.Expressions.Expression<Func<SorFile, bool>> BuildLocationIdsPredicate(List<Guid> locationIds)
		{
			if (locationIds.Count == 0)
				return null;

			return PredicateBuilder.Or(locationIds
				.Select(locationId => (System.Linq.Expressions.Expression<Func<SorFile, bool>>)(file =>
					file.LocationId == locationId))
				.ToArray());
		}

		/// <summary>
		/// Each period is an inclusive range from From to the end of the second that contains To.
		/// The anonymous projection works out that end once per period, so the expression captures
		/// a plain DateTime value.
		/// </summary>
		private static System.Linq.Expressions.Expression<Func<T, bool>> BuildLastModificationPredicate<T>(List<FilterParameters.DateTimePeriod> periods) where T : File
		{
			if (periods.Count == 0)
				return null;

			return PredicateBuilder.Or(periods.Select(period => new
				{
					period, lastdate = GetAlmostFullLastSecond(period)
				})
				.Select(t => (System.Linq.Expressions.Expression<Func<T, bool>>)(file =>
					file.LastModified >= t.period.From &&
					file.LastModified <= t.lastdate))
				.ToArray());
		}

		/// <summary>
		/// Truncates To to a whole second, keeping its Kind, then adds 999 ms. For example, To =
		/// 10:15:30.400 becomes 10:15:30.000 and then 10:15:30.999.
		/// </summary>
		private static DateTime GetAlmostFullLastSecond(FilterParameters.DateTimePeriod period)
		{
			return new DateTime(period.To.Ticks - period.To.Ticks % TimeSpan.TicksPerSecond, period.To.Kind)
				.AddMilliseconds(999);
		}

		/// <summary>
		/// Public and separate from the And combination, so callers combine it themselves. An empty
		/// id list returns null.
		/// </summary>
		public static System.Linq.Expressions.Expression<Func<File, bool>> BuildFileIdPredicate(List<Guid> fileIds)
		{
			if (fileIds.Count == 0)
				return null;
			
			return PredicateBuilder.Or(fileIds
				.Select(fileGuid => (System.Linq.Expressions.Expression<Func<File, bool>>)(file => file.Id == fileGuid))
				.ToArray());
		}
	}
}
