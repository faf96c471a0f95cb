namespace Seldavex.Lordevan.Modules.Patients
{
    using Prism.Regions;

    /// <summary>
    /// Manages regions local to the <see cref="Module" />.
    /// </summary>
    internal class LocalRegionManager
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LocalRegionManager" /> class.
        /// </summary>
        public LocalRegionManager()
        {
            // A new RegionManager rather than a shared one, so regions added through it stay
            // scoped to this instance.
            this.RegionManager = new RegionManager();
        }

        /// <summary>
        /// Gets the <see cref="IRegionManager" />.
        /// </summary>
        public IRegionManager RegionManager { get; }
    }
}
