using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;

namespace ZalroFen.MxExtension
{
    public partial class ZalroFenExtension
    {
        /// <summary>
        /// Listens for documents being opened or created in the host, and for another view
        /// becoming the active one.
        /// </summary>
        private void StartDocumentEvents()
        {
            _documentEvents = (IDocumentEvents_Event)_app.Document;
            _documentEvents.OpenDocument += Document_OpenDocument;
            _documentEvents.NewDocument += Document_NewDocument;
            _documentEvents.ActiveViewChanged += StartActiveViewEvents;
        }

        /// <summary>
        /// Safe to call more than once, as Shutdown may be.
        /// </summary>
        private void StopDocumentEvents()
        {
            if (_documentEvents != null)
            {
                _documentEvents.OpenDocument -= Document_OpenDocument;
                _documentEvents.NewDocument -= Document_NewDocument;
                _documentEvents.ActiveViewChanged -= StartActiveViewEvents;
                _documentEvents = null;
            }
        }

        /// <summary>
        /// Moves the view handlers from the previous view to the document's current active view.
        /// </summary>
        private void StartActiveViewEvents()
        {
            IActiveViewEvents_Event viewEvents;
            if (_activeView != null)
            {
                viewEvents = (IActiveViewEvents_Event)_activeView;
                viewEvents.ContentsChanged -= ActiveView_ContentsChanged;
                viewEvents.FocusMapChanged -= ActiveView_FocusMapChanged;
                viewEvents.SelectionChanged -= ActiveView_SelectionChanged;
            }
            _activeView = MxDoc.ActiveView;
            viewEvents = (IActiveViewEvents_Event)_activeView;
            viewEvents.ContentsChanged += ActiveView_ContentsChanged;
            viewEvents.FocusMapChanged += ActiveView_FocusMapChanged;
            viewEvents.SelectionChanged += ActiveView_SelectionChanged;
        }
    }
}
