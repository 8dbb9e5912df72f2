using System.ComponentModel;

namespace VistaGlazz.Business
{
    /// <summary>
    /// Bitness and service-pack level of a supported Windows edition.
    /// </summary>
    public enum OSVersion
    {
        [Description("Windows Vista 32-bit RTM")]
        Vista32RTM,
        [Description("Windows Vista 32-bit SP1")]
        Vista32SP1,
        [Description("Windows Vista 64-bit RTM")]
        Vista64RTM,
        [Description("Windows Vista 64-bit SP1")]
        Vista64SP1,
        Unsupported
    }
}
