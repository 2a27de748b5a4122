/*
 * A record that carries a detection state, such as "detected" or "missing".
 */
namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects.DataClasses
{
    public interface IDetectable
    {
        string Detected { get; set; }
    }
}
