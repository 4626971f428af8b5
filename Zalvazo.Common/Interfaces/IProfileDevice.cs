using System.Collections.ObjectModel;

namespace Zalvazo.Interfaces
{
    /// <summary>
    /// The entry point of a controller DLL.
    /// </summary>
    public interface IProfileDevice
    {
        /// <summary>
        /// The views for the skin; null when there are none.
        /// </summary>
        ReadOnlyCollection<IProfileView> Views(string skinId);

        IApplicationView ApplicationView(string skinId);
    }

    /// <summary>
    /// A controller DLL that carries its own seed.
    /// </summary>
    public interface IControllerDllContainsSeed
    {
        void InstallSeed();
    }
}
