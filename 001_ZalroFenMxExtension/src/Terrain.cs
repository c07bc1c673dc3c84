/*
 * Builds a regular height grid of at most 257 by 257 nodes over a layer's extent and answers
 * height and geometry queries on it. Build picks the extent and grid size, and BuildNodes creates
 * the nodes, edges and two triangles per cell. A TIN, raster, contour or point sampler then fills
 * node heights in layer coordinates, and the extent and nodes are projected to the map. Finally
 * every node not fixed by a sampler is filled by repeated weighted averaging of its neighbours.
 * BuildFlat instead makes a 2 by 2 grid at height zero and needs Extent set first.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;

namespace ZalroFen.MxExtension
{
	public class Terrain
	{
		/// <summary>
		/// Row-major order: the node at row r and column c sits at r * _cols + c, the layout that
		/// BuildNodes writes and that GetNode, BuildFromRaster and GetNodes(row, …) read.
		/// </summary>
		private TerrainNode[] _nodes;
		private List<TerrainEdge> _edges;
		private List<TerrainTriangle> _triangles;
		private BoundingBox _extent;

		private IProjectedCoordinateSystem _layerProjection;
		private IProjectedCoordinateSystem _mapProjection;

		private int _rows;
		private int _cols;
		private Vector2 _gridSize;

		private bool _flat;

		public Terrain()
		{
			_gridSize = new Vector2(1, 1);
			_flat = false;
			_rows = 0;
			_cols = 0;
		}

		public IProjectedCoordinateSystem Projection
		{
			get
			{
				return _layerProjection;
			}
		}

		public IProjectedCoordinateSystem MapProjection
		{
			get
			{
				return _mapProjection;
			}

			set
			{
				_mapProjection = value;
			}
		}

		public event EventHandler<ProgressInitEventArgs> InitProgress;
		protected virtual void OnInitProgress(ZalroFen.MxExtension.ProgressInitEventArgs e)
		{
			if (InitProgress != null)
			{
				InitProgress(this, e);
			}
		}

		public event EventHandler<ProgressUpdateEventArgs> UpdateProgress;
		/// <summary>
		/// Returns false once a handler has set Cancel; only the contour and point builders stop on
		/// that result.
		/// </summary>
		protected virtual bool OnUpdateProgress(ZalroFen.MxExtension.ProgressUpdateEventArgs e)
		{
			if (UpdateProgress != null)
			{
				UpdateProgress(this, e);
			}

			return !e.Cancel;
		}

		public bool Flat
		{
			get
			{
				return _flat;
			}
		}

		public int Rows
		{
			get
			{
				return _rows;
			}
		}

		public int Columns
		{
			get
			{
				return _cols;
			}
		}

		public BoundingBox Extent
		{
			get
			{
				return _extent;
			}
			set
			{
				_extent = value;
			}
		}

		//If extent is null, will use layer extent and ignore bounds.
		public void Build(ILayer layer, string heightField, BoundingBox extent, bool useFeatureExtent)
		{
			_flat = false;

			// A layer without spatial data gets nodes over an empty extent, with the row and
			// column counts left from before, so every node stays NaN.
			if (layer is IGeoDataset)
			{
				IGeoDataset dataset = (IGeoDataset) layer;
				_layerProjection = dataset.SpatialReference as IProjectedCoordinateSystem;

				Projection projection = new Projection(_layerProjection, _mapProjection);

				//Calculate extent of features in layer.
				if (useFeatureExtent && layer is IFeatureLayer)
				{
					_extent = GetFeatureBounds(layer);
				}
				else if (extent == null || extent.Empty)
				{
					_extent = new BoundingBox(dataset.Extent);
				}
				else
				{
					// A caller's extent goes through Inverse so that it matches the layer
					// coordinates the samplers read; Project at the end moves the finished extent
					// to the map.
					_extent = projection.Inverse(extent);
				}

				// Spacing is about one unit below 256 units and coarser above. XSize 100.4 gives
				// ceil(100.4) + 1 = 102 columns about 0.994 apart; XSize 1000 gives 257 columns
				// 1000 / 256 ≈ 3.9 apart.
				if (_extent.XSize / 256 < 1)
				{
					_cols = (int) Math.Ceiling(_extent.XSize) + 1;
				}
				else
				{
					_cols = 257;
				}

				if (_extent.YSize / 256 < 1)
				{
					_rows = (int) Math.Ceiling(_extent.YSize) + 1;
				}
				else
				{
					_rows = 257;
				}

				// Nodes must exist before any sampler writes heights, and their coordinates come
				// from the extent just set.
				BuildNodes();

				ProgressInitEventArgs args;
				args = new ProgressInitEventArgs(0, _rows, "", "");
				OnInitProgress(args);

				if (layer is ITinLayer)
				{
					BuildFromTin((ITinLayer)layer);
				}
				else if (layer is IRasterLayer)
				{
					BuildFromRaster((IRasterLayer)layer);
				}
				else if (layer is IFeatureLayer)
				{
					switch (((IFeatureLayer)layer).FeatureClass.ShapeType)
					{
						case ESRI.ArcGIS.Geometry.esriGeometryType.esriGeometryPoint:
						case ESRI.ArcGIS.Geometry.esriGeometryType.esriGeometryMultipoint:
							BuildFromPoints((IFeatureLayer)layer, heightField);
							break;

						case ESRI.ArcGIS.Geometry.esriGeometryType.esriGeometryPolyline:
						case ESRI.ArcGIS.Geometry.esriGeometryType.esriGeometryLine:
							BuildFromContours((IFeatureLayer)layer, heightField);
							break;

						default:
							throw new NotSupportedException("Unsupport terrain layer geometry type.");
					}
				}

				// Projection comes only after sampling, because the samplers locate nodes through
				// _extent with GetRow and GetColumn.
				_extent = projection.Project(_extent);

				foreach (TerrainNode node in _nodes)
				{
					projection.Project(node.Point);
				}
			}
			else
			{
				_extent = new BoundingBox();
				BuildNodes();
			}
			// Runs for every build, so fixed nodes keep their sampled heights and all others are
			// filled from them.
			InterpolateNonFixedNodes();
		}

		public void BuildFlat()
		{
			if (_extent.Empty)
			{
				throw new InvalidOperationException("The Extent property must be set before building flat terrain.");
			}

			_flat = true;

			// Four corner nodes give one cell and two triangles; the extent is used as set, with
			// no projection.
			_rows = 2;
			_cols = 2;
			BuildNodes();

			foreach (TerrainNode node in _nodes)
			{
				node.z = 0;
			}

			_extent.Min.z = 0;
			_extent.Max.z = 0;
		}

		public TerrainNode GetNode(int row, int col)
		{
			// The caller must keep row within 0.._rows-1 and col within 0.._cols-1, because the
			// flat index is not checked per axis.
			return _nodes[row * _cols + col];
		}

		/// <summary>
		/// Returns the node at the lower-left corner of the cell that holds the point, because
		/// GetColumn and GetRow round down. With one-unit cells, x = 3.9 maps to column 3.
		/// </summary>
		public TerrainNode GetClosestNode(double x, double y)
		{
			int row;
			int col;

			col = GetColumn(x);
			row = GetRow(y);

			return GetNode(row, col);
		}

		public int GetColumn(double x)
		{
			int col = 0;
			double xmin;
			double xsize;

			xmin = _extent.Min.x;
			// Cell width is the extent width over the column gaps. With Min.x 0, XSize 512 and 257
			// columns, each cell is 2 wide and x = 5 gives floor(2.5) = 2. The result is clamped
			// into 0.._cols-1, and a zero-width extent gives column 0.
			xsize = _extent.XSize / (_cols - 1);

			if (xsize > 0)
			{
				col = (int) Math.Floor((x - xmin) / xsize);
			}
			if (col >= _cols)
			{
				col = _cols - 1;
			}
			else if (col < 0)
			{
				col = 0;
			}

			return col;
		}

		public int GetRow(double y)
		{
			int row = 0;
			double ymin;
			double ysize;

			ymin = _extent.Min.y;
			// Mirrors GetColumn along y, including the clamp and the zero result for an extent
			// with no height.
			ysize = _extent.YSize / (_rows - 1);

			if (ysize > 0)
			{
				row = (int) Math.Floor((y - ymin) / ysize);
			}
			if (row >= _rows)
			{
				row = _rows - 1;
			}
			else if (row < 0)
			{
				row = 0;
			}

			return row;
		}

		public double GetRowY(int row)
		{
			double y;

			if (!_extent.Empty)
			{
				// The row is not clamped, so GetExtent's padded rows -1 and _rows land one cell
				// outside the extent. An empty extent uses the row number itself, which matches
				// the unit GridSize.
				y = _extent.Min.y + ((double)row / (_rows - 1)) * _extent.YSize;
			}
			else
			{
				y = row;
			}
			
			return y;
		}

		public double GetColX(int col)
		{
			double x;

			if (!_extent.Empty)
			{
				x = _extent.Min.x + ((double)col / (_cols - 1)) * _extent.XSize;
			}
			else
			{
				x = col;
			}

			return x;
		}

		public Vector2 GridSize
		{
			get
			{
				if (_extent.Empty)
				{
					return new Vector2(1, 1);
				}

				return new Vector2(_extent.XSize / (_cols - 1), _extent.YSize / (_rows - 1));
			}
		}

		public double GetZ(double x, double y)
		{
			double z;

			int row;
			int col;
			double tx;
			double ty;

			TerrainTriangle triangle;
			// Min.z is the fallback when no triangle contains the point and none of the border
			// cases below applies.
			z = _extent.Min.z;

			//Check if in triangle.
			triangle = GetTriangle(x, y);

			if (triangle != null)
			{
				z = GeomUtil.InterpolatePlane(triangle.NodeA.Point, triangle.NodeB.Point, triangle.NodeC.Point, x, y);
			}
			else
			{
				row = GetRow(y);
				col = GetColumn(x);
				Vector2 cellSize;

				cellSize = GridSize;
				var closestRowY = GetRowY(row);
				var closestColX = GetColX(col);

				// GetRow and GetColumn clamp, so points before the near edge are found by their
				// coordinate and pinned to the first cell with t = 0. Points past the far edge are
				// pinned to the last cell with t = 1.
				if (y < _extent.Min.y)
				{
					row = 0;
					ty = 0;
				}
				else if (row >= _rows - 1)
				{
					row = _rows - 2;
					ty = 1;
				}
				else
				{
					ty = (y - closestRowY) / cellSize.y;
				}

				if (x < _extent.Min.x)
				{
					col = 0;
					tx = 0;
				}
				else if (col >= _cols - 1)
				{
					col = _cols - 2;
					tx = 1;
				}
				else
				{
					tx = (x - closestColX) / cellSize.x;
				}

				// Only the exact corner and border cases are assigned below. Any other combination
				// keeps Min.z. A t of 1 takes the border row or column above or right of the cell.
				if (ty == 0 && tx == 0)
				{
					z = GetNode(row, col).z;
				}
				else if (ty == 1 && tx == 1)
				{
					z = GetNode(row + 1, col + 1).z;
				}
				else if (ty == 0 || ty == 1)
				{
					z = GeomUtil.Interpolate(GetNode(row + (int)ty, col).z, GetNode(row + (int)ty, col + 1).z, tx);
				}
				else if (tx == 0 || tx == 1)
				{
					// For x past Max.x with y inside, col becomes _cols - 2 and tx becomes 1, so
					// this reads the last column between row and row + 1 and interpolates by ty.
					z = GeomUtil.Interpolate(GetNode(row, col + (int)tx).z, GetNode(row + 1, col + (int)tx).z, ty);
				}
			}

			return z;
		}

		public TerrainTriangle GetTriangle(double x, double y)
		{
			TerrainTriangle triangle;
			int row;
			int col;
			TerrainNode A, B, C, D;
			double tx;
			double ty;

			col = GetColumn(x);
			row = GetRow(y);

			// A point on or past the last grid line has no cell beyond it, so x = Max.x already
			// gives null and GetZ treats it as a border case.
			if (x < _extent.Min.x || col >= _cols - 1 || y < _extent.Min.y || row >= _rows - 1)
			{
				triangle = null;
			}
			else
			{
				A = GetNode(row, col);
				B = GetNode(row, col + 1);
				C = GetNode(row + 1, col + 1);
				D = GetNode(row + 1, col);

				// tx and ty are the point's fractions across the cell, and tx >= ty puts it on the
				// B side of the A–C diagonal. For example, tx 0.7 and ty 0.2 select A, B, C. These
				// index orders match the ones BuildNodes passes to TerrainTriangle.
				tx = (x - A.x) / (B.x - A.x);
				ty = (y - A.y) / (D.y - A.y);

				if (tx >= ty)
				{
					//Upper triangle.
					triangle = A.GetTriangle(A.Index, B.Index, C.Index);
				}
				else
				{
					//Lower triangle.
					triangle = A.GetTriangle(C.Index, D.Index, A.Index);
				}
			}

			return triangle;
		}

		public BoundingBox GetExtent(BoundingBox extent)
		{
			BoundingBox boundingbox;
			int startcol;
			int startrow;
			int endcol;
			int endrow;

			// Pads the covered cells by one on every side without clamping. With one-unit cells
			// from Min.x 0, x from 3.5 to 6.2 becomes 2 to 7.
			startcol = GetColumn(extent.Min.x) - 1;
			startrow = GetRow(extent.Min.y) - 1;
			endcol = GetColumn(extent.Max.x) + 1;
			endrow = GetRow(extent.Max.y) + 1;

			boundingbox = new BoundingBox(GetColX(startcol), GetRowY(startrow), 0, GetColX(endcol), GetRowY(endrow), 0);

			return boundingbox;
		}

		public Window GetGridExtent(BoundingBox extent)
		{
			// Uses the same one-cell padding as GetExtent but returns grid indices, so the window
			// may reach -1 or one past the last row or column.
			Window window = new Window(GetColumn(extent.Min.x) - 1, GetRow(extent.Min.y) - 1, GetColumn(extent.Max.x) + 1, GetRow(extent.Max.y) + 1);
			return window;
		}

		public List<TerrainTriangle> GetTriangles(BoundingBox extent)
		{
			List<TerrainTriangle> triangles;
			bool insert;
			Vector3 A, B, C;

			triangles = new List<TerrainTriangle>();

			foreach (TerrainTriangle triangle in _triangles)
			{
				insert = false;
				A = triangle.NodeA.Point;
				B = triangle.NodeB.Point;
				C = triangle.NodeC.Point;

				// A null extent keeps every triangle; GetEdges and GetNodes have no such case.
				if (extent == null
					|| extent.Contains(triangle.NodeA.x, triangle.NodeA.y)
					|| extent.Contains(triangle.NodeB.x, triangle.NodeB.y)
					|| extent.Contains(triangle.NodeC.x, triangle.NodeC.y))
				{
					insert = true;
				}
				else if (B.y == C.y)
				{
					if (A.y >= extent.Min.y && A.y <= extent.Max.y
						&& C.x >= extent.Min.x && C.x <= extent.Max.x)
					{
						insert = true;
					}
				}
				else
				{
					if (A.x >= extent.Min.x && A.x <= extent.Max.x
						&& B.y >= extent.Min.y && B.y <= extent.Max.y)
					{
						insert = true;
					}
				}

				if (insert)
				{
					triangles.Add(triangle);
				}
			}

			return triangles;
		}

		public List<TerrainEdge> GetEdges(BoundingBox extent)
		{
			Vector3 A, B;
			List<TerrainEdge> edges = new List<TerrainEdge>();

			foreach (TerrainEdge edge in _edges)
			{
				A = edge.FromNode.Point;
				B = edge.ToNode.Point;

				// Keeps an edge that has either end inside. It also keeps an edge whose ends both
				// lie in the y range but fall on opposite sides of the extent in x.
				if (extent.Contains(A.x, A.y) || extent.Contains(B.x, B.y))
				{
					edges.Add(edge);
				}
				else if (A.y >= extent.Min.y && A.y <= extent.Max.y
					&& B.y >= extent.Min.y && B.y <= extent.Max.y
					&& ((A.x < extent.Min.x && B.x > extent.Max.x) || ((A.x > extent.Max.x && B.x < extent.Min.x))))
				{
					edges.Add(edge);
				}
			}

			return edges;
		}

		public List<TerrainNode> GetNodes(BoundingBox extent)
		{
			List<TerrainNode> nodes = new List<TerrainNode>();

			foreach (TerrainNode node in _nodes)
			{
				if (extent.Contains(node.x, node.y))
				{
					nodes.Add(node);
				}
			}

			return nodes;
		}

		public List<TerrainNode> GetNodes(int row, int startCol, int endCol)
		{
			List<TerrainNode> nodes = new List<TerrainNode>();

			// startCol and endCol are both inclusive and are not clamped, so they index the
			// row-major array directly.
			for (int i = row * _cols + startCol; i <= row * _cols + endCol; i++)
			{
				nodes.Add(_nodes[i]);
			}

			return nodes;
		}

		private void BuildFromTin(ITinLayer layer)
		{
			double z;
			bool first;

			IFunctionalSurface functinalSurface = (IFunctionalSurface)layer.Dataset;

			// The first flag seeds min/max from the first real sample; the other samplers use a
			// NaN Min.z for this instead.
			first = true;

			foreach (TerrainNode node in _nodes)
			{
				z = functinalSurface.get_Z(node.x, node.y);

				// A NaN sample leaves the node unfixed with its NaN height, for
				// InterpolateNonFixedNodes to fill.
				if (!Double.IsNaN(z))
				{
					//Check for min/max.
					if (first)
					{
						first = false;
						_extent.Min.z = z;
						_extent.Max.z = z;
					}
					else
					{
						if (z > _extent.Max.z)
						{
							_extent.Max.z = z;
						}

						if (z < _extent.Min.z)
						{
							_extent.Min.z = z;
						}
					}

					node.z = z;
					node.Fixed = true;
				}
			}
		}

		private void BuildFromRaster(IRasterLayer layer)
		{
			IRaster2 raster;
			IRawPixels pixels;
			int row;
			int col;
			int pixelRow;
			int pixelCol;
			IPnt point;
			IPnt size;
			IPixelBlock block;
			int pixelColStart, pixelColEnd;
			double x;
			double y;
			double z;
			double xmin;
			double ymin;
			double xmax;
			double xsize;
			double ysize;
			TerrainNode node;

			raster = (IRaster2)layer.Raster;
			// Only band 0 is read.
			pixels = (IRawPixels)((IRasterBandCollection)raster).Item(0);

			xmin = _extent.Min.x;
			xmax = _extent.Max.x;
			ymin = _extent.Min.y;
			xsize = _extent.XSize;
			ysize = _extent.YSize;

			pixelColStart = raster.ToPixelColumn(xmin);
			pixelColEnd = raster.ToPixelColumn(xmax);

			// The block is one pixel row spanning every pixel column from the extent's left edge
			// to its right edge. It is refilled for each grid row, at the pixel row under that
			// row's y.
			size = new PntClass();
			size.SetCoords(pixelColEnd - pixelColStart + 1, 1);
			block = pixels.CreatePixelBlock(size);

			point = new PntClass();

			int index = 0;
			for (row = 0; row < _rows; row++)
			{
				y = ymin + row / (double) (_rows - 1) * ysize;
				pixelRow = raster.ToPixelRow(y);
				point.SetCoords(pixelColStart, pixelRow);
				pixels.Read(point, block);

				for (col = 0; col < _cols; col++)
				{
					x = xmin + col / (double) (_cols - 1) * xsize;
					pixelCol = raster.ToPixelColumn(x);

					// If the read or conversion fails, the node stays unfixed; index still
					// advances, so later nodes stay aligned with the row-major order.
					try
					{
						z = Convert.ToDouble(block.GetVal(0, pixelCol - pixelColStart, 0));

						node = _nodes[index];
						node.z = z;
						// Nodes are fixed even when the pixel is NaN. Such a node keeps NaN,
						// smoothing never changes it, and averaging skips it as a neighbour.
						node.Fixed = true;

						if (!Double.IsNaN(z))
						{
							//Check for min/max.
							if (Double.IsNaN(_extent.Min.z))
							{
								_extent.Min.z = z;
								_extent.Max.z = z;
							}
							else
							{
								if (z > _extent.Max.z)
								{
									_extent.Max.z = z;
								}

								if (z < _extent.Min.z)
								{
									_extent.Min.z = z;
								}
							}
						}
					}
					catch
					{
						//Do nothing.
					}

					index++;
				}
				OnUpdateProgress(new ZalroFen.MxExtension.ProgressUpdateEventArgs(-1, 1, ""));
			}
		}

		private void BuildFromContours(IFeatureLayer layer, string fieldName)
		{
			IPolyline polyline;
			double length;
			double pos;
			int featureCount;
			int zfield;
			double stepSize;
			IFeature feature;
			IFeatureCursor cursor;
			IPoint point;
			double z;
			TerrainNode node;

			ProgressInitEventArgs args;
				
			// Samples each line about once per column width and at least one unit apart; XSize 512
			// with 257 columns gives 512 / 257 ≈ 1.99.
			stepSize = Math.Max(1, _extent.XSize / _cols);

			cursor = layer.Search(null, true);
			try
			{
				// The first cursor only counts features for the progress range; a second cursor
				// reads them.
				featureCount = ArcUtil.CountRecords((ICursor)cursor);
				ArcUtil.ReleaseComObject(cursor);

				args = new ProgressInitEventArgs(0, featureCount, "", "Generating terrain...");
				OnInitProgress(args);

				cursor = layer.Search(null, true);

				zfield = cursor.FindField(fieldName);

				if (zfield < 0)
				{
					// The cursor is still released in the finally block when this throws.
					throw new Exception(string.Format("Elevation field {0} not found in terrain layer {1}.", fieldName, layer.Name));
				}

				point = new PointClass();

				feature = cursor.NextFeature();
				while (feature != null)
				{
					// Every sample of a line gets the feature's height. Min/max tracking skips
					// NaN, but nodes are still fixed with it.
					z = Convert.ToDouble(feature.get_Value(zfield));

					if (!Double.IsNaN(z))
					{
						//Check for min/max.
						if (Double.IsNaN(_extent.Min.z))
						{
							_extent.Min.z = z;
							_extent.Max.z = z;
						}
						else
						{
							if (z > _extent.Max.z)
							{
								_extent.Max.z = z;
							}

							if (z < _extent.Min.z)
							{
								_extent.Min.z = z;
							}
						}
					}

					polyline = (IPolyline)feature.Shape;

					length = polyline.Length;

					pos = 0;

					while (pos < length)
					{
						polyline.QueryPoint(ESRI.ArcGIS.Geometry.esriSegmentExtension.esriNoExtension, pos, false, point);

						// Each sample fixes the lower-left node of its cell, and a later line that
						// reaches the same node overwrites it.
						node = GetClosestNode(point.X, point.Y);
						node.z = z;
						node.Fixed = true;

						pos += stepSize;
					}

					// Cancelling stops reading; nodes already fixed stay, and Build still projects
					// and interpolates.
					if (!OnUpdateProgress(new ZalroFen.MxExtension.ProgressUpdateEventArgs(-1, 1, "")))
					{
						//User cancelled.
						break;
					}

					feature = cursor.NextFeature();
				}
			}
			finally
			{
				ArcUtil.ReleaseComObject(cursor);
			}

		}

		private void BuildFromPoints(IFeatureLayer layer, string fieldName)
		{
			IFeature feature;
			IPointCollection points;
			List<TerrainNode> nodes = new List<TerrainNode>();
			List<IPoint> nodepts;
			int featureCount;
			int zfield;
			double z;
			IFeatureCursor cursor;
			TerrainNode node;


			nodepts = new List<IPoint>();

			ProgressInitEventArgs args;

			cursor = layer.Search(null, true);
			try
			{
				featureCount = ArcUtil.CountRecords((ICursor)cursor);
				ArcUtil.ReleaseComObject(cursor);

				args = new ProgressInitEventArgs(0, featureCount, "", "Generating terrain...");
				OnInitProgress(args);

				cursor = layer.Search(null, true);

				zfield = cursor.FindField(fieldName);

				if (zfield < 0)
				{
					throw new Exception(string.Format("Elevation field {0} not found in terrain layer {1}.", fieldName, layer.Name));
				}

				feature = cursor.NextFeature();
				while (feature != null)
				{
					nodepts.Clear();

					// A multipoint adds each of its points, all with the feature's single height.
					if (feature.Shape is IPointCollection)
					{
						points = (IPointCollection)feature.Shape;
						for (int i = 0; i < points.PointCount; i++)
						{
							nodepts.Add(points.get_Point(i));
						}
					}
					else
					{
						nodepts.Add((IPoint)feature.Shape);
					}

					foreach (IPoint pt in nodepts)
					{
						z = Convert.ToDouble(feature.get_Value(zfield));

						// Unlike contours, NaN heights are skipped here, so those nodes stay
						// unfixed.
						if (!Double.IsNaN(z))
						{
							//Check for min/max.
							if (Double.IsNaN(_extent.Min.z))
							{
								_extent.Min.z = z;
								_extent.Max.z = z;
							}
							else
							{
								if (z > _extent.Max.z)
								{
									_extent.Max.z = z;
								}

								if (z < _extent.Min.z)
								{
									_extent.Min.z = z;
								}
							}

							// When points fall in the same cell, the last one read sets the node.
							node = GetClosestNode(pt.X, pt.Y);
							node.z = z;
							node.Fixed = true;
							nodes.Add(node);
						}
					}

					if (!OnUpdateProgress(new ZalroFen.MxExtension.ProgressUpdateEventArgs(-1, 1, "")))
					{
						//User cancelled.
						break;
					}

					feature = cursor.NextFeature();
				}
			}
			finally
			{
				ArcUtil.ReleaseComObject(cursor);
			}
		}

		private void InterpolateNonFixedNodes()
		{
			int row;
			int col;
			int edgeIdx;
			int edgeCellCount;
			int edgeDirection;
			int edgeCol;
			int iterMaxCount;
			int iterIdx;
			double z;
			double largestChange;
			double change;
			double changeThresh;
			TerrainNode node;
			ProgressInitEventArgs args;
			// Stops once a full sweep changes no node by more than 0.1, or after 50 sweeps.
			changeThresh = 0.1;
				
			args = new ProgressInitEventArgs(0, 100, "", "Finalizing terrain...");
			OnInitProgress(args);

			iterIdx = 0;
			iterMaxCount = 50;
			largestChange = double.MaxValue;
			while (largestChange > changeThresh && iterIdx < iterMaxCount)
			{
				largestChange = 0;
				// Each sweep makes four passes, one from each corner. Passes 0 and 1 start at row
				// 0 and move up; passes 2 and 3 start at the top row and move down. Passes 0 and 2
				// start at column 0, and passes 1 and 3 at the last column.
				for (edgeIdx = 0; edgeIdx < 4; edgeIdx++)
				{
					switch (edgeIdx)
					{
						case 0:
						case 1:
							row = 0;
							edgeDirection = 1;
							break;
						default:
							row = _rows - 1;
							edgeDirection = -1;
							break;
					}

					switch (edgeIdx)
					{
						case 0:
						case 2:
							col = 0;
							edgeCol = 1;
							break;
						default:
							col = _cols - 1;
							edgeCol = -1;
							break;
					}

					// A pass visits each node once, column by column, and later neighbours in the
					// same pass use updated heights at once. After the last node, col leaves the
					// grid, but the loop ends before reading it.
					for (edgeCellCount = 0; edgeCellCount < _nodes.Length; edgeCellCount++)
					{
						node = GetNode(row, col);

						if (!node.Fixed)
						{
							z = GetSurroundingAverageZ(row, col);

							if (Double.IsNaN(node.z))
							{
								// A node that is NaN before its update forces another sweep. A
								// node that can never get a value therefore keeps the loop running
								// to the limit.
								largestChange = Double.MaxValue;
							}
							else
							{
								change = Math.Abs(node.z - z);
								if (change > largestChange)
								{
									largestChange = change; ;
								}
							}

							node.z = z;
						}

						row += edgeDirection;

						if (edgeDirection == 1 && row == _rows)
						{
							row = 0;
							col += edgeCol;
						}
						else if (edgeDirection == -1 && row < 0)
						{
							row = _rows - 1;
							col += edgeCol;
						}
					}
				}

				iterIdx++;

				double delta;

				if (largestChange <= changeThresh)
				{
					delta = 1;
				}
				else
				{
					// Progress is the larger of the sweep fraction and delta. largestChange 0.35
					// gives delta 0.75, so 75% even on sweep 5 of 50; a large change makes delta
					// negative and the sweep fraction wins.
					delta = 1 - (largestChange - changeThresh);
				}

				double iterPercet;
				double changePercent;
				iterPercet = (double)iterIdx / (double)iterMaxCount;
				changePercent = Math.Floor(Math.Max(iterPercet, delta) * 100);
				OnUpdateProgress(new ZalroFen.MxExtension.ProgressUpdateEventArgs((int)changePercent, 0, ""));
			}
		}

		//Returns NaN if no surrounding nodes have been generated so far.
		private double GetSurroundingAverageZ(int row, int col)
		{
			// Takes a weighted mean over up to eight neighbours: sides weigh 1, diagonals 0.707,
			// and fixed neighbours count ten times. NaN and off-grid neighbours are left out. A
			// fixed north neighbour at 10 and an unfixed east neighbour at 4 give (100 + 4) / 11 ≈
			// 9.45.
			double totalWeight = 0;
			double totalGeometricWeight = 0;
			double diag = 0.707;
			double fixedWeight = 10;
			double weight;
			TerrainNode node;

			if (row > 0)
			{
				node = GetNode(row - 1, col);
				if (node.Fixed)
				{
					weight = fixedWeight;
				}
				else
				{
					weight = 1;
				}
				if (!Double.IsNaN(node.z))
				{
					totalWeight += weight;
					totalGeometricWeight += weight * node.z;
				}

				if (col > 0)
				{
					node = GetNode(row - 1, col - 1);
					if (node.Fixed)
					{
						weight = fixedWeight;
					}
					else
					{
						weight = 1;
					}
					if (!Double.IsNaN(node.z))
					{
						totalWeight += diag * weight;
						totalGeometricWeight += diag * weight * node.z;
					}
				}
				if (col < _cols - 1)
				{
					node = GetNode(row - 1, col + 1);
					if (node.Fixed)
					{
						weight = fixedWeight;
					}
					else
					{
						weight = 1;
					}
					if (!Double.IsNaN(node.z))
					{
						totalWeight += diag * weight;
						totalGeometricWeight += diag * weight * node.z;
					}
				}
			}

			if (row < _rows - 1)
			{
				node = GetNode(row + 1, col);
				if (node.Fixed)
				{
					weight = fixedWeight;
				}
				else
				{
					weight = 1;
				}
				if (!Double.IsNaN(node.z))
				{
					totalWeight += weight;
					totalGeometricWeight += weight * node.z;
				}

				if (col > 0)
				{
					node = GetNode(row + 1, col - 1);
					if (node.Fixed)
					{
						weight = fixedWeight;
					}
					else
					{
						weight = 1;
					}
					if (!Double.IsNaN(node.z))
					{
						totalWeight += diag * weight;
						totalGeometricWeight += diag * weight * node.z;
					}
				}
				if (col < _cols - 1)
				{
					node = GetNode(row + 1, col + 1);
					if (node.Fixed)
					{
						weight = fixedWeight;
					}
					else
					{
						weight = 1;
					}
					if (!Double.IsNaN(node.z))
					{
						totalWeight += diag * weight;
						totalGeometricWeight += diag * weight * node.z;
					}
				}
			}

			if (col > 0)
			{
				node = GetNode(row, col - 1);
				if (node.Fixed)
				{
					weight = fixedWeight;
				}
				else
				{
					weight = 1;
				}
				if (!Double.IsNaN(node.z))
				{
					totalWeight += weight;
					totalGeometricWeight += weight * node.z;
				}
			}

			if (col < _cols - 1)
			{
				node = GetNode(row, col + 1);
				if (node.Fixed)
				{
					weight = fixedWeight;
				}
				else
				{
					weight = 1;
				}
				if (!Double.IsNaN(node.z))
				{
					totalWeight += weight;
					totalGeometricWeight += weight * node.z;
				}
			}

			if (totalWeight == 0)
			{
				return double.NaN;
			}

			return totalGeometricWeight / totalWeight;
		}

		private void BuildNodes()
		{
			int nodeIdx;
			int nodecount;
			int i;
			int j;
			int norEdge;
			int norTriangle;
			int diaTriangle;
			bool addNorthEdge;
			bool addEastEdge;
			bool addDiagonal;
			double width;
			double height;
			double xmin;
			double ymin;
			TerrainNode node, a, b, c, d;

			nodecount = _rows * _cols;

			// Replaces all nodes, edges and triangles, discarding any earlier grid.
			_nodes = new TerrainNode[nodecount];
			_edges = new List<TerrainEdge>();
			_triangles = new List<TerrainTriangle>();

			// The extent is already in layer coordinates (map coordinates for a flat terrain),
			// which Build projects to the map with the nodes once they are filled.
			BoundingBox bounds = _extent;

			width = bounds.XSize;
			height = bounds.YSize;
			xmin = bounds.Min.x;
			ymin = bounds.Min.y;

			//Create nodes.
			i = j = 0;
			for (nodeIdx = 0; nodeIdx < nodecount; nodeIdx++)
			{
				// Column j sits at Min.x + XSize * j / (_cols - 1), so nodes span Min to Max
				// inclusive, and every height starts as NaN.
				node = new TerrainNode(new Vector3(xmin + width * ((double)j / (_cols - 1)), ymin + height * ((double)i / (_rows - 1)), double.NaN));
				node.Index = nodeIdx;
				_nodes[nodeIdx] = node;
				j++;

				if (j == _cols)
				{
					i++;
					j = 0;
				}
			}

			//Create edges/triangles.
			a = b = c = d = null;

			i = j = 0;
			for (nodeIdx = 0; nodeIdx < nodecount; nodeIdx++)
			{
				a = _nodes[nodeIdx];

				// In the flat array, +1 is the east neighbour, +_cols the north one and +_cols + 1
				// the diagonal one.
				norEdge = nodeIdx + 1; //Normal/east edge node.
				norTriangle = nodeIdx + _cols + 1; //Normal diagonal.
				diaTriangle = nodeIdx + _cols; //Transposed diagonal.

				// These guards only stop out-of-range reads. b, c and d may hold values from an
				// earlier node, and are used only when the flags below confirm the neighbour
				// exists.
				if (norEdge < nodecount)
				{
					b = _nodes[norEdge];
				}
				if (norTriangle < nodecount)
				{
					c = _nodes[norTriangle];
				}
				if (diaTriangle < nodecount)
				{
					d = _nodes[diaTriangle];
				}

				addNorthEdge = i != _rows - 1;
				addEastEdge = j != _cols - 1;
				// Nodes below the top row get a north edge and nodes before the last column an
				// east edge. Each cell's lower-left node adds the diagonal and both triangles, so
				// a 3 by 3 grid has 16 edges and 8 triangles.
				addDiagonal = addNorthEdge && addEastEdge;

				if (addNorthEdge)
				{
					_edges.Add(new TerrainEdge(nodeIdx, diaTriangle, a, d));
				}

				if (addEastEdge)
				{
					_edges.Add(new TerrainEdge(nodeIdx, norEdge, a, b));
				}

				if (addDiagonal)
				{
					_edges.Add(new TerrainEdge(nodeIdx, norTriangle, a, c));
					_triangles.Add(new TerrainTriangle(nodeIdx, norEdge, norTriangle, a, b, c));
					_triangles.Add(new TerrainTriangle(norTriangle, diaTriangle, nodeIdx, c, d, a));
				}

				j++;

				if (j == _cols)
				{
					i++;
					j = 0;
				}
			}
		}

		private BoundingBox GetFeatureBounds(ILayer layer)
		{
			// Starts from an empty box and merges every feature's envelope; the layer's own extent
			// is not used.
			BoundingBox extent = new BoundingBox();
			if (layer is IFeatureLayer)
			{
				IFeatureCursor cursor = ((IFeatureLayer)layer).Search(null, true);
				IFeature feature = cursor.NextFeature();
				while (feature != null)
				{
					extent.Merge(new BoundingBox(feature.Extent));
					feature = cursor.NextFeature();
				}
				ArcUtil.ReleaseComObject(cursor);
			}

			return extent;
		}
	}
}
