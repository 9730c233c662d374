/*
 * Brings the default report templates found on disk into agreement with the default and user
 * report templates stored in the database. RunResolvingConflicts runs four passes in a fixed
 * order. Each pass reads names in one short-lived OxDataContext, then opens a fresh context for
 * every affected template and saves it on its own. Names are compared without regard to case
 * throughout. Default templates gone from disk turn into user templates that keep their file
 * links, unseen disk templates are added, and name clashes are settled by locale and version.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using FiberizerReport;
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using InventoryProj.Common.PCL.Utils;

namespace Fiberizer.Dal.Infrastructure.Tools
{
    public class FdPlusReportTemplateMerger
    {
        /// <summary>
        /// Templates read from disk; every pass matches them by Name. The Single lookups in the
        /// third and fourth passes throw if two of them share a name that differs only in case.
        /// </summary>
        private readonly ReportTemplateOnDisk[] _diskDefaultReportTemplates;

        public FdPlusReportTemplateMerger(ReportTemplateOnDisk[] diskDefaultReportTemplates)
        {
            _diskDefaultReportTemplates = diskDefaultReportTemplates;
        }

        /// <summary>
        /// The order matters. The first pass demotes stale defaults before any are added. The
        /// second adds disk templates whose names are in neither table. The third then finds those
        /// fresh defaults in its intersection but skips them, because their locale and version
        /// match exactly. The fourth reads user template names afresh, so it also sees templates
        /// the earlier passes demoted, under their new names.
        /// </summary>
        public void RunResolvingConflicts()
        {
            HandleOldDefaultReportTemplatesMinusNewDefaultTemplates();
            HandleNewDefaultReportTemplatesMinusAllReportTemplates();
            HandleIntersectionOfNewDefaultReportTemplatesAndOldDefaultReportTemplates();
            HandleIntersectionOfNewDefaultReportTemplatesAndOldReportTemplates();
        }

        /// <summary>
        /// Remove old default report templates that's no longer in use - 
        /// change their type to just report template
        /// </summary>
        void HandleOldDefaultReportTemplatesMinusNewDefaultTemplates()
        {
            // Deferred query over the disk list; Except below enumerates it.
            var newDefaultReportTemplates = _diskDefaultReportTemplates.Select(x => x.Name);
            string[] oldDefaultReportTemplates;
            List<string> noMoreDefaultReportTemplates;

            // The stored names are copied into an array so this context is closed before the
            // per-template contexts below are opened.
            using(var ctx = new OxDataContext())
            {
                oldDefaultReportTemplates = ctx.DefaultReportTemplates.Select(x => x.Name).ToArray();
            }

            // Keeps the stored names that no disk template matches ignoring case. For example,
            // stored 'Summary' and disk 'summary' count as the same, so that template is kept.
            // Except also yields each name once.
            noMoreDefaultReportTemplates = oldDefaultReportTemplates
                .Except(newDefaultReportTemplates, StringComparer.InvariantCultureIgnoreCase).ToList();

            if (noMoreDefaultReportTemplates.Count == 0)
                return;

            noMoreDefaultReportTemplates.ForEach(noMoreDefaultReportTemplate =>
            {
                // Each stale template gets its own context and SaveChanges, so if a later one
                // throws, the earlier ones stay saved.
                using (var ctx = new OxDataContext())
                {
                    // Include loads the body and file links used below. Single throws if no row,
                    // or more than one row, matches the name ignoring case.
                    var oldDefaultReportTemplate = ctx.DefaultReportTemplates.Include(x => x.Body)
                        .Include(x => x.ReportFiles)
                        .Single(x => x.Name.Equals(noMoreDefaultReportTemplate,
                            StringComparison.InvariantCultureIgnoreCase));

                    // Only a template that files still reference is kept as a user template; one
                    // with no files is simply deleted below.
                    if (oldDefaultReportTemplate.ReportFiles.Count > 0)
                    {
                        // The stored Data is copied as-is into a new user template body.
                        var userReportTemplateBody = new ReportTemplateBody {Data = oldDefaultReportTemplate.Body.Data};
                        // The new user template takes the account of the first linked file, and
                        // keeps the old name and template type.
                        var userReportTemplate = new ReportTemplate
                        {
                            Id = Guid.NewGuid(),
                            AccountId = oldDefaultReportTemplate.ReportFiles[0].AccountId,
                            Body = userReportTemplateBody,
                            Name = oldDefaultReportTemplate.Name,
                            TemplateType = oldDefaultReportTemplate.TemplateType
                        };

                        // Оба в one-to-one, поэтому оба в ключ
                        userReportTemplateBody.Id = userReportTemplate.Id;
                        userReportTemplateBody.Template = userReportTemplate;

                        // Связи со всеми файлами
                        userReportTemplate.ReportFiles =
                            new List<File>(oldDefaultReportTemplate.ReportFiles);
                        // Each linked file drops the old default and gets a Reports list that
                        // holds only the new user template; whatever that list held before is no
                        // longer in it.
                        foreach (var file in userReportTemplate.ReportFiles)
                        {
                            file.DefaultReports.Remove(oldDefaultReportTemplate);
                            file.Reports = new List<ReportTemplate> {userReportTemplate};
                        }

                        // Adding the template also brings its new body and file links into the
                        // context through the navigation properties.
                        ctx.ReportTemplates.Add(userReportTemplate);
                    }

                    // The old default is removed whether or not a user copy was made.
                    ctx.DefaultReportTemplates.Remove(oldDefaultReportTemplate);
                    ctx.SaveChanges();
                }
            });
        }

        /// <summary>
        /// Create new default templates which don't exist in db
        /// </summary>
        void HandleNewDefaultReportTemplatesMinusAllReportTemplates()
        {
            IdGenerator idGenerator;
            ReportTemplateOnDisk[] newReportTemplates;

            using (var ctx = new OxDataContext())
            {
                // Names from both tables, so a disk template whose name matches a user template is
                // not added here but left for the fourth pass.
                var allReportTemplates = ctx.ReportTemplates.Select(x => x.Name).Concat(ctx.DefaultReportTemplates.Select(x => x.Name)).ToArray();
                var newReportTemplateNames = _diskDefaultReportTemplates.Select(x => x.Name).Except(allReportTemplates, StringComparer.InvariantCultureIgnoreCase).ToList();

                // Returning here also skips seeding the id generator.
                if (newReportTemplateNames.Count == 0)
                    return;

                // Exact Contains is enough here because these names were taken from this same disk
                // list.
                newReportTemplates = _diskDefaultReportTemplates.Where(x => newReportTemplateNames.Contains(x.Name)).ToArray();

                // Seeded with the ids of the existing default templates and shared by every
                // CreateDefaultReportTemplate call in this pass.
                idGenerator = new IdGenerator(ctx.DefaultReportTemplates.Select(x => x.Id));
            }

            // One context and one save per new template.
            foreach (var newReportTemplate in newReportTemplates)
            {
                using (var ctx = new OxDataContext())
                {
                    CreateDefaultReportTemplate(idGenerator, newReportTemplate, ctx);
                    ctx.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Replace default report templates if they areing intersection
        /// </summary>
        void HandleIntersectionOfNewDefaultReportTemplatesAndOldDefaultReportTemplates()
        {
            string[] allExistedOldReportTemplatesNames;
            string[] intersection;
            IdGenerator idGenerator;
            List<string> allReportNames;

            using(var ctx = new OxDataContext())
            {
                allExistedOldReportTemplatesNames = ctx.DefaultReportTemplates.Select(x => x.Name).ToArray();

                // Disk names that also exist as default templates, ignoring case. Intersect yields
                // each name once, taken from the disk list: disk 'Summary' and stored 'SUMMARY'
                // give one entry, 'Summary'.
                intersection = _diskDefaultReportTemplates.Select(x => x.Name)
                    .Intersect(allExistedOldReportTemplatesNames, StringComparer.InvariantCultureIgnoreCase).ToArray();

                if (intersection.Length == 0)
                    return;

                idGenerator = new IdGenerator(ctx.DefaultReportTemplates.Select(x => x.Id));
                // Every stored name, default and user, is handed to the name generator when a
                // demoted template is renamed.
                allReportNames =
                    new List<string>(allExistedOldReportTemplatesNames.Concat(ctx.ReportTemplates.Select(x => x.Name)));
            }

            foreach (var reportName in intersection)
            {
                using (var ctx = new OxDataContext())
                {
                    var oldDefaultReportTemplate = ctx.DefaultReportTemplates.Include(x => x.Body)
                        .Include(x => x.ReportFiles)
                        .Single(x => x.Name.Equals(reportName, StringComparison.InvariantCultureIgnoreCase));
                    var diskDefaultReportTemplate = _diskDefaultReportTemplates.Single(x =>
                        x.Name.Equals(reportName, StringComparison.InvariantCultureIgnoreCase));
                    // Both version strings must parse as System.Version; otherwise the constructor
                    // throws and the pass stops.
                    var oldVersion = new Version(oldDefaultReportTemplate.Version);
                    var diskVersion = new Version(diskDefaultReportTemplate.Version);

                    // Если локаль другая, т.е. пользователь переключил компонент ещё в v1 (когда развевали в беты)
                    // или мажорная версия другая v1 на v2.
                    // - rename old one with older locale with old version + _ + version
                    if (!oldDefaultReportTemplate.Locale.Equals(diskDefaultReportTemplate.Locale, StringComparison.InvariantCultureIgnoreCase)
                        || oldVersion.Major != diskVersion.Major)
                    {
                        // Reached when the locale differs or the major version differs, for
                        // example stored 1.4 against 2.0 on disk. The old default is renamed from
                        // name + '_' + stored version, such as 'Summary_1.4', with all stored
                        // names passed to the generator.
                        oldDefaultReportTemplate.Name =
                            NewCollectionNameAlgoritm.GenerateNewName(oldDefaultReportTemplate.Name + "_" + oldDefaultReportTemplate.Version,
                                allReportNames, false);
                        // The renamed default becomes a user template that keeps the file links,
                        // and a fresh default from disk takes its place. Both changes are saved
                        // together below.
                        ToReportTemplatePreserveRelations(idGenerator, oldDefaultReportTemplate, ctx);
                        CreateDefaultReportTemplate(idGenerator, diskDefaultReportTemplate, ctx);


                    }
                    // Если минорная версия новее, т.е. пополнение шаблона неинтересным нам контентом в тексте
                    // - overwrite template body (we apply these templates each time fdPlus starts)
                    else if (oldVersion.Minor < diskVersion.Minor)
                    {
                        // Same locale and major version with a newer minor on disk, for example
                        // 2.1 stored against 2.3 on disk: only name, locale, version and body are
                        // rewritten in place. An equal or older disk minor, such as 2.3 stored
                        // against 2.1 on disk, reaches the continue and nothing is saved.
                        OverwriteDefaultReportTemplateDontTouchRelations(oldDefaultReportTemplate, diskDefaultReportTemplate);
                    }
                    else
                        continue; // no changes, next report, no save
                    ctx.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Clash default and user report templates with the same name
        /// - rename user report template
        /// - and replace default report template
        /// </summary>
        void HandleIntersectionOfNewDefaultReportTemplatesAndOldReportTemplates()
        {
            string[] allExistedReportTemplatesNames;
            string[] intersection;
            IdGenerator idGenerator;
            List<string> allReportNames;

            using (var ctx = new OxDataContext())
            {
                allExistedReportTemplatesNames = ctx.ReportTemplates.Select(x => x.Name).ToArray();

                // Disk names that clash with user template names, ignoring case.
                intersection = _diskDefaultReportTemplates.Select(x => x.Name)
                    .Intersect(allExistedReportTemplatesNames, StringComparer.InvariantCultureIgnoreCase).ToArray();

                if (intersection.Length == 0)
                    return;

                idGenerator = new IdGenerator(ctx.DefaultReportTemplates.Select(x => x.Id));
                // All user and default names are passed to the renaming below.
                allReportNames =
                    new List<string>(allExistedReportTemplatesNames.Concat(ctx.DefaultReportTemplates.Select(x => x.Name)));
            }

            
            foreach (var reportName in intersection)
            {
                using (var ctx = new OxDataContext())
                {
                    var oldReportTemplate = ctx.ReportTemplates.Include(x => x.Body)
                        .Include(x => x.ReportFiles)
                        .Single(x => x.Name.Equals(reportName, StringComparison.InvariantCultureIgnoreCase));
                    var diskDefaultReportTemplate = _diskDefaultReportTemplates.Single(x =>
                        x.Name.Equals(reportName, StringComparison.InvariantCultureIgnoreCase));

                    // Version and locale come from the user template's own body: element 0 is the
                    // version and element 1 the locale. '1.0' and 'en' are used when either is
                    // empty. So a body without a version counts as 1.0 and differs in major from a
                    // disk template at 2.x.
                    var parsedVersionAndLocale =
                        DefaultReportTemplatesReader.ReadVersionAndLocale(oldReportTemplate.Body.UnzippedData);
                    var oldVersionString = String.IsNullOrEmpty(parsedVersionAndLocale[0]) ? "1.0" : parsedVersionAndLocale[0];
                    var oldLocaleString = String.IsNullOrEmpty(parsedVersionAndLocale[1]) ? "en" : parsedVersionAndLocale[1];


                    var oldVersion = new Version(oldVersionString);
                    var diskVersion = new Version(diskDefaultReportTemplate.Version);

                    // The same locale, minior/major - variants
                    // Если локаль другая, т.е. пользователь переключил компонент ещё в v1 (когда развевали в беты)
                    // или мажорная версия другая v1 на v2.
                    // - rename user report template with old version + _ + version
                    if (!diskDefaultReportTemplate.Locale.Equals(oldLocaleString, StringComparison.InvariantCultureIgnoreCase)
                        || oldVersion.Major != diskVersion.Major)
                    {
                        // On a locale or major mismatch, the user template is kept under a new
                        // name built from name + '_' + version, such as 'Summary_1.0'. The disk
                        // template is then added as a new default beside it.
                        oldReportTemplate.Name =
                            NewCollectionNameAlgoritm.GenerateNewName(oldReportTemplate.Name + "_" + oldVersionString,
                                allReportNames, true);
                        CreateDefaultReportTemplate(idGenerator, diskDefaultReportTemplate, ctx);
                    }
                    // Глупый пользователь, уже переделал старый шаблон под себя, поэтому просто запихиваем новый
                    else
                    {
                        // Same locale and major version, whatever the minors: the user template is
                        // replaced by a new default from disk, which takes over its file links.
                        ToDefaultReportTemplatePreserveRelations(idGenerator, oldReportTemplate, diskDefaultReportTemplate, ctx);
                    }

                    ctx.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Turns a default template into a user template in the given context, without saving. The
        /// default's id is freed in the generator first. The user template gets a new Guid and the
        /// id of the single account row; Single throws unless there is exactly one account. Files
        /// that pointed at the default are moved to the new template.
        /// </summary>
        static void ToReportTemplatePreserveRelations(IdGenerator idGenerator, DefaultReportTemplate defaultReportTemplate,
            OxDataContext ctx)
        {
            // перераспределение id
            idGenerator.Free(defaultReportTemplate.Id);

            //First, create a new entity
            var newReportTemplateBody = new ReportTemplateBody
            {
                Data = defaultReportTemplate.Body.Data
            };

            var newReportTemplate = new ReportTemplate
            {
                Id = Guid.NewGuid(),
                AccountId = ctx.Accounts.Select(x => x.Id).Single(),
                Body = newReportTemplateBody,
                Name = defaultReportTemplate.Name,
                TemplateType = defaultReportTemplate.TemplateType
            };

            // Оба в one-to-one, поэтому оба в ключ
            newReportTemplateBody.Id = newReportTemplate.Id;
            newReportTemplateBody.Template = newReportTemplate;


            // Связи со всеми файлами
            newReportTemplate.ReportFiles = new List<File>(defaultReportTemplate.ReportFiles);
            // Each linked file drops the default and gets a Reports list holding only the new
            // template.
            foreach (var file in defaultReportTemplate.ReportFiles)
            {
                file.DefaultReports.Remove(defaultReportTemplate);
                file.Reports = new List<ReportTemplate> { newReportTemplate };
            }
            // Clearing this side leaves the default with no file links before it is removed.
            defaultReportTemplate.ReportFiles.Clear();

            //Second, remove old default template
            ctx.DefaultReportTemplates.Remove(defaultReportTemplate);

            //Third, add new template
            ctx.ReportTemplates.Add(newReportTemplate);
        }

        /// <summary>
        /// Rewrites the default template's name, locale, version and body from the disk template;
        /// its id and file links stay. The caller loads Body with Include before calling this.
        /// </summary>
        static void OverwriteDefaultReportTemplateDontTouchRelations(DefaultReportTemplate defaultReportTemplate,
            ReportTemplateOnDisk diskDefaultReportTemplate)
        {
            defaultReportTemplate.Name = diskDefaultReportTemplate.Name;
            defaultReportTemplate.Locale = diskDefaultReportTemplate.Locale;
            defaultReportTemplate.Version = diskDefaultReportTemplate.Version;
            defaultReportTemplate.Body.UnzippedData = diskDefaultReportTemplate.Body;
        }

        /// <summary>
        /// Replaces a user template with a new default built from disk, in the given context,
        /// without saving. CreateDefaultReportTemplate has already added the new default to the
        /// context. Each file that pointed at the user template drops it and gets a DefaultReports
        /// list holding only the new default; then the user template is removed.
        /// </summary>
        static void ToDefaultReportTemplatePreserveRelations(IdGenerator idGenerator, ReportTemplate reportTemplate,
            ReportTemplateOnDisk diskDefaultReportTemplate, OxDataContext ctx)
        {
            // new default template
            var newDefaultReportTemplate = CreateDefaultReportTemplate(idGenerator, diskDefaultReportTemplate, ctx);

            // old user report template - optionally - relations
            newDefaultReportTemplate.ReportFiles = new List<File>(reportTemplate.ReportFiles);
            foreach (var file in reportTemplate.ReportFiles)
            {
                file.Reports.Remove(reportTemplate);
                file.DefaultReports = new List<DefaultReportTemplate> { newDefaultReportTemplate };
            }
            reportTemplate.ReportFiles.Clear();

            // remove old user report template
            ctx.ReportTemplates.Remove(reportTemplate);
        }

        /// <summary>
        /// Builds a default template and its body from a disk template and adds them to the
        /// context; the caller saves. The id comes from the shared generator, and the body reuses
        /// that id as its one-to-one key. TemplateType is the report type that
        /// ReportGenerator.GetReportInfo reads from the disk body, cast to byte.
        /// </summary>
        static DefaultReportTemplate CreateDefaultReportTemplate(IdGenerator idGenerator, ReportTemplateOnDisk diskDefaultReportTemplate,
            OxDataContext ctx)
        {
            var newDefaultReportTemplate = new DefaultReportTemplate
            {
                Id = idGenerator.Next(),
                Name = diskDefaultReportTemplate.Name,
                Version = diskDefaultReportTemplate.Version,
                Locale = diskDefaultReportTemplate.Locale,
                TemplateType = (byte) ReportGenerator.GetReportInfo(diskDefaultReportTemplate.Body).ReportType
            };
            var newDefaultReportTemplateBody = new DefaultReportTemplateBody
            {
                Id = newDefaultReportTemplate.Id,
                Template = newDefaultReportTemplate,
                UnzippedData = diskDefaultReportTemplate.Body
            };
            newDefaultReportTemplate.Body = newDefaultReportTemplateBody;

            ctx.DefaultReportTemplates.Add(newDefaultReportTemplate);

            return newDefaultReportTemplate;
        }
    }
}
