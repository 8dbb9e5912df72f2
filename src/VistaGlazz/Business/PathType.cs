namespace VistaGlazz.Business
{
    /// <summary>
    /// Selects which copy of a patched file a path refers to.
    /// </summary>
    internal enum PathType
    {
        BackupOriginal,
        BackupPatched,
        Original,
        Temp,
    }
}
