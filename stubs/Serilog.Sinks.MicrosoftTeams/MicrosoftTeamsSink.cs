// Stand-in for the Serilog.Sinks.MicrosoftTeams package, which the NuGet registry here does not
// serve. It holds the one call SeriLogging makes, WriteTo.MicrosoftTeams(webhook URL, title), and
// posts each event to the webhook as a Teams message card.
using System.IO;
using System.Net;
using System.Text;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Json;

namespace Serilog
{
    public static class MicrosoftTeamsLoggerConfigurationExtensions
    {
        public static LoggerConfiguration MicrosoftTeams(this LoggerSinkConfiguration sinkConfiguration, string webHookUri, string title)
        {
            return sinkConfiguration.Sink(new MicrosoftTeamsSink(webHookUri, title));
        }
    }

    /// <summary>
    /// Posts synchronously, so a failed post throws out of Emit and Serilog hands it to SelfLog.
    /// </summary>
    class MicrosoftTeamsSink : ILogEventSink
    {
        readonly string webHookUri;
        readonly string title;

        public MicrosoftTeamsSink(string webHookUri, string title)
        {
            this.webHookUri = webHookUri;
            this.title = title;
        }

        public void Emit(LogEvent logEvent)
        {
            var card = new StringWriter();
            card.Write("{\"@type\":\"MessageCard\",\"@context\":\"https://schema.org/extensions\",\"title\":");
            JsonValueFormatter.WriteQuotedJsonString(title, card);
            card.Write(",\"text\":");
            JsonValueFormatter.WriteQuotedJsonString(logEvent.RenderMessage() + (logEvent.Exception == null ? "" : "\n\n" + logEvent.Exception), card);
            card.Write(",\"sections\":[{\"facts\":[");
            string separator = "";
            foreach (var property in logEvent.Properties)
            {
                card.Write(separator + "{\"name\":");
                JsonValueFormatter.WriteQuotedJsonString(property.Key, card);
                card.Write(",\"value\":");
                // "l" renders strings as they are, without quotes.
                JsonValueFormatter.WriteQuotedJsonString(property.Value.ToString("l", null), card);
                card.Write("}");
                separator = ",";
            }
            card.Write("]}]}");

            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                client.UploadString(webHookUri, card.ToString());
            }
        }
    }
}
