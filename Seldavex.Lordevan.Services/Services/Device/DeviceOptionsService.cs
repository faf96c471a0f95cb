using System;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Services.Device
{
    /// <summary>
    /// The device options set in the program, stored on every change.
    /// </summary>
    public class DeviceOptionsService : PersistentObject<DeviceOptions>
    {
        public DeviceOptionsService(IPersistent<DeviceOptions> persistent)
            : base(persistent)
        {
            DeviceOptions.PropertyChanged += (sender, args) => DeviceOptionsChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler DeviceOptionsChanged;

        public DeviceOptions DeviceOptions => Object;
    }
}
