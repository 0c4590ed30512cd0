namespace Ech2oProbes
{
    /// <summary>
    /// The probe type on a logger port, held as the integer code the logger reports and takes.
    /// </summary>
    public enum ProbeTypes : int
    {
    }
}
