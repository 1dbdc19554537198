using System;
using GARTARO.ResharperAnnotations;


namespace ALLATO.Framework.UserAnalytics
{
    /// <summary>
    /// Gathers Int64 samples and reports their min, max, mean and deviations as separate feature
    /// values, either automatically after a set count or on Flush.
    /// </summary>
    public class UserAnalyticsValueCollector
    {
        #region Statistics Type

        /// <summary>
        /// Flags to select which values to collect with
        /// <see cref="UserAnalyticsValueCollector"/>
        /// </summary>
        [Flags]
        public enum StatisticsType
        {
            /// <summary>
            /// No statistics values
            /// </summary>
            None = 0,

            /// <summary>
            /// Calculates the minimum value
            /// </summary>
            MinimumValue = 1 << 0,

            /// <summary>
            /// Calculates the maximum value
            /// </summary>
            MaximumValue = 1 << 1,

            /// <summary>
            /// Calculates the mean
            /// </summary>
            Mean = 1 << 2,

            /// <summary>
            /// Counts the frequency of reported values
            /// </summary>
            SamplesCount = 1 << 3,

            /// <summary>
            /// Calculates the standard deviation
            /// </summary>
            StandardDeviation = 1 << 4,

            /// <summary>
            /// Calculates the standard deviation of the mean values
            /// </summary>
            StandardDeviationOfMean = 1 << 5
        }

        #endregion


        #region Scale Factor

        /// <summary>
        /// Scale factor of value
        /// </summary>
        /// <remarks>The reason this is not done through an ordinary double is that it
        /// would be inefficient in calculations or at least result in a non-suitable
        /// guaranty that no rounding errors would be brought to the final result.</remarks>
        public enum ScaleFactor : uint
        {
            /// <summary>
            /// These values divide incoming samples before the running mean and variance are worked
            /// out, and the results are multiplied back afterwards, so reported figures stay in the
            /// caller's units.
            /// </summary>
            None  = 1,
            Deci  = 10,
            Centi = 100,
            Milli = 1000,
            Micro = 1000000,
            Nano  = 1000000000
        }

        #endregion


        #region Private Struct Statistics

        /// <summary>
        /// Internal struct used as an efficient utility for calculating means, standard deviations
        /// etc of large data sets
        /// </summary>
        private struct Statistics
        {
            #region Public Members

            /// <summary>
            /// Instantiate a bag of statistics with scale as given.
            /// </summary>
            /// <param name="argScale">Scale of the values to work with (see <see cref="UserAnalyticsValueCollector.ScaleFactor"/>).</param>
            /// <exception cref="ArgumentOutOfRangeException">Parameter <paramref name="argScale"/>
            /// not <see cref="ScaleFactor"/></exception>
            public Statistics(UInt32 argScale)
            {
                // A default struct has a scale of 0, which this rejects; IsValid relies on that to
                // spot a default instance.
                if (argScale < 1)
                    throw new ArgumentOutOfRangeException();

                m_scale = argScale;

                m_dataPointsCount = 0;
                m_max = Int64.MinValue;
                m_min = Int64.MaxValue;
                m_mean = 0.0;
                m_variance = 0.0;
            }


            /// <summary>
            /// Add the data point <paramref name="argValue"/> in the given
            /// scale to the internal data.
            /// </summary>
            /// <param name="argValue">Value to add</param>
            public void AddDataPoint(Int64 argValue)
            {
                // Convert to double in the set scale (divide by the scale factor)
                double convertedValue = (double)argValue / m_scale;

                // Count this data point
                int k = m_dataPointsCount + 1;

                // Calculate delta mean
                double k1 = (double)1 / (double)k;

                // Update the internal fields using information about the
                // new number of data points in the data set (k)
                double meanNew = m_mean + k1 * (convertedValue - m_mean);
                // This is Welford's running update, giving the population variance (divided by n)
                // without storing samples. For 2 then 4: the mean goes 2 then 3, and the variance
                // goes 0 then 1.
                double varianceNew = k1 * ((m_dataPointsCount * m_variance) + (convertedValue - m_mean) * (convertedValue - meanNew));

                // Commit new values
                m_dataPointsCount = k;
                // The mean and variance are committed together, after both have been computed from
                // the old mean.
                m_mean = meanNew;
                m_variance = varianceNew;

                // Update min and max
                m_min = Math.Min(argValue, m_min);
                // Min and max keep the raw unscaled value, unlike the mean and variance.
                m_max = Math.Max(argValue, m_max);
            }


            /// <summary>
            /// Gets if the <see cref="Statistics"/> object is instantiated properly
            /// and can be used for <see cref="AddDataPoint"/>.
            /// </summary>
            public bool IsValid
            {
                // This is only false for a default-constructed struct, because the constructor
                // rejects a scale of 0.
                get { return m_scale != 0; }
            }


            /// <summary>
            /// The minimum value in set
            /// </summary>
            public Int64 Min
            {
                // This is Int64.MaxValue while the set is empty.
                get { return m_min; }
            }


            /// <summary>
            /// The maximum value in set
            /// </summary>
            public Int64 Max
            {
                // This is Int64.MinValue while the set is empty.
                get { return m_max; }
            }

            
            /// <summary>
            /// Mean value of entire data set
            /// </summary>
            public double Mean
            {
                // Multiplying back by the scale undoes the division in AddDataPoint, so the mean
                // is in the caller's units.
                get { return m_mean * m_scale; }
            }


            /// <summary>
            /// Number of values added to this set
            /// </summary>
            public int DataPoints
            {
                get { return m_dataPointsCount; }
            }


            /// <summary>
            /// Standard deviation of entire set (using the data points as
            /// basis and not mean values)
            /// </summary>
            public double StandardDeviation
            {
                get
                {
                    // The deviation is scaled back the same way as the mean.
                    return Math.Sqrt(m_variance) * m_scale;
                }
            }


            /// <summary>
            /// Standard deviation of mean values only (not all datapoints)
            /// </summary>
            public double StandardDeviationOfMean
            {
                get
                {
                    // This guard avoids dividing by zero when the set is empty.
                    if (DataPoints == 0)
                        return 0.0;

                    return StandardDeviation / Math.Sqrt(DataPoints);
                }
            }


            /// <summary>
            /// Resets all variables to zero
            /// </summary>
            public void Zero()
            {
                // The scale is left as it is, so the instance stays valid after zeroing.
                m_dataPointsCount = 0;
                m_max = Int64.MinValue;
                m_min = Int64.MaxValue;
                m_mean = 0.0;
                m_variance = 0.0;
            }

            #endregion


            #region Private Members

            /// <summary>
            /// Holds the number of data points currently known
            /// </summary>
            private int m_dataPointsCount;


            /// <summary>
            /// Holds the current maximum value
            /// </summary>
            private Int64 m_max;


            /// <summary>
            /// Holds the current mean value
            /// </summary>
            private double m_mean;


            /// <summary>
            /// Holds the current minimum value
            /// </summary>
            private Int64 m_min;


            /// <summary>
            /// Holds the current variance
            /// </summary>
            private double m_variance;


            /// <summary>
            /// Hold the scale used by this instance of the statistics
            /// managing data set.
            /// </summary>
            private readonly UInt32 m_scale;
            
            #endregion
        }

        #endregion


        #region Private Members

        /// <summary>
        /// Hold the feature group to report analytics in
        /// </summary>
        private readonly UserAnalyticsMonitor.FeatureGroup m_featureGroup;


        /// <summary>
        /// Synchronization object
        /// </summary>
        [NotNull]
        private readonly object m_synchronizationLock = new object();


        /// <summary>
        /// Number of data points to collect before initiating an auto-flush
        /// </summary>
        private readonly int m_autoFlushDataPointsTrigger;


        /// <summary>
        /// Minimum number of data points to collect before allowing a forced flush
        /// </summary>
        private readonly int m_minimumFlushSize;


        /// <summary>
        /// Object performing the actual statistics calculations at run time
        /// </summary>
        private Statistics m_statisticsCalc;


        /// <summary>
        /// A null name means this figure is never reported; the same applies to the fields below.
        /// </summary>
        [CanBeNull]
        private readonly String m_featureNameMin;


        [CanBeNull]
        private readonly String m_featureNameMax;


        [CanBeNull]
        private readonly String m_featureNameMean;


        [CanBeNull]
        private readonly String m_featureNameSamplesCount;


        [CanBeNull]
        private readonly String m_featureNameStandardDeviation;


        [CanBeNull]
        private readonly String m_featureNameStandardDeviationOfMean;

        #endregion


        #region Public Methods

        /// <summary>
        /// Throws if the auto-flush count is below the minimum flush size. A negative minimum is
        /// treated as 0. The default Int32.MaxValue in effect turns off auto-flush.
        /// </summary>
        public UserAnalyticsValueCollector(UserAnalyticsMonitor.FeatureGroup argFeatureGroup, StatisticsType argStatisticsToCollect,
                                           String argFeatureName, int argMinimumFlushSize, ScaleFactor argScaleFactor,
                                           int argAutoFlushDataPointsCount = Int32.MaxValue, String argNameOverrideMin = null,
                                           String argNameOverrideMax = null, String argNameOverrideMean = null,
                                           String argNameOverrideSamplesCount = null, String argNameOverrideStandardDeviation = null,
                                           String argNameOverrideStandardDeviationOfMean = null)
        {
            // Sanity
            if (argAutoFlushDataPointsCount < argMinimumFlushSize)
                throw new ArgumentOutOfRangeException("argAutoFlushDataPointsCount", "The auto flush data point must be greater or equal to minimum flush size");

            m_featureGroup = argFeatureGroup;
            // Clamping only happens after the sanity check, so a negative minimum still passes
            // that check.
            m_minimumFlushSize = Math.Max(0, argMinimumFlushSize);
            m_autoFlushDataPointsTrigger = argAutoFlushDataPointsCount;
            // A scale cast from outside the enum that becomes 0 throws from Statistics.
            m_statisticsCalc = new Statistics((uint)argScaleFactor);

            // Only collect what is wished - a feature name left null
            // means that value is not reported
            if (argStatisticsToCollect == StatisticsType.None)
                return;

            // A blank override falls back to the feature name plus a suffix, for example "Load"
            // becomes "Load.Min".
            if ((argStatisticsToCollect & StatisticsType.MinimumValue) == StatisticsType.MinimumValue)
                m_featureNameMin = string.IsNullOrWhiteSpace(argNameOverrideMin) ? argFeatureName + ".Min" : argNameOverrideMin;

            if ((argStatisticsToCollect & StatisticsType.MaximumValue) == StatisticsType.MaximumValue)
                m_featureNameMax = string.IsNullOrWhiteSpace(argNameOverrideMax) ? argFeatureName + ".Max" : argNameOverrideMax;

            if ((argStatisticsToCollect & StatisticsType.Mean) == StatisticsType.Mean)
                m_featureNameMean = string.IsNullOrWhiteSpace(argNameOverrideMean) ? argFeatureName + ".Mean" : argNameOverrideMean;

            if ((argStatisticsToCollect & StatisticsType.StandardDeviation) == StatisticsType.StandardDeviation)
                m_featureNameStandardDeviation = string.IsNullOrWhiteSpace(argNameOverrideStandardDeviation) ? argFeatureName + ".StdDeviation" : argNameOverrideStandardDeviation;

            if ((argStatisticsToCollect & StatisticsType.StandardDeviationOfMean) == StatisticsType.StandardDeviationOfMean)
                m_featureNameStandardDeviationOfMean = string.IsNullOrWhiteSpace(argNameOverrideStandardDeviationOfMean) ? argFeatureName + ".StdDeviationOfMean" : argNameOverrideStandardDeviationOfMean;

            if ((argStatisticsToCollect & StatisticsType.SamplesCount) == StatisticsType.SamplesCount)
                m_featureNameSamplesCount = string.IsNullOrWhiteSpace(argNameOverrideSamplesCount) ? argFeatureName + ".SamplesCount" : argNameOverrideSamplesCount;
        }


        /// <summary>
        /// Adds a datapoint to internal list of datapoints and if list size above
        /// set threshold, flushes automatically
        /// </summary>
        /// <remarks>Thread safe</remarks>
        /// <param name="argValue">Datapoint to add</param>
        /// <param name="argMonitor">Monitor to flush to - Manager must select correct instance itself. This
        /// avoids the dependency to <see cref="UserAnalyticsValueCollector"/>.</param>
        public void LogValue(Int64 argValue, IUserAnalyticsMonitor argMonitor)
        {
            // The snapshot is a copy of the struct, so sending it is unaffected by later calls to
            // LogValue.
            Statistics autoFlushStatisticsSnapshot;

            // Auto-flush fires only when the count is exactly equal to the trigger; the count then
            // starts again from zero.
            lock (m_synchronizationLock)
            {
                // AddDataPoint datapoint
                m_statisticsCalc.AddDataPoint(argValue);

                // Check if its time to flush
                if (m_statisticsCalc.DataPoints != m_autoFlushDataPointsTrigger)
                    return;

                // This was our last datapoint, take the snapshot and reset for next round
                autoFlushStatisticsSnapshot = m_statisticsCalc;
                // Zeroing happens inside the lock, so no data point can fall between taking the
                // snapshot and the reset.
                m_statisticsCalc.Zero();
            }

            // Need to flush out of lock context - will cause a GUI crash if not.
            // Can only flush if there is anything to send to... will not crash, but
            // will loose data if not and might cause confusion.
            if (argMonitor != null)
                SendData(ref autoFlushStatisticsSnapshot, argMonitor);
        }


        /// <summary>
        /// Flushes data to Value, but only if minimum flush size has
        /// been reached or exceeded
        /// </summary>
        /// <remarks>Thread safe</remarks>
        /// <param name="argMonitor">Monitor to flush to - Manager must select correct instance itself. This
        /// avoids the dependency to <see cref="UserAnalyticsValueCollector"/>.</param>
        public void Flush(IUserAnalyticsMonitor argMonitor)
        {
            // The snapshot is a struct copy taken under the lock and sent after the lock is
            // released.
            Statistics flushStatisticsSnapshot;

            lock (m_synchronizationLock)
            {
                // Check if we have a flushable snapshot
                if (m_statisticsCalc.DataPoints < m_minimumFlushSize)
                    return;

                // Set snapshot
                flushStatisticsSnapshot = m_statisticsCalc;

                // Zero internal stored values
                m_statisticsCalc.Zero();
            }

            // Need to flush out of lock context - will cause a GUI crash if not.
            // Can only flush if there is anything to send to... will not crash, but
            // will loose data if not and might cause confusion.
            if (argMonitor != null)
                SendData(ref flushStatisticsSnapshot, argMonitor);
        }

        /// <summary>
        /// Resets all values to their uninitialized state
        /// </summary>
        public void Zero()
        {
            // Anything gathered since the last flush is discarded without being sent.
            lock (m_synchronizationLock)
            {
                m_statisticsCalc.Zero();
            }
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Send the evaluated values to the monitor
        /// </summary>
        /// <param name="argValues">Values to send</param>
        /// <param name="argMonitor">Monitor to flush to - Manager must select correct instance itself. This
        /// avoids the dependency to <see cref="UserAnalyticsValueCollector"/>.</param>
        private void SendData(ref Statistics argValues, [NotNull] IUserAnalyticsMonitor argMonitor)
        {
            // The count is checked before IsValid; with a minimum flush size of 0, an empty set
            // gets here and only the mean and sample count are sent.
            if (argValues.DataPoints < 0)
            {
                Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.Performance, "ERROR : Data points of value {0} detected in {1}", argValues.DataPoints, m_featureGroup);
                return;
            }

            if (argValues.IsValid == false)
            {
                Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.Performance, "ERROR : Invalid data set found in {0}", m_featureGroup);
                return;
            }

            // Do as much as we can independently of the amount of data points
            if (m_featureNameMean != null)
                argMonitor.TrackFeatureValue(m_featureGroup, m_featureNameMean, (Int64)Math.Round((double)argValues.Mean));

            // The mean and sample count are still sent for an empty set, where they report 0.
            if (m_featureNameSamplesCount != null)
                argMonitor.TrackFeatureValue(m_featureGroup, m_featureNameSamplesCount, argValues.DataPoints);

            // Can't do more if no data at all
            if (argValues.DataPoints <= 0)
                return;

            // Min and max are only meaningful when there is data, because an empty set holds the
            // sentinel values.
            if (m_featureNameMin != null)
                argMonitor.TrackFeatureValue(m_featureGroup, m_featureNameMin, argValues.Min);

            if (m_featureNameMax != null)
                argMonitor.TrackFeatureValue(m_featureGroup, m_featureNameMax, argValues.Max);

            if (m_featureNameStandardDeviation != null)
                argMonitor.TrackFeatureValue(m_featureGroup, m_featureNameStandardDeviation, (Int64)Math.Round(argValues.StandardDeviation));

            if (m_featureNameStandardDeviationOfMean != null)
                argMonitor.TrackFeatureValue(m_featureGroup, m_featureNameStandardDeviationOfMean, (Int64)Math.Round(argValues.StandardDeviationOfMean));
        }

        #endregion
    }
}
