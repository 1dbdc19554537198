/*
 * Times an import with a stopwatch and reports three analytics values: the kind of import, the
 * number of images copied and the total time in minutes, rounded to two decimals. DoImport calls
 * Start before scanning and Stop after the import, and then calls TrackFeature.
 */
using System;
using System.Diagnostics;
using ALLATO.Core.ModelEntities;
using ALLATO.Framework.UserAnalytics;

namespace ALLATO.Core.Import.UserAnalytics
{
    public class ImportPerformanceUserAnalytics : IImportPerformanceUserAnalytics
    {
        private readonly Stopwatch m_stopwatch = new Stopwatch();

        public void Start()
        {
            m_stopwatch.Restart();
        }

        public void Stop()
        {
            m_stopwatch.Stop();
        }

        public void TrackFeature(ImportArgs argImportArgs, Statistics.ImportResults argImportResult)
        {
            string argValue;
            // A catalog with the reference marker counts as a referenced import, any other catalog
            // destination as an import inside the catalog, and any non-catalog document as a
            // session import.
            if (argImportArgs.Settings.GetDocument() is ICatalogDocument)
                argValue = argImportArgs.Settings.ToFolder == "MakeExternalCatalog:\\reference\\" ? "ImportReferencedImages" : "ImportInsideCatalog";
            else
                argValue = "ImportToSession";

            // For example, 90 seconds elapsed gives 1.5, which is reported as 1.5.
            double totalMinutes = m_stopwatch.Elapsed.TotalMinutes;

            UserAnalyticsMonitor.TrackFeature(global::ALLATO.Framework.UserAnalytics.UserAnalytics.GeneratePath("Document|Import", "Use"), argValue);
            UserAnalyticsMonitor.TrackFeature(global::ALLATO.Framework.UserAnalytics.UserAnalytics.GeneratePath("Document|Import", "File Count"), argImportResult.ImagesCopied);
            UserAnalyticsMonitor.TrackFeature(global::ALLATO.Framework.UserAnalytics.UserAnalytics.GeneratePath("Feature|Importer", "Performance|Total Import Time Minutes"), Math.Round(totalMinutes, 2));

        }
    }
}
