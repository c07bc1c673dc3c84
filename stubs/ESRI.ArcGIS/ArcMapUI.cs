// Stand-in for the GIS host's API (ArcMapUI), written from the add-in's callers.
using ESRI.ArcGIS.Carto;

namespace ESRI.ArcGIS.ArcMapUI
{
  public interface IContentsView
  {
    void Refresh(object Item);
  }

  public interface IMxDocument
  {
    IActiveView ActiveView { get; set; }
    IActiveView ActivatedView { get; }
    IMaps Maps { get; }
    IMap FocusMap { get; }
    IContentsView CurrentContentsView { get; }
  }

  public delegate void IDocumentEvents_OpenDocumentEventHandler();

  public delegate void IDocumentEvents_NewDocumentEventHandler();

  public delegate void IDocumentEvents_ActiveViewChangedEventHandler();

  public interface IDocumentEvents_Event
  {
    event IDocumentEvents_OpenDocumentEventHandler OpenDocument;
    event IDocumentEvents_NewDocumentEventHandler NewDocument;
    event IDocumentEvents_ActiveViewChangedEventHandler ActiveViewChanged;
  }
}
