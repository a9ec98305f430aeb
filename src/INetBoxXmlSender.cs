/*
 * Declares what a client offers: logging in, listing custom events, partitions, portals, readers
 * and devices, and streaming events with a boolean result.
 */
using System.Collections.Generic;
using AccessControl.S2.Dto;
using AccessControl.S2.Events;

namespace AccessControl.S2
{
    public interface INetBoxXmlSender
    {
        IEnumerable<CustomEvent> GetCustomEvents();

        List<IDevice> GetDevices();

        IEnumerable<Partition> GetPartitions();

        IEnumerable<Portal> GetPortals();

        IEnumerable<Reader> GetReaders();

        void Login();

        bool StreamEvents(StreamEvents streamEvents);
    }
}
