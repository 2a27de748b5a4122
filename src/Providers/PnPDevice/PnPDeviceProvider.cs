/*
 * Provider collection step for PnP devices. It enumerates current devices, reads the hot-plug
 * entries written by the monitor, and saves the enumeration as the new baseline. Both lists then
 * go to MergeAndCollectDataclasses with the state file and collector. Each read failure is logged
 * and leaves its list empty, so collection still proceeds.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.PnPDevice;
using log4net;
using System;
using System.Collections.Generic;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.PnPDevice
{
    public class PnPDeviceProvider : Commons.Provider
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(PnPDeviceProvider));

        public override string Name => PnPDeviceCommons.Name;

        public override Type DataClassType => typeof(PnPDeviceDataClass);

        public override WindowsEventCodes DefaultErrorCode => WindowsEventCodes.TP_ERRORCODE_EXTRACT_PNPDEVICE;

        public override void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector)
        {
            //get current data
            var now = new List<PnPDeviceDataClass>();
            try
            {
                // GetNowDataClass already catches WMI failures and returns an empty list; this
                // catch covers anything else it throws.
                now = PnPDeviceCommons.GetNowDataClass();
            }
            catch (Exception ex)
            {
                LOG.Warn("Cannot get existing devices : " + ex.Message);
            }

            //get all realtime entries                
            var rt = new List<PnPDeviceDataClass>();
            try
            {
                rt = PnPDeviceCommons.GetRealtimeDataClass();
                LOG.Info($"Collected [{rt.Count}] hot-plug entries");
            }
            catch (Exception ex)
            {
                LOG.Info("error collecting hot-plug entries : " + ex.Message);
            }

            LOG.Info($"hot-plug etries [{rt.Count}] + [{now.Count}] ");

            // Runs before the merge and updates the shared baseline and hash; an empty enumeration
            // leaves the previous baseline in place.
            PnPDeviceCommons.SaveBaseLine(now);
            MergeAndCollectDataclasses(now, rt, providerStateFile, dataClassCollector);
        }

        /// <summary>
        ///     Uses WMI to query for all connected PnPDevices on the system.
        /// </summary>
        /// 
        /// <returns>The result of executing the query.</returns>
        public virtual ProviderDataQuery GetWmiQueryResult()
        {
            return new ProviderDataQuery("SELECT * FROM Win32_PnPEntity");
        }
    }
}
