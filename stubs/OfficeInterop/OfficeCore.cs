// Stand-in for the Microsoft.Office.Core ribbon types of Office's type library: only the members
// that the add-in and the stand-in host call.
namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string ribbonId);
    }

    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string controlId);
    }

    public interface IRibbonControl
    {
        string Id { get; }
    }
}
