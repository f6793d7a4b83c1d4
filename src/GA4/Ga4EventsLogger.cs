/*
 * Collects usage events in memory and posts them as one JSON payload under the user id as
 * client_id. AddEvent only appends to the list; Send takes a copy, clears the list before posting
 * and builds the request address from the endpoint, the measurement id and the API secret, so each
 * queued event is posted at most once whether the post succeeds or fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using log4net;
using Newtonsoft.Json;

namespace Valrizo.T4I.Labs.GA4
{
    /// <summary>
    /// Queues usage events and sends them in one request to the GA4 measurement protocol.
    /// </summary>
    public class Ga4EventsLogger
    {
        /// <summary>
        /// Where the events go: T4I_GA4_ENDPOINT when set, else Google's collect address.
        /// </summary>
        private const string EndpointVariable = "T4I_GA4_ENDPOINT";
        private const string DefaultEndpoint = "https://www.google-analytics.com/mp/collect";

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string measurementId;
        private readonly string apiSecret;
        private readonly string userId;
        private readonly List<Ga4Event> events = new List<Ga4Event>();

        public Ga4EventsLogger(string measurementId, string apiSecret, string userId)
        {
            this.measurementId = measurementId;
            this.apiSecret = apiSecret;
            this.userId = userId;
        }

        public class Ga4Event
        {
            public Ga4Event(string eventName, string platformName, string platformVersion,
                string applicationName, string applicationVersion, int status)
            {
                EventName = eventName;
                PlatformName = platformName;
                PlatformVersion = platformVersion;
                ApplicationName = applicationName;
                ApplicationVersion = applicationVersion;
                Status = status;
            }

            public string EventName { get; }
            public string PlatformName { get; }
            public string PlatformVersion { get; }
            public string ApplicationName { get; }
            public string ApplicationVersion { get; }
            public int Status { get; }
        }

        public void AddEvent(Ga4Event ga4Event)
        {
            events.Add(ga4Event);
        }

        /// <summary>
        /// Posts the queued events and empties the queue. A failure is logged, not thrown, and the
        /// events it concerned are dropped.
        /// </summary>
        public void Send()
        {
            if (events.Count == 0)
            {
                return;
            }

            // The copy is what gets serialised and counted in the log message; the queue is
            // already empty while the post runs.
            var toSend = events.ToList();
            events.Clear();

            try
            {
                // Each event becomes an object with a name and a params object, for example an
                // event "X" with status 1 gives {"name":"X","params":{...,"status":1}}; the @ is
                // needed because params is a C# keyword.
                var body = JsonConvert.SerializeObject(new
                {
                    client_id = userId,
                    events = toSend.Select(e => new
                    {
                        name = e.EventName,
                        @params = new
                        {
                            platform_name = e.PlatformName,
                            platform_version = e.PlatformVersion,
                            application_name = e.ApplicationName,
                            application_version = e.ApplicationVersion,
                            status = e.Status
                        }
                    })
                });
                using (var client = new WebClient())
                {
                    // UploadString posts the body; a non-success HTTP status throws WebException,
                    // which the catch below logs.
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    client.UploadString(GetRequestUrl(), body);
                }
            }
            catch (Exception ex)
            {
                log.Error($"Sending {toSend.Count} GA4 event(s) failed.", ex);
            }
        }

        private string GetRequestUrl()
        {
            // The variable is read on every Send, so a change takes effect for the next batch; an
            // empty value counts as unset.
            var endpoint = Environment.GetEnvironmentVariable(EndpointVariable);
            if (string.IsNullOrEmpty(endpoint))
            {
                endpoint = DefaultEndpoint;
            }

            // Both values are percent-escaped so characters such as & or = cannot break the query;
            // a null id or secret makes EscapeDataString throw, which Send catches and logs.
            return $"{endpoint}?measurement_id={Uri.EscapeDataString(measurementId)}&api_secret={Uri.EscapeDataString(apiSecret)}";
        }
    }
}
