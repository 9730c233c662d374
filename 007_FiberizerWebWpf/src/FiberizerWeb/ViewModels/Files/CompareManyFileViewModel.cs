/*
 * Compares several SOR files as one view. The constructor links each given SOR as a
 * CompareManySource right relation, and LoadMeta loads every linked SOR with that SOR's own filter
 * state, in parallel for large sets. Filter state, filter changes and GetIsForeign are forwarded
 * to whichever SOR was last passed to SetActiveNode, so that call must come before GetIsForeign or
 * ChangeFilter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FiberizerShared;
using FiberizerWeb.Models;
using FiberizerWeb.Shared.Infrastructure;
using Languages;

namespace FiberizerWeb.ViewModels.Files
{
	public class CompareManyFileViewModel : SorAwareFileViewModel
	{
		private SorFileViewModel _activeNode;
		private bool _enableFilter;

		public CompareManyFileViewModel()
		{
		}

		/// <summary>
		/// This instance is the left file of every relation, so GetCompareManySource later recovers
		/// exactly the given SORs from RightRelations.
		/// </summary>
		public CompareManyFileViewModel(string name, List<SorFileViewModel> sors)
		{
			Name = name;
			Sors = sors;
			IsPreview = true;
			var relations = new List<RelationModel>();
			foreach (var sor in Sors)
			{
				relations.Add(new RelationModel {LeftFile = this, RightFile = sor, Type = (int) RelationType.CompareManySource});
			}
			RightRelations = relations;
		}

		public bool IsPreview { get; set; }

		public override string Filter
		{
			get { throw new NotImplementedException(); }
		}


		public override string Extension
		{
			get { return ".compare"; }
		}
		

		public override Brasazo.SorExaminer.DomainModel.Sor.IKeyEventsProvider KeyEventsProvider => throw new NotImplementedException();

		public override void ReloadFromSource()
		{
			throw new NotImplementedException();
		}

		public override void Discard()
		{
			throw new NotImplementedException();
		}

		public override Task Save()
		{
			throw new NotImplementedException();
		}

		public override IEnumerable<SorFileViewModel> GetRelatedSor()
		{
			return GetCompareManySource();
		}

		public List<SorFileViewModel> Sors { get; private set; }

		private IEnumerable<SorFileViewModel> GetCompareManySource()
		{
			return RightRelations
				.Where(x => RelationTypeEx.ToRelationType(x.Type).IsCompareManySource())
				.Select(related =>
				{
					return related.RightFile;
				}).OfType<SorFileViewModel>();
		}

		public async Task LoadMeta()
		{
			var sors = GetCompareManySource().ToList();
			// At least two linked SORs are required, otherwise a localized exception is thrown.
			if (sors.Count < 2)
			{
				throw new FiberizerLocException(FiberizerLocError.InsufficientNumberOfSorFiles);
			}
			// Under 20 SORs, or with one processor, the SORs load one after another.
			if (sors.Count < 20 || Environment.ProcessorCount < 2)
			{
				foreach (var sor in sors)
				{
					var filterState = sor.GetFilterCurrentState();
					await sor.LoadData(filterState);
				}
			}
			else
			{
				// Otherwise integer division splits the list into four contiguous ranges that
				// together cover every index once. For 22 SORs the ranges are 0–4, 5–10, 11–15 and
				// 16–21, since 22/4=5, 22/2=11 and 66/4=16.
				await Task.WhenAll(new List<Task>
				{
					Task.Run(async () =>
					{
						for (var i = 0; i < sors.Count / 4; i++)
						{
							var filterState = sors[i].GetFilterCurrentState();
							await sors[i].LoadData(filterState);
						}
					}),
					Task.Run(async () =>
					{
						for (var i = sors.Count / 4; i < sors.Count / 2; i++)
						{
							var filterState = sors[i].GetFilterCurrentState();
							await sors[i].LoadData(filterState);
						}
					}),
					Task.Run(async () =>
					{
						for (var i = sors.Count / 2; i < 3 * sors.Count / 4; i++)
						{
							var filterState = sors[i].GetFilterCurrentState();
							await sors[i].LoadData(filterState);
						}
					}),
					Task.Run(async () =>
					{
						for (var i = 3 * sors.Count / 4; i < sors.Count; i++)
						{
							var filterState = sors[i].GetFilterCurrentState();
							await sors[i].LoadData(filterState);
						}
					})
				}).ConfigureAwait(false);
			}
			// Because of ConfigureAwait(false) in the parallel branch, this assignment can run off
			// the calling thread.
			Sors = sors;
		}

		/// <summary>
		/// Copies the new node's current filter state and raises EnableFilter, so the bound filter
		/// control follows the active SOR.
		/// </summary>
		public void SetActiveNode(SorFileViewModel activeNode)
		{
			_activeNode = activeNode;
			_enableFilter = activeNode.GetFilterCurrentState();
			NotifyOfPropertyChange(() => EnableFilter);
		}

		public override bool? EnableFilter
		{
			get { return _enableFilter; }
			set { _enableFilter = value.Value; }
		}

		public override bool GetIsForeign()
		{
			return _activeNode.GetIsForeign();
		}

		public override async Task ChangeFilter(bool filter)
		{
			await _activeNode.ChangeFilter(filter);
		}
	}
}
