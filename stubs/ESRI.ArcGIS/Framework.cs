// Stand-in for the GIS host's API (Framework), written from the add-in's callers.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Framework
{
  public interface IApplication
  {
    IDocument Document { get; }
    int hWnd { get; }
    IExtension FindExtensionByCLSID(UID extensionCLSID);
  }

  public interface ICommandBars
  {
    ICommandItem Find(object identifier, bool noRecurse, bool noCreate);
  }

  public interface ICommandItem
  {
    void Execute();
  }

  public interface IDocument
  {
    ICommandBars CommandBars { get; }
    string Title { get; set; }
    IApplication Parent { get; }
  }

  public interface IDocumentDirty
  {
    void SetDirty();
  }
}
