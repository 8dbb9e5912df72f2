namespace VistaGlazz.Business
{
    /// <summary>
    /// Each patch target is in exactly one of these states; Corrupt covers files matching neither
    /// known form.
    /// </summary>
    public enum PatchState
    {
        Original,
        Patchable,
        Patched,
        Corrupt,
    }
}
