namespace AquaLinkRG.Properties
{
    /// <summary>
    /// The program's settings. The connection string is set when the database is opened; the
    /// table adapters connect through it.
    /// </summary>
    internal sealed partial class Settings
    {
        public static Settings Default { get; } = new Settings();

        public string AquaLinkRGConnectionString { get; set; }
    }
}
