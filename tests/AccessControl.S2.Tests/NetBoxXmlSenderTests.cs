using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AccessControl.S2.Dto;
using AccessControl.S2.Events;
using AccessControlSystem;
using Xunit;

namespace AccessControl.S2.Tests
{
    /// <summary>
    /// The access-control system stand-in, with its sample data, on a loopback address of its own.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public const string Address = "127.0.0.2";

        /// <summary>
        /// data.xml is read from the test output folder, so it must be copied there with the build.
        /// </summary>
        private readonly AccessControlServer _server =
            new AccessControlServer(Address, Path.Combine(AppContext.BaseDirectory, "data.xml"));

        public StandIn()
        {
            _server.Start();
        }

        public void Dispose()
        {
            _server.Stop();
        }
    }

    public class NetBoxXmlSenderTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// Each call builds a fresh sender that has no session; passing a wrong password makes its
        /// login fail.
        /// </summary>
        private static NetBoxXmlSender Sender(string password = "secret")
        {
            return new NetBoxXmlSender("admin", password, StandIn.Address);
        }

        [Fact]
        public void Login()
        {
            Sender().Login();

            var error = Assert.Throws<NetBoxException>(() => Sender("wrong").Login());
            // The message joins "Login unsuccessful: " with the same error description
            // NetBoxResponses builds.
            Assert.Equal("Login unsuccessful: APIError 5 - AuthenticationFailure", error.Message);
        }

        [Fact]
        public void GetReadersLogsInAndReadsEveryPage()
        {
            var readers = Sender().GetReaders();

            Assert.Equal(new[]
            {
                "1 Front Door In (Lobby entrance)", "2 Front Door Out (Lobby exit)", "3 Back Door In (Loading dock entrance)",
                "5 Server Room (Second floor)", "8 Garage Gate (Car park)"
            }, readers.Select(r => $"{r.Key} {r.Name} ({r.Description})"));
        }

        [Fact]
        public void GetPortals()
        {
            var portals = Sender().GetPortals();

            // Each portal lists its readers as key, name and PortalOrder.
            Assert.Equal(new[]
            {
                "10 Front Door: 1 Front Door In 1, 2 Front Door Out 2", "11 Back Door: 3 Back Door In 1",
                "12 Server Room Door: 5 Server Room 1"
            }, portals.Select(p => $"{p.Key} {p.Name}: " +
                                   string.Join(", ", p.PortalReaders.Select(r => $"{r.Key} {r.Name} {r.PortalOrder}"))));
        }

        [Fact]
        public void GetPartitions()
        {
            var partitions = Sender().GetPartitions();

            Assert.Equal(new[] {"1 Master (Whole site)", "2 Tenant (Second floor tenant)"},
                partitions.Select(p => $"{p.Key} {p.Name} ({p.Description})"));
        }

        [Fact]
        public void GetCustomEvents()
        {
            var sender = Sender();
            sender.Login();

            Assert.Equal(new[] {"Fire Alarm", "Panic Button"}, sender.GetCustomEvents().Select(e => e.Name));
        }

        [Fact]
        public void GetDevices()
        {
            // Readers come first, then portals, then custom events, each group in the order its
            // call returns it.
            Assert.Equal(new[]
            {
                "Reader Front Door In", "Reader Front Door Out", "Reader Back Door In", "Reader Server Room",
                "Reader Garage Gate", "Portal Front Door", "Portal Back Door", "Portal Server Room Door",
                "CustomEvent Fire Alarm", "CustomEvent Panic Button"
            }, Sender().GetDevices().Select(d => $"{d.DeviceType} {d.Name}"));
        }

        [Fact]
        public void StreamEventsUntilTheEndOrCancel()
        {
            var sender = Sender();
            sender.Login();
            var responses = new NetBoxResponses();
            var events = new List<EventResponse>();

            Assert.False(sender.StreamEvents(
                new StreamEvents(data => events.AddRange(responses.ParseEvents(ParseXml.Parse(data))), null)));

            Assert.Equal(new[] {1001, 1002, 1003, 1004}, events.Select(e => e.ActivityId));
            Assert.Equal(DateTimeOffset.Parse("2026-12-13T08:15:02-05:00").LocalDateTime, events[0].ControllerDateTime);
            Assert.Equal("Access Granted Alice Smith Front Door In Front Door",
                $"{events[0].DescriptionName} {events[0].PersonName} {events[0].ReaderName} {events[0].PortalName}");
            Assert.Equal("Event Triggered Fire Alarm", $"{events[3].DescriptionName} {events[3].EventName}");

            var received = 0;
            StreamEvents cancelled = null;
            // The variable is declared before the lambda so the lambda can cancel it. Cancelling
            // inside the first callback makes StreamEvents return true after exactly one part.
            cancelled = new StreamEvents(data =>
            {
                received++;
                cancelled.Cancel();
            }, null);
            Assert.True(sender.StreamEvents(cancelled));
            Assert.Equal(1, received);
        }
    }
}
