using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using Newtonsoft.Json;
using System;
using System.Reflection;

namespace IXVEVO.TouchpointAnalyticsClient.Service
{
    /// <summary>
    /// Prints each collected record as one line: its DataClassKey, a space, its JSON.
    /// </summary>
    public class ConsoleDataClassCollector : IDataClassCollector
    {
        public void Collect(DataClass dataClass)
        {
            var key = dataClass.GetType().GetCustomAttribute<DataClassKeyAttribute>()?.Key;
            Console.WriteLine($"{key} {JsonConvert.SerializeObject(dataClass)}");
        }
    }
}
