using ESRI.ArcGIS.Geometry;

namespace ZalroFen.MxExtension
{
  /// <summary>
  /// An envelope used as the geometry of a spatial filter. IncludePartial also takes the features
  /// that cross its edge, not only those wholly inside.
  /// </summary>
  public class ClipRectangle : EnvelopeClass
  {
    private bool _includePartial;

    public bool IncludePartial
    {
      get { return _includePartial; }
      set { _includePartial = value; }
    }
  }
}
