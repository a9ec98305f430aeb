/*
 * Logs in to the access-control system, prints its readers, portals, partitions and devices, then
 * prints activity events as they stream in. The stream ends either when the server closes it or
 * when Ctrl+C cancels it.
 */
using System;
using System.Linq;
using AccessControl.S2;
using AccessControl.S2.Dto;
using AccessControl.S2.Events;

// Runs each job of the library: dotnet run --project example -- HOSTNAME USERNAME PASSWORD
var sender = new NetBoxXmlSender(args[1], args[2], args[0]);
sender.Login();

foreach (var reader in sender.GetReaders())
{
    Console.WriteLine($"Reader {reader.Key}: {reader.Name} ({reader.Description})");
}

foreach (var portal in sender.GetPortals())
{
    // Readers are listed in their PortalOrder, e.g. "1. Front Door In, 2. Front Door Out".
    var readers = portal.PortalReaders.OrderBy(r => r.PortalOrder).Select(r => $"{r.PortalOrder}. {r.Name}");
    Console.WriteLine($"Portal {portal.Key}: {portal.Name} [{string.Join(", ", readers)}]");
}

foreach (var partition in sender.GetPartitions())
{
    Console.WriteLine($"Partition {partition.Key}: {partition.Name} ({partition.Description})");
}

foreach (var device in sender.GetDevices())
{
    Console.WriteLine($"Device {device.DeviceType}: {device.Name}");
}

var responses = new NetBoxResponses();
var eventTypes = EventType.GetEventTypes();
// The first delegate gets the XML text of each streamed part; the second gets messages about data
// that was skipped.
var streamEvents = new StreamEvents(data =>
{
    foreach (var eventResponse in responses.ParseEvents(ParseXml.Parse(data)))
    {
        Console.WriteLine($"Event {eventResponse.ControllerDateTime}: {eventResponse.DescriptionName} {eventResponse.PersonName}");
        foreach (var device in eventResponse.Devices())
        {
            // Event types are keyed by a device-specific name such as "2: Access Denied" for a
            // portal; a name with no matching type prints as Other.
            var eventName = EventType.GetDeviceEventName(device.DeviceType, eventResponse.DescriptionName);
            var eventType = eventTypes.FirstOrDefault(t => t.EventName == eventName);
            Console.WriteLine($"  {device.DeviceType} {device.Name}: {eventType?.AccessType ?? EventType.Type.Other}");
        }
    }
}, log => Console.Error.WriteLine(log));

Console.CancelKeyPress += (_, e) =>
{
    // Cancelling the key press keeps the process alive, so StreamEvents can return and its result
    // gets printed.
    e.Cancel = true;
    streamEvents.Cancel();
};
// StreamEvents returns false when the server ends the stream and true when it was cancelled.
Console.WriteLine($"StreamEvents returned {sender.StreamEvents(streamEvents)}");
