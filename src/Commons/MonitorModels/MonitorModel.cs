/*
 * Base of a monitor message: which kind of event, and when.
 */
using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.MonitorModels
{
    public class MonitorModel
    {
        public string EventType { get; set; }

        public DateTime EventTime { get; set; }
    }
}
