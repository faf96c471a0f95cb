/*
 * Contract for finding a serial port asynchronously, disposable to release the resources used by
 * the lookup.
 */
using System;
using DRATELIO.Devices.Communication.Class;

namespace DRATELIO.Devices.Communication.Interfaces
{
    public interface IPortProvider : IDisposable
    {
        System.Threading.Tasks.Task<ComPortInfo> GetComPortInfoAsync();
    }
}
