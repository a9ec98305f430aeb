/*
 * Feeds ReadData a hand-built multipart stream and checks which bodies reach the data callback and
 * what is sent to the log.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using AccessControl.S2.Events;
using Xunit;

namespace AccessControl.S2.Tests
{
    public class StreamEventsTests
    {
        [Fact]
        public void ReadDataHandsOnEachPartAndLogsWhatItSkips()
        {
            // Content-Length sets how much body is taken. 5 takes "first" and leaves "junk" as
            // unexpected data. "many" is not a number, so that part is logged and its body "lost"
            // is skipped. 12 takes "second\r\npart", line break included.
            var text = "--Boundary\r\nContent-Type: application/xml\r\nContent-Length: 5\r\n\r\nfirst" +
                       "junk\r\n" +
                       "--Boundary\r\nContent-Type: application/xml\r\nContent-Length: many\r\n\r\nlost\r\n" +
                       "--Boundary\r\nContent-Type: application/xml\r\nContent-Length: 12\r\n\r\nsecond\r\npart";
            var data = new List<string>();
            var log = new List<string>();

            new StreamEvents(data.Add, log.Add)
                .ReadData(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text))));

            Assert.Equal(new[] {"first", "second\r\npart"}, data);
            Assert.Contains("Unexpected data: junk", log);
            Assert.Contains("Unable to parse content length: Content-Length: many", log);
            Assert.Contains("Unexpected data: lost", log);
        }
    }
}
