using System;
using Microsoft.Office.Interop.OneNote;

namespace OneNoteGardeBex.OneNote.Interop
{
    /// <summary>
    /// The add-in's own declaration of the OneNote application object, with the members the
    /// add-in calls. All XML goes in and out in the 2013 schema.
    /// </summary>
    public interface IOneNoteApplication
    {
        Windows GetWindows();

        void GetHierarchy(string startNodeId, HierarchyScope scope, out string hierarchyXml, XMLSchema schema);

        void UpdateHierarchy(string changesXml, XMLSchema schema);

        void GetPageContent(string pageId, out string pageXml, PageInfo pageInfo, XMLSchema schema);

        void UpdatePageContent(string pageChangesXml, DateTime expectedLastModified, XMLSchema schema, bool force);

        void CreateNewPage(string sectionId, out string pageId, NewPageStyle style);

        void DeleteHierarchy(string objectId, DateTime expectedLastModified, bool deletePermanently);

        void NavigateTo(string hierarchyObjectId, string objectId, bool newWindow);

        void Publish(string hierarchyId, string targetFilePath, PublishFormat format, string exporterClsid = "");

        void OpenHierarchy(string path, string relativeToObjectId, out string objectId, CreateFileType createFileType);

        void GetHyperlinkToObject(string hierarchyId, string pageContentObjectId, out string hyperlink);
    }
}
