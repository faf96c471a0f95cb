/*
 * Groups a sequence of information items with one information table in a single settable object.
 */
using System.Collections.Generic;
using Seldavex.Lordevan.Devices.DeviceInterface.Info;

namespace Seldavex.Lordevan.Modules.Devices.ErisProtocols
{
    public class ProtocolData
    {
        public IEnumerable<InformationItem> Items { get; set; }

        public InformationTable Table { get; set; }
    }
}
