using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Commons
{
    public abstract class Provider
    {
        public abstract string Name { get; }

        public abstract Type DataClassType { get; }

        public abstract WindowsEventCodes DefaultErrorCode { get; }

        public abstract void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector);

        /// <summary>
        /// Hands the records newer than the last collection to the collector in time order, then
        /// saves the newest time collected, so nothing is collected twice.
        /// </summary>
        protected void MergeAndCollectDataclasses<T>(List<T> now, List<T> realtime, ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector) where T : DataClass
        {
            var records = realtime.Concat(now)
                .Where(d => d != null && d.DateTime > providerStateFile.LastCollected)
                .OrderBy(d => d)
                .ToList();
            if (records.Count == 0)
                return;

            records.ForEach(dataClassCollector.Collect);
            providerStateFile.LastCollected = records.Max(d => d.DateTime);
            providerStateFile.Save();
        }
    }
}
