namespace DRATELIO.Devices.Communication.Class
{
    /// <summary>
    /// Representing the name and description COM port info.
    /// </summary>
    public class ComPortInfo
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ComPortInfo"/> class.
        /// </summary>
        /// <param name="name">The name (COM Port name).</param>
        /// <param name="description">The description.</param>
        public ComPortInfo(string name, string description)
        {
            // A null name means no matching port was found. Both properties stay settable after
            // construction.
            Name = name;
            Description = description;
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// Gets or sets the name | COM Port name.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description
        {
            get;
            set;
        }

        #endregion PublicProperties
    }
}
