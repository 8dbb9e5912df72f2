namespace VistaGlazz.Business
{
    /// <summary>
    /// Bitness and service-pack level of a supported Windows edition.
    /// </summary>
    internal enum TargetSystem
    {
        Vista32RTM,
        Vista32SP1,
        Vista64RTM,
        Vista64SP1
    }
}
