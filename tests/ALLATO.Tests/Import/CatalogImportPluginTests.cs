/*
 * Runs a whole catalog import. Another application's small catalog, two JPEGs and a tab-separated
 * list, is read by the ListExporter plugin and handed out as JSON document and item properties.
 * ImportHandler reads these into a newly created catalog document. Most collaborators are the real
 * host classes; the dialog controller, user log and activity manager are the minimal classes at
 * the end of the file. The test checks the counts, ratings, keywords and collection tree the
 * import produces, using m_folder and CreateDocument inherited from DocumentHost.
 */
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Core;
using ALLATO.Core.FileLocations;
using ALLATO.Core.Import.Plugins;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Framework;
using ALLATO.Framework.IO;
using ALLATO.PluginContracts;
using ALLATO.Tests.Document;
using GARTARO.ModelCoreWrapper;
using Newtonsoft.Json;
using Xunit;

namespace ALLATO.Tests.Import;

/// <summary>
/// Another application's catalog imported through its plugin, with the host's pieces handed in as
/// the window program hands them in; its dialogs and activity window are the plain stand-ins below.
/// </summary>
public class CatalogImportPluginTests : DocumentHost
{
    [Fact]
    public async Task AnotherApplicationsCatalogIsImportedThroughItsPlugin()
    {
        // The other application's catalog: its pictures, and a list of them (file, rating, keywords, album).
        string pictures = Directory.CreateDirectory(Path.Combine(m_folder, "Pictures")).FullName;
        // Two blank 40 by 30 bitmaps saved as JPEG give the import real image files to find.
        foreach (var name in new[] { "a.jpg", "b.jpg" })
            using (var bitmap = new Bitmap(40, 30)) bitmap.Save(Path.Combine(pictures, name), ImageFormat.Jpeg);
        string other = Path.Combine(m_folder, "Holidays.list");
        // The columns are separated by tabs: file, rating, comma-separated keywords, album. b.jpg
        // has no keywords and no album, so its last two fields are empty.
        File.WriteAllLines(other, new[] { "a.jpg\t4\tsea,sun\tbeach", "b.jpg\t2\t\t" });

        Directory.CreateDirectory(Path.Combine(m_folder, "Catalog"));
        // The catalog is created in its own subfolder, requested as the Catalog document type and
        // used through ICatalogDocument.
        var catalog = (ICatalogDocument)CreateDocument(Path.Combine(m_folder, "Catalog", "Catalog.cocatalogdb"), BriviVelDocumentType.Catalog);
        try
        {
            // Loading must succeed before anything is imported into the document.
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.LoadDocument());
            var log = new UserLog();
            var dialogs = new Dialogs(other);
            // No window, so no icon for the activity dialogs.
            var handler = new ImportHandler(new ImportJsonParser(), new ImageCatalogImporter(), new VariantPropertiesInjector(log),
                new CollectionsImportFactory(), new FileSystemFileChecker(ProgramFileSystem(), File.Exists),
                new ThumbnailHandlerFactory(new FileServices()), dialogs, new ActivityManager(), log, new FileUtilities(), null);

            // The path of the list file comes from the Dialogs object rather than a file picker,
            // and ListExporter is the plugin that reads it.
            ImportResult result = await handler.ImportAsync(new ListExporter(), catalog, new ImportSettings { Engine = CoProcessingEngine.current });

            // UserLog collects both errors and warnings, so either one fails the test.
            Assert.Empty(log.Errors);
            // Both lines import fully: 2 imported, none partial or failed, and 2 in the catalog.
            Assert.Equal((2, 0, 0, 2), (result.ImportedCount, result.PartialImportCount, result.FailedCount, result.CatalogTotal));
            // The summary passed to ShowSummary must carry the same imported count; if ShowSummary
            // was never called, Summary is null and the comparison fails.
            Assert.Equal(result.ImportedCount, dialogs.Summary?.ImportedCount);
            // Images are looked up by full path, and each must have exactly one variant.
            IVariant a = catalog.GetImage(Path.Combine(pictures, "a.jpg")).Variants.Single();
            IVariant b = catalog.GetImage(Path.Combine(pictures, "b.jpg")).Variants.Single();
            // Ratings 4 and 2 come straight from the second column of the list.
            Assert.Equal((4, 2), (a.Rating, b.Rating));
            Assert.Equal(new[] { "sea", "sun" }, a.Keywords);
            // Under a collection named for the catalog: its album, and the images in no album.
            var root = (IVirtualFolderCollection)catalog.Collections.Single(c => c.Name == "Holidays");
            // Each Single() also requires exactly one collection named beach and exactly one
            // other; a.jpg belongs only under beach.
            Assert.Equal(new[] { a }, root.Collections.Single(c => c.Name == "beach").GetAllImages().SelectMany(i => i.Variants));
            // b.jpg has no album, so it must be the only image in the other subcollection.
            Assert.Equal(new[] { b }, root.Collections.Single(c => c.Name != "beach").GetAllImages().SelectMany(i => i.Variants));
        }
        finally
        {
            // The finally block disposes the document even when an assertion fails.
            catalog.Dispose();
        }
    }

    /// <summary>
    /// Another application's exporter as its catalog import plugin: its catalog is a list of pictures (in the
    /// Pictures folder beside it), one a line as file, rating, keywords and album, handed out as the JSON the
    /// import reads.
    /// </summary>
    private sealed class ListExporter : ICatalogImportPlugin
    {
        /// <summary>
        /// The list path is kept for the catalog name and for finding the Pictures folder beside
        /// it.
        /// </summary>
        private string m_file;
        /// <summary>
        /// Each entry is one line split on tabs, so indexes 0 to 3 are file, rating, keywords and
        /// album.
        /// </summary>
        private string[][] m_items;
        public string CatalogImporterID => "List";
        public string HelpUri => null;
        public bool BeforeOpen() => true;
        /// <summary>
        /// Open reads the whole list at once. The property methods below rely on it having run, and
        /// after Close they find no items.
        /// </summary>
        public bool Open(string argCatalogFile)
        {
            m_file = argCatalogFile;
            m_items = File.ReadAllLines(argCatalogFile).Select(l => l.Split('\t')).ToArray();
            return true;
        }
        public void Close() => m_items = null;
        /// <summary>
        /// catalogName comes from the file name, so Holidays.list gives Holidays. allCollections
        /// lists each non-empty album once, as kind album, with its name also used as the
        /// identifier that items refer to.
        /// </summary>
        public string GetDocumentProperties() => JsonConvert.SerializeObject(new
        {
            catalogName = Path.GetFileNameWithoutExtension(m_file),
            mediaCount = m_items.Length,
            allCollections = m_items.Select(i => i[3]).Where(n => n != "").Distinct().Select(n => new { identifier = n, collectionName = n, kind = "album" }),
        });
        /// <summary>
        /// For the line for b.jpg this gives the path Pictures\b.jpg beside the list, rating 2,
        /// empty keywords and null collectionIDs. Keywords pass through as the raw comma-separated
        /// text, and int.Parse throws on a rating that is not a number.
        /// </summary>
        public string GetItemPropertiesAtIndex(int argIndex) => JsonConvert.SerializeObject(new
        {
            pathWindows = Path.Combine(Path.GetDirectoryName(m_file), "Pictures", m_items[argIndex][0]),
            rating = int.Parse(m_items[argIndex][1]),
            keywords = m_items[argIndex][2],
            collectionIDs = m_items[argIndex][3] == "" ? null : new[] { m_items[argIndex][3] },
        });
    }

    /// <summary>The host's import dialogs: the user picks the catalog file and confirms; the summary is kept.</summary>
    private sealed class Dialogs : IImportPluginDialogController
    {
        private readonly string m_catalogFile;
        public Dialogs(string argCatalogFile) => m_catalogFile = argCatalogFile;
        public ImportResult? Summary { get; private set; }
        /// <summary>
        /// Returning true lets the import go ahead without showing anything.
        /// </summary>
        public bool ShowPreImportInfo(string argCatalogPath, ImportedCatalogProperties argCatalogProps, string argHelpUri) => true;
        /// <summary>
        /// The summary is kept so the test can compare it with the returned result.
        /// </summary>
        public void ShowSummary(ImportResult argResult, string argFailedImportFile) => Summary = argResult;
        /// <summary>
        /// Always hands back the file given to the constructor and reports that one was picked.
        /// </summary>
        public bool TryGetCatalogPath(ICatalogImportPlugin argPlugin, out string argCatalogPath)
        {
            argCatalogPath = m_catalogFile;
            return true;
        }
    }

    /// <summary>The host's user log, without its window.</summary>
    private sealed class UserLog : IUserLog
    {
        public List<string> Errors { get; } = new List<string>();
        /// <summary>
        /// Errors and warnings are both added as description and details joined by a space, while
        /// info messages are dropped.
        /// </summary>
        public bool LogError(string argDescription, string argDetails, bool argSilent = false) { Errors.Add(argDescription + " " + argDetails); return true; }
        public bool LogInfo(string argDescription, string argDetails = null, bool argSilent = false) => true;
        public bool LogWarning(string argDescription, string argDetails, bool argSilent = false) { Errors.Add(argDescription + " " + argDetails); return true; }
    }

    /// <summary>The host's activity manager without its progress window: an activity keeps its state and progress.</summary>
    private sealed class ActivityManager : IActivityManager
    {
        private readonly List<IActivity> m_activities = new List<IActivity>();
        public IReadOnlyList<IActivity> Activities => m_activities;
        /// <summary>
        /// Delay, auto show, start, shutdown behaviour and the bitmap are ignored; each call gets a
        /// fresh Guid as its id.
        /// </summary>
        public IActivity CreateNewActivity(string argType, string[] argDisplayNames, long argTotalSteps, object argActivityBitmap, bool argCanCancel, bool argDocumentDependent = true,
            TimeSpan argDelayCreation = default, bool argAutoShow = true, bool argStart = true, bool argNotCancelledOnShutdown = false) =>
            CreateActivityWithCustomId(Guid.NewGuid().ToString(), argType, argDisplayNames, argTotalSteps, argActivityBitmap, argCanCancel);
        public IActivity CreateActivityWithCustomId(string argCustomId, string argType, string[] argDisplayNames, long argTotalSteps, object argActivityBitmap, bool argCanCancel,
            TimeSpan argDelayCreation = default, bool argAutoShow = true)
        {
            // State keeps the enum's default value until Start, Stop, Cancel or Reset sets it.
            var activity = new Activity { Id = argCustomId, DisplayNames = argDisplayNames, TotalSteps = argTotalSteps, CanCancel = argCanCancel };
            m_activities.Add(activity);
            return activity;
        }
        /// <summary>
        /// Cancelling only marks each listed activity as Cancelled.
        /// </summary>
        public void CancelAllActivities() => m_activities.ForEach(a => a.Cancel());
    }

    /// <summary>The host's activity without its progress window, as its activity list gives it.</summary>
    internal sealed class Activity : IActivity
    {
        public long TotalSteps { get; set; }
        public double CurrentStep { get; set; }
        /// <summary>
        /// IsDefined starts true, so a new activity is not indeterminate until SetProgress passes
        /// false.
        /// </summary>
        public bool IsDefined { get; private set; } = true;
        public bool IsCancelled => State == ActivityState.Cancelled;
        public bool NotCancelledOnShutdown => false;
        public bool InsertDetailsBelow { get; set; }
        public string Id { get; set; }
        public string[] DisplayNames { get; set; }
        /// <summary>
        /// Both events accept and drop handlers, so no subscriber is ever called.
        /// </summary>
        public event EventHandler<ActivityProgressStateEventArgs> NotifyActivityProgress { add { } remove { } }
        public event EventHandler<ActivityProgressStateEventArgs> ActivityStateChanged { add { } remove { } }
        public bool AutoShow { get; set; }
        /// <summary>
        /// Progress is CurrentStep / TotalSteps, so 5 of 20 gives 0.25. It is 0 when there are no
        /// steps, instead of the NaN or infinity that dividing by zero would give.
        /// </summary>
        public double Progress => TotalSteps == 0 ? 0 : CurrentStep / TotalSteps;
        public bool CanCancel { get; set; }
        public ActivityState State { get; private set; }
        public bool IsIndeterminate => !IsDefined;
        public void Start() => State = ActivityState.Running;
        public void Stop() => State = ActivityState.Stopped;
        public void Cancel() => State = ActivityState.Cancelled;
        /// <summary>
        /// Reset goes back to Created and zero steps but keeps TotalSteps, IsDefined and TimeLeft.
        /// </summary>
        public void Reset() => (State, CurrentStep) = (ActivityState.Created, 0);
        public void SetProgress(double argCurrentStep, long argTotalSteps, bool argIsDefined, TimeSpan argTimeleft) => (CurrentStep, TotalSteps, IsDefined, TimeLeft) = (argCurrentStep, argTotalSteps, argIsDefined, argTimeleft);
        /// <summary>
        /// The shorter overloads fill in the missing arguments from the current TimeLeft and
        /// IsDefined, so those keep their last values.
        /// </summary>
        public void SetProgress(double argCurrentStep, long argTotalSteps, bool argIsDefined) => SetProgress(argCurrentStep, argTotalSteps, argIsDefined, TimeLeft);
        public void SetProgress(double argCurrentStep, long argTotalSteps) => SetProgress(argCurrentStep, argTotalSteps, IsDefined);
        public string Detail { get; set; }
        public TimeSpan TimeLeft { get; set; }
        public bool AutoStop { get; set; }
        /// <summary>
        /// Replaces the whole array with a one-name array.
        /// </summary>
        public void ChangeDisplayName(string argDisplayName) => DisplayNames = new[] { argDisplayName };
        /// <summary>
        /// Replaces only the first name, in place; DisplayNames must be non-null and non-empty.
        /// </summary>
        public void ChangePrimaryDisplayName(string argDisplayName) => DisplayNames[0] = argDisplayName;
        public void ChangeIcon(object argIcon) { }
    }
}
