/*
 * Base of each record; Provider collects it only when its DateTime is newer.
 */
using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    public abstract class DataClass
    {
        public abstract DateTime DateTime { get; set; }

        public abstract string ClassVersion { get; }
    }
}
