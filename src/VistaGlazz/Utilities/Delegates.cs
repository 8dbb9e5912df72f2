namespace VistaGlazz.Utilities
{
    /// <summary>
    /// A method without arguments or result.
    /// </summary>
    public delegate void Method();

    public delegate void Method<T>(T arg);

    public delegate void Method<T1, T2>(T1 arg1, T2 arg2);

    /// <summary>
    /// A method without arguments that returns a result.
    /// </summary>
    public delegate T Function<T>();
}
