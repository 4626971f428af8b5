/*
 * Contract for controls that look up an id and produce a HidControl.
 */
using Zalvazo.Devices;

namespace Zalvazo.ProfileEditorControl
{
    interface IOddControl
    {
        HidControl GetHidControl(HidControlEventArgs args);
        bool Contains(uint id);
    }
}
