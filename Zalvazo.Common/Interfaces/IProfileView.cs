using SD = Zalvazo.Common.NodeTree.Schema.SD;

namespace Zalvazo.Interfaces
{
    /// <summary>
    /// A WinForms view panel; the implementer is a System.Windows.Forms.Control.
    /// </summary>
    public interface IProfileView
    {
        bool Visible { set; }
        System.Drawing.Icon ViewIcon { get; }
        string ViewName { get; }
        string Id { get; }
        System.Drawing.Size Size { set; }

        void Close();
        void InitData(SD.Profile profile, SD.Controller controller);
        void Invalidate();
    }
}
