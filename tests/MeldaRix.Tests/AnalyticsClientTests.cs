/*
 * Checks the wire format of GoogleAnalyticsClient against a LocalListener. Each test points the
 * client's endpoint at the listener's URL and sends a hit. It then takes the recorded request body
 * with NextBody and parses it as a URL-encoded form. The second test checks that a client with
 * IsEnabled false leaves the listener's Bodies empty.
 */
using System.Collections.Specialized;
using System.Web;
using JalvaRa.Analytics;
using Xunit;

namespace MeldaRix.Tests
{
    public class AnalyticsClientTests
    {
        /// <summary>
        /// HttpUtility.ParseQueryString turns a body such as "t=event&amp;ec=Rule" into fields read
        /// by name, and a field that is absent reads as null.
        /// </summary>
        private static NameValueCollection Form(string body) => HttpUtility.ParseQueryString(body);

        [Fact]
        public void ScreenAndEventHitsPostTheirFormFieldsToTheEndpoint()
        {
            using (var listener = new LocalListener())
            {
                var client = new GoogleAnalyticsClient("UA-1-1", "UMT", "1.2.3", "client-42", endpoint: listener.Url);
                // The dimension is set once on the client, and it is expected as field cd2 on the
                // screen hit sent after it.
                client.SetCustomDimension(2, "dim");

                client.Send(new ScreenHit("Dashboard"));
                var screen = Form(listener.NextBody());
                Assert.Equal("appview", screen["t"]);
                Assert.Equal("Dashboard", screen["cd"]);
                Assert.Equal("UA-1-1", screen["tid"]);
                Assert.Equal("client-42", screen["cid"]);
                Assert.Equal("UMT", screen["an"]);
                Assert.Equal("1.2.3", screen["av"]);
                Assert.Equal("dim", screen["cd2"]);

                client.Send(new EventHit("Rule", "Commit") { Label = "rules", Value = 3 });
                var ev = Form(listener.NextBody());
                Assert.Equal("event", ev["t"]);
                Assert.Equal("Rule", ev["ec"]);
                Assert.Equal("Commit", ev["ea"]);
                Assert.Equal("rules", ev["el"]);
                // The numeric Value 3 arrives in the form as the text "3".
                Assert.Equal("3", ev["ev"]);
            }
        }

        [Fact]
        public void DisabledClientSendsNothing()
        {
            using (var listener = new LocalListener())
            {
                var client = new GoogleAnalyticsClient("UA-1-1", "UMT", "1", "c", endpoint: listener.Url) { IsEnabled = false };
                client.Send(new ScreenHit("Dashboard"));
                Assert.Empty(listener.Bodies);
            }
        }
    }
}
