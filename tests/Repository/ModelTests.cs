/*
 * Checks model helpers without a server. It covers a stream that reads supplied streams one after
 * another, JSON round trips of configurations and measurement values, the expiry rule of URL
 * favorites and row access on table responses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Keysight.KS6800A;
using Keysight.N8844A;
using Keysight.N8844A.Internal;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Repository
{
    public class ModelTests
    {
        [Fact]
        public void MultiStreamReadsEachStreamInTurn()
        {
            var disposed = new List<string>();
            // Each supplier builds a fresh stream over its text and logs that text on disposal, so
            // the disposal order can be checked.
            Func<Stream> supplier(string text) => () => new TrackedStream(Encoding.ASCII.GetBytes(text), () => disposed.Add(text));
            using var stream = new MultiStream(new List<Func<Stream>> { supplier("ab"), supplier(""), supplier("cde") });

            Assert.Equal("abcde", new StreamReader(stream).ReadToEnd());
            // Checked while the outer stream is still open: each inner stream, the empty one too,
            // is disposed once read to its end, in supply order.
            Assert.Equal(new[] { "ab", "", "cde" }, disposed);
        }

        private sealed class TrackedStream : MemoryStream
        {
            private readonly Action _onDispose;

            public TrackedStream(byte[] data, Action onDispose) : base(data)
            {
                _onDispose = onDispose;
            }

            protected override void Dispose(bool disposing)
            {
                _onDispose();
                base.Dispose(disposing);
            }
        }

        [Fact]
        public void ValuesAndConfigurationsRoundTripThroughJson()
        {
            var definition = new MeasurementDefinition();
            definition.SetConfiguration(new Keysight.N8844A.ScalarConfiguration { LowerLimit = 1, Units = "V" });
            // Only the fields that were set appear, in camel case; the unset upper limit is left
            // out and reads back as null.
            Assert.Equal(new JObject { ["lowerLimit"] = 1.0, ["units"] = "V" }, definition.Configuration, JToken.EqualityComparer);
            Assert.Null(definition.GetConfiguration<Keysight.N8844A.ScalarConfiguration>().UpperLimit);

            var measurement = new MeasurementWithId { Value = new ScalarMeasurement { Value = 2.5 }.ToJObject() };
            Assert.Equal(2.5, measurement.GetValue<ScalarMeasurement>().Value);
            var eye = EyeMeasurement.FromJObject(new EyeMeasurement { Width = 2, Height = 1, Histogram = new List<byte> { 3, 4 } }.ToJObject());
            Assert.Equal(new byte[] { 3, 4 }, eye.Histogram);
            Assert.Equal(1.5, DoubleFieldValue.FromJToken(new DoubleFieldValue(1.5).ToJToken()).ToJToken().Value<double>());
            // Relaxed JSON with unquoted keys; negative and fractional bounds keep their values.
            var bounds = GlobalEyeSummary.FromJObject(JObject.Parse("{width: 2, height: 1, xMin: -0.25, yMin: -1.5, xRange: 0.5, yRange: 3.25}"));
            Assert.Equal((-0.25, -1.5, 0.5, 3.25), (bounds.XMin, bounds.YMin, bounds.XRange, bounds.YRange));
        }

        [Fact]
        public void UrlFavoriteExpiresBeforeTheGivenTimeOrWithoutATimeStamp()
        {
            var now = DateTime.UtcNow;
            // A time stamp before the given time is expired, one after it is not, and a favorite
            // with no time stamp is always expired.
            Assert.True(new UrlFavorites { TimeStamp = now.AddDays(-2) }.IsExpired(now.AddDays(-1)));
            Assert.False(new UrlFavorites { TimeStamp = now }.IsExpired(now.AddDays(-1)));
            Assert.True(new UrlFavorites().IsExpired(now));
        }

        [Fact]
        public void TableResponseRowsAreTheValueArrays()
        {
            var table = new TableResponse { Values = JArray.Parse("[[1, \"a\"], [2, \"b\"]]") };
            // Each row wraps one inner array of Values, so cell 1 is its second element.
            Assert.Equal(new[] { "a", "b" }, table.Rows.Select(r => r.Cells[1].Value<string>()));
        }
    }
}
