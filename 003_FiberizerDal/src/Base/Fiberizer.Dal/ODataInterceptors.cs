/*
 * Prepares entities for one account before they are added to or removed from an OxDataContext:
 * missing ids are generated, the account id and timestamps are stamped, and uploaded file contents
 * are validated. OnAddFile dispatches on the concrete file type; SOR data is checked and possibly
 * repaired, OnAddBaseFile fills the common fields, and OnSorFileAdded copies trace metadata onto
 * the entity. PDFs can have embedded SOR traces extracted, added to the context as separate files
 * and linked back through Relation rows. The report and file delete hooks batch-delete dependent
 * rows. The static ForbidForeignSors flag is shared by all instances and makes foreign SOR files
 * throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fiberizer.Common.Fiberscope;
using Fiberizer.Dal.Utils;
using FiberizerShared;
using FiberizerShared.Abstract;
using FiberizerShared.ReportGenerator;
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using Brasazo.FiberizerModel.Utils;
using Brasazo.SorExaminer;
using File = FiberizerWeb.Site.DataAccessLayer.Entities.File;

namespace Fiberizer.Dal
{
	public class ODataInterceptors
	{
		/// <summary>
		/// Process-wide switch read by every instance; when true, ThrowIfForeign rejects SOR files
		/// whose data IsTheSorDataFromOurDevices does not accept.
		/// </summary>
		public static bool ForbidForeignSors;

		public Guid CurrentAccountId { get; }
		private readonly OxDataContext _dataContext;

		/// <summary>
		/// The account id given here overwrites AccountId on every tag, template, filter, OTDR, RTU
		/// and file this instance prepares.
		/// </summary>
		public ODataInterceptors(Guid accountId, OxDataContext dataContext)
		{
			_dataContext = dataContext;
			CurrentAccountId = accountId;
		}
		
		#region SomeTables
		/// <summary>
		/// Rejects a null or empty name, keeps a caller-supplied id, and replaces whatever
		/// AccountId the incoming tag carried.
		/// </summary>
		public void OnAddTag(Tag tag)
		{
			if (string.IsNullOrEmpty(tag.Name))
			{
				throw new ArgumentException("Tag name cannot be empty");
			}

			if (tag.Id == Guid.Empty)
			{
				tag.Id = Guid.NewGuid();
			}

			tag.AccountId = CurrentAccountId;
		}
		
		/// <summary>
		/// Same rules as OnAddTag; Body must be non-null because its Template back-reference is
		/// read and, when unset, pointed at this template.
		/// </summary>
		public void OnAddReportTemplate(ReportTemplate reportTemplate)
		{
			if (string.IsNullOrEmpty(reportTemplate.Name))
			{
				throw new ArgumentException("Tag name cannot be empty");
			}

			if (reportTemplate.Id == Guid.Empty)
			{
				reportTemplate.Id = Guid.NewGuid();
			}

			reportTemplate.AccountId = CurrentAccountId;
			if (reportTemplate.Body.Template == null)
			{
				reportTemplate.Body.Template = reportTemplate;
			}
		}
		
		public void OnAddFilter(Filter filter)
		{
			if (filter.Id == Guid.Empty)
			{
				filter.Id = Guid.NewGuid();
			}

			filter.AccountId = CurrentAccountId;
		}
		
		public void OnAddOtdr(Otdr otdr)
		{
			if (otdr.Id == Guid.Empty)
			{
				otdr.Id = Guid.NewGuid();
			}

			otdr.AccountId = CurrentAccountId;
		}
		
		public void OnAddRtu(Rtu rtu)
		{
			if (rtu.Id == Guid.Empty)
			{
				Guid id = Guid.NewGuid();
				rtu.Id = id;
			}

			rtu.AccountId = CurrentAccountId;
		}
		
		/// <summary>
		/// Relations get only an id here; no account id is stamped on them.
		/// </summary>
		public void OnAddRelation(Relation relation)
		{
			if (relation.Id == Guid.Empty)
			{
				relation.Id = Guid.NewGuid();
			}
		}
		#endregion
		#region Files
		/// <summary>
		/// Common fields for every file type: one UtcNow instant is used for both LastModified and
		/// AddedDateTime so they match exactly, an empty "&lt;parameters /&gt;" element replaces
		/// null or empty UiParameters, and FileBody must be non-null for its back-reference. Name
		/// normalization runs only when extractEmbedded is true.
		/// </summary>
		private void OnAddBaseFile(File file, bool extractEmbedded = true)
		{
			if (file.Id == Guid.Empty)
			{
				file.Id = Guid.NewGuid();
			}
			if (string.IsNullOrEmpty(file.UiParameters))
			{
				file.UiParameters = "<parameters />";
			}

			if (file.FileBody.File == null)
			{
				file.FileBody.File = file;
			}

			file.AccountId = CurrentAccountId;
			DateTime added = DateTime.UtcNow;
			file.LastModified = added;
			file.AddedDateTime = added;
			if (extractEmbedded)
			{
				file.Name = ODataInterceptorRules.NormalizeFileName(file.Name);
			}
		}
		/// <summary>
		/// Dispatches by runtime type and throws a localized unsupported-format error for anything
		/// else. Only the PDF branch honours extractEmbedded; the other branches pass true or rely
		/// on their default of true.
		/// </summary>
		public void OnAddFile(File file, INativeFeatures native, bool extractEmbedded = true)
		{
			if (file is SorFile sorFile)
			{
				OnAddSorFile(sorFile, native, true);
				return;
			}
			if (file is PdfFile pdfFile)
			{
				// Extraction runs first and replaces the PDF's data with a copy stripped of
				// attachments; with extraction off, sors is null and no relations are added.
				var sors = extractEmbedded ? AddPdfEmbeddedSors(pdfFile, native) : null;
				OnAddPdfFile(pdfFile, sors, RelationType.PdfContainsSor, extractEmbedded);
				return;
			}
			if (file is ExcelFile excelFile)
			{
				OnAddExcelFile(excelFile, relatedFiles: null, extractEmbedded: true);
				return;
			}
			if (file is OxSchemeFile oxSchemeFile)
			{
				OnAddSchemeFile(oxSchemeFile, relatedFile: null, extractEmbedded: true);
				return;
			}
			if (file is FiberscopeFile fiberscopeFile)
			{
				OnAddFiberscopeFile(fiberscopeFile);
				return;
			}
			if (file is OpticalTesterFile opticalTesterFile)
			{
				OnAddOpticalTesterFile(opticalTesterFile);
				return;
			}
			if (file is LinkMapFile linkMapFile)
			{
				OnAddLinkMapFile(linkMapFile);
				return;
			}
			throw new FiberizerLocException(FiberizerLocError.FileFormatCurrentlyIsNotSupportedByFiberizer, null);
		}
		
		/// <summary>
		/// Rejects one unsupported SOR layout, and data FileChecker suspects is corrupted is
		/// trimmed to start at the map block before base fields are set, so the metadata read later
		/// comes from the trimmed bytes.
		/// </summary>
		public void OnAddSorFile(SorFile file, INativeFeatures native, bool extractEmbedded = true)
		{
			var unzippedData = file.GetUnzippedData();
			if (FileChecker.IsExfoSorFormat(unzippedData))
			{
				throw new FiberizerLocException(FiberizerLocError.ExfoSorNotSupported, null);
			}

			if (FileChecker.SuspectJdsuCorrupted(unzippedData))
			{
				var goodUnzippedData = FileChecker.RemoveAllUntilMapBlock(unzippedData);
				file.SetUnzippedData(goodUnzippedData, false);
			}
			OnAddBaseFile(file, extractEmbedded);
			OnSorFileAdded(file, native);
		}
		
		/// <summary>
		/// A given relatedFile becomes the right side of a SchemeHasFile relation, with the scheme
		/// on the left.
		/// </summary>
		public void OnAddSchemeFile(OxSchemeFile file, File relatedFile = null, bool extractEmbedded = true)
		{
			OnAddBaseFile(file, extractEmbedded);
			if (relatedFile != null)
			{
				AddRelation(RelationType.SchemeHasFile, file, relatedFile);
			}
		}
		
		/// <summary>
		/// Each related file becomes the right side of a relationType relation with the PDF on the
		/// left; null adds none.
		/// </summary>
		public void OnAddPdfFile(PdfFile pdfFile, List<File> relatedFiles = null, RelationType relationType = RelationType.Pdf, bool extractEmbedded = true)
		{
			OnAddBaseFile(pdfFile, extractEmbedded);
			if (relatedFiles != null)
			{
				AddRelations(relationType, pdfFile, relatedFiles);
			}
		}

		/// <summary>
		/// Throws before any field is set when the data is not a fiberscope file, then copies its
		/// MPO index onto the entity.
		/// </summary>
		public void OnAddFiberscopeFile(FiberscopeFile fiberscopeFile, bool extractEmbedded = true)
		{
			FscopeInfoReader.ThrowIfNotFiberscopeFile(fiberscopeFile.GetUnzippedData());
			OnAddBaseFile(fiberscopeFile, extractEmbedded);
			OnFiberscopeFileAdded(fiberscopeFile);
		}
		
		public void OnAddOpticalTesterFile(OpticalTesterFile opticalTesterFile, bool extractEmbedded = true)
		{
			OnAddBaseFile(opticalTesterFile, extractEmbedded);
		}
		
		public void OnAddLinkMapFile(LinkMapFile linkMapFile, bool extractEmbedded = true)
		{
			OnAddBaseFile(linkMapFile, extractEmbedded);
		}
		/// <summary>
		/// sors must be non-null; each becomes a LinkMapHasSor relation after the base add, which
		/// runs with extractEmbedded true.
		/// </summary>
		public void OnAddLinkMapFile(LinkMapFile linkMapFile, List<SorFile> sors)
		{
			OnAddLinkMapFile(linkMapFile);
			foreach (var sor in sors)
			{
				AddRelation(RelationType.LinkMapHasSor, linkMapFile, sor);
			}
		}
		
		public void OnAddExcelFile(ExcelFile file, List<File> relatedFiles = null, bool extractEmbedded = true)
		{
			OnAddBaseFile(file, extractEmbedded);
			if (relatedFiles != null)
			{
				AddRelations(RelationType.ExcelStreamTestCaseHasOtdrFile, file, relatedFiles);
			}
		}

		/// <summary>
		/// The two relation types keep which trace is first and which is second.
		/// </summary>
		public void OnAddBidirFile(BidirFile bidirFile, SorFile firstSor, SorFile secondSor, bool extractEmbedded = true)
		{
			OnAddBaseFile(bidirFile, extractEmbedded);
			AddRelation(RelationType.BidirHasFirst, bidirFile, firstSor);
			AddRelation(RelationType.BidirHasSecond, bidirFile, secondSor);
		}
		
		public void OnAddCompareManyFile(CompareManyFile compareManyFile, List<SorFile> sors, bool extractEmbedded = true)
		{
			OnAddBaseFile(compareManyFile, extractEmbedded);
			foreach (var sor in sors)
			{
				AddRelation(RelationType.CompareMany, compareManyFile, sor);
			}
		}
		#endregion
		#region OnDelete
		public void OnDeleteTag(Tag tag)
		{
		}
		
		/// <summary>
		/// Body rows are deleted where their Id equals a report's Id, so a body shares its
		/// template's key; the template rows themselves are not deleted here. An empty list returns
		/// before any SQL runs.
		/// </summary>
		public void OnDeleteReports(List<ReportTemplate> reports)
		{
			if (reports.Count == 0)
			{
				return;
			}

			var reportIds = reports.Select(x => x.Id).ToList();
			_dataContext.ReportTemplateBodies.BatchDelete(x => reportIds.Contains(x.Id));
		}
		
		public void OnDeleteFiles(List<Guid> fileIds)
		{
			if (fileIds.Count == 0)
			{
				return;
			}

			RemoveRelationsAndFileSharesAndFileBody(fileIds);
		}
		#endregion
		#region Pdf
		/// <summary>
		/// Native code splits the PDF into its attachments and a PDF without them, and the stripped
		/// PDF replaces the file's data. Each attachment becomes a new SorFile named without its
		/// extension, passes the full SOR checks, and is added to the context; a rejected
		/// attachment throws out of the whole PDF add.
		/// </summary>
		private List<File> AddPdfEmbeddedSors(File pdfFile, INativeFeatures native)
		{
			List<SorFile> sorFiles = new List<SorFile>();
			PdfOutput pdfOutput = native.GetPdfEmbeddedSorsAndPdfWithoutAttachments(pdfFile.GetUnzippedData());
			pdfFile.SetUnzippedData(pdfOutput.PdfData, true);
			foreach (PdfFileData embeddedSor in pdfOutput.EmbededSors)
			{
				SorFile sor = new SorFile
				{
					Name = Path.GetFileNameWithoutExtension(embeddedSor.Name),
					FileBody = new FileBody()
				};
				sor.SetUnzippedData(embeddedSor.Data, false);
				OnAddSorFile(sor, native);
				_dataContext.Files.Add(sor);
				sorFiles.Add(sor);
			}
			// OfType upcasts the SorFile list to List<File> for AddRelations.
			return sorFiles.OfType<File>().ToList();
		}
		#endregion
		#region Sql
		/// <summary>
		/// Batch-deletes the Relation rows whose RightFileId is one of the ids; relations holding
		/// the file on the left side are not matched.
		/// </summary>
		private void RemoveRelationsAndFileSharesAndFileBody(List<Guid> fileIds)
		{
			if (fileIds.Count == 0)
			{
				return;
			}

			_dataContext.Relations.BatchDelete(x => fileIds.Contains(x.RightFileId));
		}
		
		private void AddRelations(RelationType relationType, File file, IEnumerable<File> relatedSors)
		{
			foreach (File relatedSor in relatedSors)
			{
				AddRelation(relationType, file, relatedSor);
			}
		}
		
		/// <summary>
		/// Links files through navigation properties rather than ids, so files added in the same
		/// unit of work but not yet saved can be related. The enum is stored as a byte, and
		/// OnAddRelation assigns the id before the context tracks the row.
		/// </summary>
		public void AddRelation(RelationType relationType, File leftFile, File rightFile)
		{
			Relation relation = new Relation
			{
				Type = (byte) relationType,
				LeftFile = leftFile,
				RightFile = rightFile,
			};
			OnAddRelation(relation);
			_dataContext.Relations.Add(relation);
		}
		#endregion
		#region Etc
		private double CalculateOrl(byte[] data, INativeFeatures native)
		{
			return native.SorCalculate(data).Orl;
		}
		
		/// <summary>
		/// Parses the SOR bytes and copies wavelength, module serial, mainframe id, foreign flag
		/// and GPS onto the entity. ORL is computed through native code only when native is
		/// non-null, and stored in the parsed key events. The foreign check runs last, after
		/// IsForeign is set.
		/// </summary>
		void OnSorFileAdded(SorFile sorFile, INativeFeatures native)
		{
			byte[] data = sorFile.GetUnzippedData();
			var sorData = data.ToSorData();
			if (native != null)
			{
				sorData.KeyEvents.OpticalReturnLoss = CalculateOrl(data, native);
			}
			sorFile.NominalWaveLength = sorData.GeneralParameters.NominalWavelength;
			sorFile.OpticalModuleSerialNumber = sorData.SupplierParameters.OpticalModuleSerialNumber;
			sorFile.OtdrMainframeId = sorData.SupplierParameters.OtdrMainframeId;
			sorFile.IsForeign = !sorData.IsTheSorDataFromOurDevices();

			GeoLocation gps = sorData.GetSorGeoLocation();
			// GPS columns stay unset when the trace carries no location.
			if (gps != null)
			{
				sorFile.GpsLatitude = gps.Latitude.ToDecimal();
				sorFile.GpsLongitude = gps.Longitude.ToDecimal();
			}

			ThrowIfForeign(sorFile);
		}
		#endregion 
		#region Fiberscope

		void OnFiberscopeFileAdded(FiberscopeFile fiberscopeFile)
		{
			var fiberscopeData = FscopeInfoReader.Get(fiberscopeFile.GetUnzippedData());
			fiberscopeFile.MpoIndex = fiberscopeData.Index;
		}

		#endregion
		
		/// <summary>
		/// Throws a localized error only when the shared flag is on and OnSorFileAdded marked the
		/// file foreign.
		/// </summary>
		private static void ThrowIfForeign(SorFile sorFile)
		{
			if (ForbidForeignSors && sorFile.IsForeign)
			{
				throw new FiberizerLocException(FiberizerLocError.SorIsForeignAndTheRulesForbidForeignSors, null);
			}
		}
	}
}
