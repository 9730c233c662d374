/*
 * Describes a fiberscope image file to file dialogs by its .jpg filter and extension, and carries
 * an integer MpoIndex.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;


namespace FiberizerWeb.ViewModels.Files
{
	public class FiberscopeFileViewModel : FileViewModel
	{
		/// <summary>
		/// Dialog filters are pipe-separated description and pattern pairs, here .jpg files first
		/// and all files second.
		/// </summary>
		public override string Filter
		{
			get
			{
				return
					"Fiberscope files (.jpg)|*.jpg|All Files (*.*)|*.*";
			}
		}

		public override string Extension
		{
			get
			{
				return ".jpg";
			}
		}

		public int MpoIndex { get; set; }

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
	}
}
