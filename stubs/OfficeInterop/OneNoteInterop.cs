// Stand-in for OneNote's type library (Microsoft.Office.Interop.OneNote): the enumerations and
// the window objects that the add-in uses, with only the members it calls.
namespace Microsoft.Office.Interop.OneNote
{
    public enum HierarchyScope { hsSelf = 0, hsChildren = 1, hsNotebooks = 2, hsSections = 3, hsPages = 4 }

    public enum XMLSchema { xs2013 = 2 }

    public enum PageInfo { piBasic = 0, piSelection = 2, piAll = 31 }

    public enum NewPageStyle { npsDefault = 0, npsBlankPageWithTitle = 1 }

    public enum PublishFormat { pfOneNote = 0, pfPDF = 3, pfWord = 5, pfEMF = 6, pfHTML = 7 }

    public enum CreateFileType { cftNone = 0 }

    public interface Windows
    {
        Window CurrentWindow { get; }
    }

    public interface Window
    {
        string CurrentNotebookId { get; }
        string CurrentSectionId { get; }
        string CurrentPageId { get; }
    }
}
