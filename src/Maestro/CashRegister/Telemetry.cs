using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;

namespace Maestro.CashRegister
{
    /// <summary>
    /// The program's one Application Insights client; Main sets its key and context.
    /// </summary>
    public static class Telemetry
    {
        public static readonly TelemetryClient Instance = new TelemetryClient(TelemetryConfiguration.CreateDefault());
    }
}
