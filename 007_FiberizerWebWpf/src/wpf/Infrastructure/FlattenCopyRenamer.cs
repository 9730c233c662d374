/*
 * Copies files into a user-chosen project and collection, renaming each copy. Run asks for the
 * destination through a copy-to dialog, loads the source files, and shows a rename dialog, which
 * can pick the destination again through SelectDestinationProjectAndCollection. It then turns each
 * from/to row into a rename entry and picks one of three paths. Within one project it does a store
 * Copy. Between two projects of the same kind it does a Copy with the target project switched in.
 * Between a local and a cloud project it downloads and uploads in batches of ten.
 * InitialCollection and GetSourceFiles must be set before Run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using FiberizerApi.Shared.Models;
using FiberizerWeb.Abstract;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.Api;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.Files;
using FiberizerWeb.ViewModels.MoveDialog;
using Languages;
using Project = FiberizerWeb.ViewModels.Dialogs.Project;

namespace FiberizerWeb.Infrastructure
{
	public class FlattenCopyRenamer
	{
		public TagViewModel InitialCollection { get; set; }
		public Func<Task<List<FileIdSourcePathAndMetadata>>> GetSourceFiles { get; set; }

		public async Task<ProjectAndCollection> SelectDestinationProjectAndCollection()
		{
			var myCollectionsPanel = IoC.Get<CollectionsPanelViewModel>();
			var projectToolbar = IoC.Get<ProjectToolbarViewModel>();
			// Local projects come first, then cloud ones, and a null cloud list counts as empty.
			// Unnamed projects get the localized no-name label but keep IsNoname set.
			var projects = projectToolbar.LocalProjects.Select(p => new Project { Id = p.Id, Name = FormatProjectName(p.Name), IsNoname = string.IsNullOrEmpty(p.Name), IsLocal = true })
				.Concat(
					(projectToolbar.CloudProjects ?? new System.Collections.ObjectModel.ObservableCollection<ApiProjectViewModel>())
						.Select(p => new Project { Id = p.Id, Name = FormatProjectName(p.Name), IsNoname = string.IsNullOrEmpty(p.Name) })
				).ToArray();
			// Single throws unless exactly one listed project has the selected project's Id. So
			// the current project must appear among the local or cloud projects, and no Id may
			// appear in both lists.
			var initialProject = projects.Single(p => p.Id == projectToolbar.SelectedProject.Id);
			initialProject.IsInitial = true;
			var copyToVm = IoC.Get<CopyToDialogViewModel>();
			copyToVm.InitialProject = initialProject;
			copyToVm.Projects = projects;
			copyToVm.InitialCollections = new[] { CheckableTagViewModelConverter.ConvertRecursively(myCollectionsPanel.MyTags) };
			// OK is enabled only when a collection is chosen and that collection is not the source
			// collection, compared by reference.
			copyToVm.CanOkPredicate = dialogViewModel =>
			{
				var targetCollection = dialogViewModel.SelectedCollection?.SourceCollection as TagViewModel;
				if (targetCollection == null) return false;

				return targetCollection != InitialCollection;
			};
			try
			{
				copyToVm.Initialize();
				await IoC.Get<IWindowManager>().ShowDialogAsync(copyToVm);
				if (!copyToVm.IsOkPressed)
					return null;

				return new ProjectAndCollection { Project = copyToVm.SelectedProject, Collection = (TagViewModel)copyToVm.SelectedCollection.SourceCollection };
			}
			finally
			{
				// Cleanup runs whether the dialog was confirmed, cancelled or threw.
				await copyToVm.Cleanup();
			}
		}

		public async Task Run()
		{
			ProjectAndCollection projectAndCollection = await SelectDestinationProjectAndCollection();
			if (projectAndCollection == null) return;

			List<FileIdSourcePathAndMetadata> copyFiles = null;
			// copyFiles is assigned inside the callback, which RunSafely wraps with the Loading
			// busy state.
			await IoC.Get<IExceptionHandler>().RunSafely(BusyIndicatorState.Loading, async () =>
			{
				copyFiles = await GetSourceFiles();
			});

			var multiRenameFilesDialogVm = new MultiRenameFilesDialogViewModel(copyFiles) { DestinationProjectAndCollection = projectAndCollection, SelectDestinationProjectAndCollectionFunc = SelectDestinationProjectAndCollection };
			// The value returned by Initialize is disposed when the dialog closes, including on
			// cancel.
			using (await multiRenameFilesDialogVm.Initialize())
			{
				await IoC.Get<IWindowManager>().ShowDialogAsync(multiRenameFilesDialogVm, new System.Collections.Generic.Dictionary<string, object> {
					{"ResizeMode", ResizeMode.CanResize}, {"SizeToContent", SizeToContent.Manual}, {"AllowsTransparency", false}, {"Width", 1200}, {"Height", 400 }, {"BorderThickness", new Thickness(0)}
				});
				if (!multiRenameFilesDialogVm.IsOkPressed) return;
			}

			var renamings = multiRenameFilesDialogVm.FromToCollection.Select(item =>
			{
				var sourceFileNameWithoutExt = Path.GetFileNameWithoutExtension(item.SourcePath);
				var targetFileNameWithoutExt = Path.GetFileNameWithoutExtension(item.TargetPath);
				// Only names without extension are kept. For example, source A.sor to target B.sor
				// gives NewName B, IsSorFile true and ShouldRename true. Source A.sor to target
				// a.SOR gives ShouldRename false, because the names compare case-insensitively.
				return new FileIdAndNewName
				{
					Id = item.Id,
					NewName = targetFileNameWithoutExt,
					IsSorFile = Path.GetExtension(item.SourcePath).Equals(".sor", StringComparison.OrdinalIgnoreCase),
					ShouldRename = !(sourceFileNameWithoutExt?.Equals(targetFileNameWithoutExt, StringComparison.InvariantCultureIgnoreCase) ?? false)
				};
			}).ToArray();

			// No rows means nothing to copy.
			if (renamings.Length == 0) return;

			ApiProjectViewModel sourceProject = IoC.Get<ProjectToolbarViewModel>().SelectedProject;
			// The source is rebuilt from the toolbar's selected project and InitialCollection. The
			// target comes from the rename dialog, which may have changed it.
			await CopyPasteFilesFromTo(renamings, new ProjectAndCollection { Project = new Project { Id = sourceProject.Id, IsLocal = sourceProject.IsLocalProject }, Collection = InitialCollection }, multiRenameFilesDialogVm.DestinationProjectAndCollection);
		}

		private async Task CopyPasteFilesFromTo(FileIdAndNewName[] renamings, ProjectAndCollection from, ProjectAndCollection to)
		{
			// The same Id means one project. A differing IsLocal means crossing between local and
			// cloud. Otherwise the two projects are of the same kind.
			if (from.Project.Id == to.Project.Id)
				await CopyRenameInSameProject(renamings, from, to);
			else if (from.Project.IsLocal != to.Project.IsLocal)
				await CopyRenameFromCloudToLocalOrFromLocalToCloud(renamings, from, to);
			else
				await CopyRenameInDifferentProjects(renamings, from, to);
		}

		private static async Task CopyRenameInSameProject(FileIdAndNewName[] renamings, ProjectAndCollection from, ProjectAndCollection to)
		{
			var copy = ApiCopyBuilder.FromFile(from.Project.Id, renamings.Select(r => r.Id).ToList());
			copy.ToCollection = to.Collection.Id;
			Guid[] pastedFileIds = null;
			await IoC.Get<IExceptionHandler>().RunSafely(BusyIndicatorState.Copying, async () =>
			{
				ApiCopyResult result = await IoC.Get<DataStore>().Current.Copy(copy);
				pastedFileIds = result.Files.Select(f => f.Id).ToArray();
			});
			// Renames are paired with pasted files by index. They are skipped entirely if the copy
			// failed or returned a different count, and the pairing relies on the result order
			// matching the request order.
			if (pastedFileIds == null || renamings.Length != pastedFileIds.Length) return;

			await IoC.Get<IExceptionHandler>().RunSafely(BusyIndicatorState.Saving, async () =>
			{
				var dataStore = IoC.Get<DataStore>().Current;
				for (int i = 0; i < renamings.Length; i++)
				{
					if (renamings[i].ShouldRename)
						await dataStore.RenameFile(pastedFileIds[i], renamings[i].NewName);
				}
			});
		}

		private static async Task CopyRenameFromCloudToLocalOrFromLocalToCloud(FileIdAndNewName[] renamings, ProjectAndCollection from, ProjectAndCollection to)
		{
			// Batches of ten: with 25 renamings, pages 0, 1 and 2 cover indexes 0–9, 10–19 and
			// 20–24. With exactly 20 renamings, page 2 downloads nothing.
			for (int page = 0; page <= renamings.Length / 10; page++)
			{
				var files = new List<FileViewModel>(10);
				var filesData = new List<byte[]>(10);
				await IoC.Get<IExceptionHandler>().RunSafely(BusyIndicatorState.Downloading, async () =>
				{
					var dataStore = IoC.Get<DataStore>().Current;
					for (int i = page * 10; i < (page + 1) * 10 && i < renamings.Length; i++)
					{
						// Downloads run while the store still points at the source project.
						var file = await dataStore.GetFile(renamings[i].Id, renamings[i].IsSorFile, false);
						byte[] data = await file.GetDataAsync();
						files.Add(file);
						filesData.Add(data);
					}
				});

				try
				{
					// The store is switched to the target only for the upload and is always
					// switched back in finally, so the next batch reads from the source again.
					await CopyToDialogViewModel.SwitchTo(to.Project);
					await IoC.Get<IExceptionHandler>().RunSafely(BusyIndicatorState.Saving, async () =>
					{
						var uploadFileModels = new System.Collections.Generic.List<FiberizerShared.UploadFileModel>(files.Count);
						for (int i = 0; i < files.Count; i++)
						{
							// renamings[page * 10 + i] lines up with files[i] because downloads
							// were added in renamings order. Each upload gets a fresh Id and keeps
							// the source file's extension.
							uploadFileModels.Add(new FiberizerShared.UploadFileModel
							{
								Id = Guid.NewGuid(),
								Name = renamings[page * 10 + i].NewName,
								Extension = files[i].Extension,
								ZippedData = Fiberizer.Dal.Utils.ZipUtility.Zip(filesData[i])
							});
						}

						await IoC.Get<DataStore>().Current.UploadFiles(to.Collection.Id, uploadFileModels, true);
					});
				}
				finally
				{
					await CopyToDialogViewModel.SwitchTo(@from.Project);
				}
			}
		}

		private static async Task CopyRenameInDifferentProjects(FileIdAndNewName[] renamings, ProjectAndCollection from, ProjectAndCollection to)
		{
			// The copy request names the source project Id but is issued while the store is
			// switched to the target project.
			var copy = ApiCopyBuilder.FromFile(from.Project.Id, renamings.Select(r => r.Id).ToList());
			copy.ToCollection = to.Collection.Id;
			Guid[] pastedFileIds = null;
			try
			{
				await CopyToDialogViewModel.SwitchTo(to.Project);
				await IoC.Get<IExceptionHandler>().RunSafely(BusyIndicatorState.Copying, async () =>
				{
					ApiCopyResult result = await IoC.Get<DataStore>().Current.Copy(copy);
					pastedFileIds = result.Files.Select(f => f.Id).ToArray();
				});
				// Returning here still runs the finally, so the source project is restored.
				if (pastedFileIds == null || renamings.Length != pastedFileIds.Length) return;
			}
			finally
			{
				await CopyToDialogViewModel.SwitchTo(from.Project);
			}
			// A second switch to the target performs the renames on the pasted Ids there and
			// restores the source project afterwards.
			try
			{
				await CopyToDialogViewModel.SwitchTo(to.Project);
				await IoC.Get<IExceptionHandler>().RunSafely(BusyIndicatorState.Saving, async () =>
				{
					var dataStore = IoC.Get<DataStore>().Current;
					for (int i = 0; i < renamings.Length; i++)
					{
						if (renamings[i].ShouldRename)
							await dataStore.RenameFile(pastedFileIds[i], renamings[i].NewName);
					}
				});
			}
			finally
			{
				await CopyToDialogViewModel.SwitchTo(from.Project);
			}
		}

		/// <summary>
		/// Null or empty names become the localized no-name label.
		/// </summary>
		private static string FormatProjectName(string n)
		{
			if (!string.IsNullOrEmpty(n))
				return n;

			return Strings.IDS_no_name;
		}
	}

	/// <summary>
	/// Two instances are equal when both hold the same Project and Collection references.
	/// </summary>
	public class ProjectAndCollection
	{
		public Project Project { get; set; }
		public TagViewModel Collection { get; set; }

		public override bool Equals(object obj)
		{
			var other = obj as ProjectAndCollection;
			if (other == null) return false;

			return other.Project == Project && other.Collection == Collection;
		}
	}

	public struct FileIdSourcePathAndMetadata
	{
		public Guid Id { get; set; }
		public string SourcePath { get; set; }
		public string[] Metadata { get; set; }
	}

	/// <summary>
	/// When ShouldRename is false, the copy keeps its original name. IsSorFile is passed to GetFile
	/// when a file is downloaded.
	/// </summary>
	public struct FileIdAndNewName
	{
		public Guid Id { get; set; }
		public string NewName { get; set; }
		public bool ShouldRename { get; set; }
		public bool IsSorFile { get; set; }
	}
}
