// Stand-in for the Office core and VSTO types the add-in uses (ribbon callbacks, task pane).
namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
    }

    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
    }
}

namespace Microsoft.Office.Tools
{
    public class CustomTaskPane
    {
        public bool Visible { get; set; }
    }
}
