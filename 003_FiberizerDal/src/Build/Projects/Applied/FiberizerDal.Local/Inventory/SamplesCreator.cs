/*
 * Seeds a user's account with demo content the first time it runs for them, and offers static
 * maintenance routines for report template names and natural-sort keys. Create checks the user's
 * settings flag and the account's root "Samples" and "Jobs" tags, then builds whichever tag is
 * missing. Under Samples it uploads the sample files, pairs two named traces into a bidirectional
 * set, merges default report templates, and adds a default OTDR and three fiber types. Under Jobs
 * it mirrors a folder tree as tags. All of this is staged in the injected context and written by
 * the single SaveChanges at the end of Create, while the static routines open their own contexts
 * and report through optional callbacks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using FiberizerApi.DAL.Entities.UserNetwork2;
using FiberizerShared;
using FiberizerShared.Abstract;
using System.Data.Entity;
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using Fiberizer.Common;
using File = FiberizerWeb.Site.DataAccessLayer.Entities.File;

namespace Fiberizer.Dal {
	public class SamplesCreator {
		/// <summary>
		/// Path under the root folder whose files, from all subfolders, become the contents of the
		/// Samples tag.
		/// </summary>
		public const string RelativeFileSamples = "Samples/Files";
		private readonly OxDataContext _ctx;
		private readonly INativeFeatures _native;
		private readonly ODataInterceptors _interceptors;
		private readonly string _rootPath;
		/// <summary>
		/// Supplies the user id whose settings flag gates seeding, and the account id used for tag
		/// lookups, fiber types and finding the sample traces.
		/// </summary>
		private readonly Fiberizer.Dal.Models.CurrentProject _acc;

		public SamplesCreator(Fiberizer.Dal.Models.CurrentProject acc, OxDataContext ctx, INativeFeatures native, ODataInterceptors interceptors, string rootPath) {
			_ctx = ctx;
			_native = native;
			_interceptors = interceptors;
			_rootPath = rootPath;
			_acc = acc;
		}

		/// <summary>
		/// Returns false with no changes when the flag is set or both root tags exist; otherwise
		/// builds the missing parts, sets the flag, saves and returns true. A user whose flag is
		/// unset but whose account has both tags is not marked, so the check repeats on every call.
		/// </summary>
		public bool Create() {
			var userSettings = _ctx.GetOrCreateUserSettings(_acc.UserId);
			if( userSettings.SamplesWasCreated ) {
				return false;
			}

			// Only root-level tags count, so a "Samples" tag nested under another tag does not
			// prevent a new root one.
			var hasRoot = _ctx.Tags.Any( x => x.AccountId == _acc.AccountId && x.Name == "Samples" && x.ParentTag_Id == null );
			var hasJobs = _ctx.Tags.Any( x =>  x.AccountId == _acc.AccountId && x.Name == "Jobs" && x.ParentTag_Id == null );
			if( hasRoot && hasJobs ) {
				return false;
			}

			var shouldCreateSsamples = false;

			if( !hasRoot && !shouldCreateSsamples ) {
				var t = CreateSampleTag();
				CreateFileSamples( t );
				// Must follow CreateFileSamples, because it looks for the two traces among files
				// added to the context in this call and not yet saved.
				AfterCreateFileSamples( t );
				FillDefaultReportTemplates( _rootPath );
				CreateOtdrSamples();
				CreateFiberTypeSamples();
			}

			if( !hasJobs && !shouldCreateSsamples ) {
				var t = CreateJobsTag();
				var path = Path.Combine(_rootPath, "Jobs");
				CreateDemoCablesRecursively( t, path );
			}
			// The flag is set even when some uploads threw and were skipped, so a later call does
			// not retry them.
			userSettings.SamplesWasCreated = true;
			_ctx.SaveChanges();
			return true;
		}

		/// <summary>
		/// Files.Local holds only entities this context tracks, so the pair is found only among
		/// files uploaded earlier in this call. If either name is absent, no bidirectional set or
		/// relation is made.
		/// </summary>
		void AfterCreateFileSamples(Tag sampleTag) {
			var sorMapFile = _ctx.Files.Local.OfType<SorFile>().FirstOrDefault( x => x.Name == "Direction-AB-01_1310" && x.AccountId == _acc.AccountId );
			var sorMapFile2 = _ctx.Files.Local.OfType<SorFile>().FirstOrDefault( x => x.Name == "Direction-BA-01_1310" && x.AccountId == _acc.AccountId );
			if( sorMapFile != null && sorMapFile2 != null ) {
				var gen = new BidirGenerator( _ctx, _interceptors );
				var bidir = gen.GenerateBidir( "AB-BA_01_1310", sorMapFile, sorMapFile2 );
				sampleTag.ChildFiles.Add( bidir );
				_interceptors.AddRelation( RelationType.BidirectionalSet, sorMapFile, sorMapFile2 );
			}
		}

		void CreateFileSamples(Tag sampleTag) {
			if( !Directory.Exists( Path.Combine(_rootPath, RelativeFileSamples) ) ) return;
			// Subfolders are flattened: every file lands directly in the Samples tag, named by its
			// file name without extension, with a lower-cased extension and zipped content.
			foreach( var fn in Directory.GetFiles( Path.Combine(_rootPath, RelativeFileSamples), "*.*", SearchOption.AllDirectories) ) {
				var bytes = System.IO.File.ReadAllBytes( fn );
				var fileModel = new UploadFileModel {
					Id = Guid.NewGuid(),
					Extension = Path.GetExtension(fn).ToLower(),
					Name = Path.GetFileNameWithoutExtension(fn),
					ZippedData = Dal.Utils.ZipUtility.Zip( bytes )
				};
				// A file whose upload throws is skipped, and the loop goes on with the rest.
				try {
					_ctx.DoUploadFile(_interceptors, _native, sampleTag?.Id, fileModel, true);
				} catch( Exception ) {}
			}
		}

		/// <summary>
		/// Mirrors each subfolder as a child tag and recurses into it. Files are uploaded only in
		/// folders that have no subfolders, so files beside subfolders are ignored. Example:
		/// Jobs/Route1/Cable1 with files gives tags Route1 and Cable1, and the files go under
		/// Cable1 only.
		/// </summary>
		void CreateDemoCablesRecursively(Tag parentTag, string parentPath) {
			if( !Directory.Exists( parentPath ) ) return;
			var dirs = Directory.GetDirectories( parentPath );
			foreach( var subDir in dirs ) {
				var tag = new Tag {
					Name = Path.GetFileName( subDir ),
					ParentTag = parentTag,
				};
				_interceptors.OnAddTag( tag );
				_ctx.Tags.Add( tag );
				CreateDemoCablesRecursively( tag, subDir );
			}

			if( dirs.Length == 0 ) {
				var linkmap = default( File );
				var sorList = new List<File>();
				// If more than one upload comes back as a link map, the last one is kept and the
				// earlier ones get no relations.
				foreach( var fn in Directory.GetFiles( parentPath, "*.*" ) ) {
					var bytes = System.IO.File.ReadAllBytes( fn );
					var fileModel = new UploadFileModel {
						Id = Guid.NewGuid(),
						Extension = Path.GetExtension(fn).ToLower(),
						Name = Path.GetFileNameWithoutExtension(fn),
						ZippedData = Utils.ZipUtility.Zip( bytes )
					};
					try {
						var file = _ctx.DoUploadFile(_interceptors, _native, parentTag?.Id, fileModel, true);
						if( file is LinkMapFile )
							linkmap = file;
						else if( file is SorFile ) {
							sorList.Add( file );
						}
					} catch( Exception ) {}
				}
				if( linkmap != null && sorList.Count > 0 )
					foreach( var f in sorList )
						_interceptors.AddRelation( RelationType.AssignFileWithLinkMap, linkmap, f );
			}
		}

		void CreateOtdrSamples() {
			var otdrSupplierVeex = CreateDefaultOtdr();
			_interceptors.OnAddOtdr( otdrSupplierVeex );
			_ctx.Otdrs.Add( otdrSupplierVeex );
		}

		void CreateFiberTypeSamples() {
			_ctx.FiberTypes.Add( CreateCorningLeaf( _acc.AccountId ) );
			_ctx.FiberTypes.Add( CreateCorningClearCurve( _acc.AccountId ) );
			_ctx.FiberTypes.Add( CreateCorningSMF( _acc.AccountId ) );
		}

		Tag CreateSampleTag() {
			var tag = new Tag {
				Name = "Samples"
			};
			_interceptors.OnAddTag( tag );
			tag.ChildFiles = new List<File>();
			_ctx.Tags.Add( tag );
			return tag;
		}

		Tag CreateJobsTag() {
			var tag = new Tag {
				Name = "Jobs"
			};
			_interceptors.OnAddTag( tag );
			tag.ChildFiles = new List<File>();
			_ctx.Tags.Add( tag );
			return tag;
		}

		/// <summary>
		/// Each call builds a new instrument with a fresh Id. Parameters holds per-wavelength
		/// settings as JSON text, and the other list fields hold JSON arrays as text.
		/// </summary>
		public static Otdr CreateDefaultOtdr() {
			var r = new Otdr {
				Id = Guid.NewGuid(),
				SupplierName = "VeEX",
				MainframeId = "FX300/PRO15",
				OpticalModuleSerialNumber = "11111",
				MaxNumberOfSamplingPoints = 256000,
				DateOfPurchase = DateTime.ParseExact("24/04/2021", "dd/MM/yyyy", CultureInfo.InvariantCulture),
				CheckPeriodInMonths = 12,
				Parameters = "[{\"Wavelength\":1310.0,\"DynamicRange\":42.0,\"MinAttenuationDeadZone\":4.0,\"OpticalConnectorType\":\"SC/UPC\"},{\"Wavelength\":1490.0,\"DynamicRange\":42.0,\"MinAttenuationDeadZone\":4.0,\"OpticalConnectorType\":\"SC/UPC\"},{\"Wavelength\":1550.0,\"DynamicRange\":42.0,\"MinAttenuationDeadZone\":4.0,\"OpticalConnectorType\":\"SC/UPC\"}]",
				Lmaxs = "[0.5,1.0,2.0,5.0,10.0,20.0,40.0,80.0,120.0,160.0,240.0]",
				Lress = "[0.16,0.32,0.64,1.2,2.5,5.0,7.0,12.0]",
				Tps = "[6,10,30,100,300,500,1000,3000,10000,20000]",
				InnerFiberLengthInMeters = 50
			};
			return r;
		}

		/// <summary>
		/// Generate Corning LEAF sample
		/// </summary>
		public static FiberType CreateCorningLeaf(Guid accountId) {
			// The type's Id is generated first so that each FiberParam can carry it as
			// FiberTypeId.
			var ftId = Guid.NewGuid();
			var r = new FiberType {
				AccountId = accountId,
				Id = ftId,
				Name = "Corning LEAF®",
				FiberParams = new List<FiberParam> {
					new FiberParam {
						Id = Guid.NewGuid(),
						FiberTypeId = ftId,
						Wavelength = 1550,
						Attenuation = 0.190,
						BackscatterCoeff = -81.0,
						RefractiveIndex = 1.468
					},
					new FiberParam {
						Id = Guid.NewGuid(),
						FiberTypeId = ftId,
						Wavelength = 1625,
						Attenuation = 0.21,
						BackscatterCoeff = -82.0,
						RefractiveIndex = 1.469
					}
				}
			};
			return r;
		}

		/// <summary>
		/// Generate Corning ClearCurve OMx
		/// </summary>
		public static FiberType CreateCorningClearCurve(Guid accountId) {
			var ftId = Guid.NewGuid();
			var r = new FiberType {
				AccountId = accountId,
				Id = ftId,
				Name = "Corning® ClearCurve® Multimode OMx",
				FiberParams = new List<FiberParam> {
					new FiberParam {
						Id = Guid.NewGuid(),
						FiberTypeId = ftId,
						Wavelength = 850,
						Attenuation = 2.3,
						BackscatterCoeff = -68.0,
						RefractiveIndex = 1.48
					},
					new FiberParam {
						Id = Guid.NewGuid(),
						FiberTypeId = ftId,
						Wavelength = 1300,
						Attenuation = 0.6,
						BackscatterCoeff = -76,
						RefractiveIndex = 1.479
					}
				}
			};
			return r;
		}

		/// <summary>
		/// Generate Corning SMF-28e+
		/// </summary>
		public static FiberType CreateCorningSMF(Guid accountId) {
			var ftId = Guid.NewGuid();
			var r = new FiberType {
				AccountId = accountId,
				Id = ftId,
				Name = "Corning® SMF-28e+",
				FiberParams = new List<FiberParam> {
					new FiberParam {
						Id = Guid.NewGuid(),
						FiberTypeId = ftId,
						Wavelength = 1310,
						Attenuation = 0.34,
						BackscatterCoeff = -77,
						RefractiveIndex = 1.4676
					},
					new FiberParam {
						Id = Guid.NewGuid(),
						FiberTypeId = ftId,
						Wavelength = 1550,
						Attenuation = 0.195,
						BackscatterCoeff = -82.0,
						RefractiveIndex = 1.4682
					},
					new FiberParam {
						Id = Guid.NewGuid(),
						FiberTypeId = ftId,
						Wavelength = 1625,
						Attenuation = 0.215,
						BackscatterCoeff = -83.0,
						RefractiveIndex = 1.4686
					}
				}
			};
			return r;
		}

		/// <summary>
		/// Reads the template files under rootDir and merges them. Any failure is traced and
		/// rethrown, so in Create the exception ends the call before the flag is saved.
		/// </summary>
		public static void FillDefaultReportTemplates(string rootDir) {
			try {
				var l = Infrastructure.Tools.DefaultReportTemplatesReader.GetAndParseReportTemplateFilesFrom( rootDir );
				var migr = new Infrastructure.Tools.FdPlusReportTemplateMerger( l );
				migr.RunResolvingConflicts();
			} catch( Exception ex ) {
				Trace.WriteLine( ex );
				throw;
			}
		}

		/// <summary>
		/// Renames each account's report templates whose names clash, ignoring case, with a default
		/// template name or with a name the account already used earlier in the query order.
		/// Renames go through a direct SQL update, outside entity tracking. Example: with a default
		/// "Summary", an own "summary" is renamed. The first failing account is reported through
		/// error and stops the loop, so later accounts are not processed.
		/// </summary>
		public static void EliminateAllNameCollisionsInReportTemplates(Action<int> sayTotal = null, Action<Guid> success = null, Action<Guid, string> error = null) {
			string[] defaultTemplateNames = default(string[]);
			Guid[] accountIds;
			using( var dataContext = new OxDataContext() ) {
				defaultTemplateNames= dataContext.DefaultReportTemplates.Select( drt => drt.Name).ToArray();
				accountIds = dataContext.Accounts.Select( a => a.Id).ToArray();
			}
			sayTotal?.Invoke( accountIds.Length );
			foreach( var accountId in accountIds ) {
				// Both name sets restart from the defaults for each account, so one account's
				// names never clash with another's.
				var hashUsedNames = new HashSet<string>( defaultTemplateNames, StringComparer.InvariantCultureIgnoreCase );
				var usedNames = defaultTemplateNames.ToList();
				try {
					using( var ctx = new OxDataContext() ) {
						var ownTemplates = ctx.ReportTemplates.Where( rt => rt.AccountId == accountId );
						foreach( var nameIdPair in ownTemplates.Select( rt => new {
							rt.Id,
							rt.Name
									 } ).ToArray() ) {
							if( hashUsedNames.Contains( nameIdPair.Name ) ) {
								var newName = InventoryProj.Common.PCL.Utils.NewCollectionNameAlgoritm.GenerateNewName( nameIdPair.Name, usedNames, true );
								// Gives "dbo_ReportTemplate", because the name has no dot.
								var tableName1 = PlatformAwareTableAttribute.NormalizeName("ReportTemplate");
								ctx.Database.ExecuteSqlCommand( $"update {tableName1} set Name=@p0 where Id=@p1;", newName, nameIdPair.Id );
								hashUsedNames.Add( newName );
							} else {
								hashUsedNames.Add( nameIdPair.Name );
								usedNames.Add(nameIdPair.Name);
							}
						}
						success?.Invoke( accountId );
					}
				} catch( Exception ex ) {
					error?.Invoke( accountId, ex.ToString() );
					break;
				}
			}
		}

		/// <summary>
		/// Fills NameForNaturalSort for all files and then all tags, in batches of 64 ordered by
		/// Id, with each batch in its own context. Example: 130 files give batches of 64, 64 and 2,
		/// and the short batch ends the loop; with exactly 128, a third empty query saves nothing
		/// and breaks.
		/// </summary>
		public static void PrepareNaturalSort(Action<int> sayTotal = null, Action<Guid> success = null, Action<string> error = null) {

			const int pieceSize = 64;
			using( var dataContext = new OxDataContext() ) {
				sayTotal?.Invoke( dataContext.Files.Count() + dataContext.Tags.Count() );
			}

			for( int skip=0;;skip+=pieceSize ) {
				using( var ctx = new OxDataContext() ) {
					// With change detection off, the edited property is marked modified by hand so
					// that SaveChanges writes it.
					ctx.Configuration.AutoDetectChangesEnabled = false;
					ctx.Configuration.ValidateOnSaveEnabled = false;
					try {
						var fileIds = ctx.Files.OrderBy( f=>f.Id ).Skip( skip ).Take( pieceSize ).Select( f=>f.Id ).ToList();
						foreach( var f in ctx.Files.Where( f => fileIds.Contains( f.Id ) ).ToArray() ) {
							var e = ctx.Entry( f );
							f.NameForNaturalSort = NaturalSortEncoder.Encode( f.Name );
							e.Property( f1 => f1.NameForNaturalSort ).IsModified = true;
							success?.Invoke( f.Id );
						}
						if( fileIds.Count>0 )
							ctx.SaveChanges();
						if( fileIds.Count<pieceSize )
							break;
					} catch( Exception ex ) {
						// An error stops only the file pass; the tag pass below still runs.
						error?.Invoke( ex.ToString() );
						break;
					}
				}
			}

			for( int skip=0;;skip+=pieceSize ) {
				using( var ctx = new OxDataContext() ) {
					ctx.Configuration.AutoDetectChangesEnabled = false;
					ctx.Configuration.ValidateOnSaveEnabled = false;
					try {
						var tagIds = ctx.Tags.OrderBy( t => t.Id ).Skip( skip ).Take( pieceSize ).Select( t => t.Id ).ToList();
						foreach( var t in ctx.Tags.Where( t => tagIds.Contains( t.Id ) ).ToArray() ) {
							var e = ctx.Entry( t );
							t.NameForNaturalSort = NaturalSortEncoder.Encode( t.Name );
							e.Property( t1 => t1.NameForNaturalSort ).IsModified = true;
							success?.Invoke( t.Id );
						}
						if( tagIds.Count>0 )
							ctx.SaveChanges();
						if( tagIds.Count<pieceSize )
							break;
					} catch( Exception ex ) {
						error?.Invoke( ex.ToString() );
						break;
					}
				}
			}
		}
	}
}
