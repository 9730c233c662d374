/*
 * Holds an Excel report file. LoadData fetches the stored bytes into _source and wraps them in a
 * ReportViewModel. Save writes the report's current bytes to the store and then makes them the new
 * _source. Discard rebuilds the report from _source and reloads it in the files panel, dropping
 * unsaved edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Caliburn.Micro;
using FiberizerShared;
using FiberizerWeb.DocumentManagement.Documents;
using FiberizerWeb.Models;

namespace FiberizerWeb.ViewModels.Files
{
	public class ExcelFileViewModel : FileViewModel
	{
		private byte[] _source;
		public ReportViewModel ReportViewModel { get; set; }

		public override string Filter
		{
			get
			{
				return
					"Excel Files (.xlsx)|*.xlsx|All Files (*.*)|*.*";
			}
		}

		public override string Extension
		{
			get
			{
				return ".xlsx";
			}
		}

		public override bool CanEdit
		{
			get
			{
				return true;
			}
		}

		public override IEnumerable<SorFileViewModel> GetRelatedSor()
		{
			// Only SOR files linked by an Excel-source relation count as related.
			return RightRelations
				.Where(x => RelationTypeEx.ToRelationType(x.Type).IsExcelSource())
				.Select(related => related.RightFile).OfType<SorFileViewModel>();
		}

		public override Brasazo.SorExaminer.DomainModel.Sor.IKeyEventsProvider KeyEventsProvider => throw new NotImplementedException();

		public async Task LoadData()
		{
			_source = await GetDataAsync();
			ReportViewModel = new ReportViewModel(this, this) { Data = _source };
		}

		public override void ReloadFromSource()
		{
			ReportViewModel = new ReportViewModel(this, this) { Data = _source };
		}

		public override void Discard()
		{
			ReloadFromSource();
			IoC.Get<FilesPanelViewModel>().LoadExcelDocument(ReportViewModel);
			ReportViewModel.NotifyIsEditing();
		}

		public override async Task Save()
		{
			var data = ReportViewModel.Data;
			await DataStore.Current.UpdateFileBody(Id, data);
			// _source changes only after the store update completes, so a failed save leaves
			// Discard returning to the last stored bytes.
			_source = data;
		}
	}
}
