/*
 * Provides a hidden helper form and small 4x4 matrix math. UIInvoker builds a borderless window
 * placed off screen, forces its handle to be created, then shows and hides it. Vector4 and Matrix
 * both use 1-based indices. A Matrix holds four Vector4 rows, and a product dots each column of
 * the right operand with every row of the left.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Carto;

namespace ZalroFen.MxExtension
{
	public class UIInvoker : Form
	{
		public UIInvoker( )
		{
			InitializeComponent();
			// CreateControl and Show make the window handle exist before the form is hidden.
			CreateControl();
			Show();
			Visible = false;
		}

		private void InitializeComponent( )
		{
			this.SuspendLayout();
			this.ClientSize = new System.Drawing.Size( 115, 9 );
			this.Name = "UIInvoker";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Location = new System.Drawing.Point(-2000, 0);
			this.Size = new System.Drawing.Size(1, 1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.ResumeLayout( false );
		}
	}

	internal class Vector4
	{
		private double[] _values;

		public Vector4( )
			: this( 0, 0, 0, 0 )
		{
		}

		public Vector4( double x, double y, double z, double w )
		{
			_values = new double[] { x, y, z, w };
		}

		/// <summary>
		/// Item at the given index. First index is 1.
		/// </summary>
		public double this[ int index ]
		{
			get
			{
				return _values[ index - 1 ];
			}
			set
			{
				_values[ index - 1 ] = value;
			}
		}

		public double DotProduct( Vector4 v )
		{
			double val = 0;
			// The own array is read 0-based while v goes through its 1-based indexer, hence i + 1.
			for ( int i = 0; i < 4; i++ )
				val += _values[ i ] * v[ i + 1 ];
			return val;
		}

	}

	internal class Matrix
	{
		private Vector4[] _rows;

		public Matrix( )
		{
			_rows = new Vector4[] { new Vector4(), new Vector4(), new Vector4(), new Vector4() };
		}

		public Vector4 GetRow( int index )
		{
			return _rows[ index - 1 ];
		}

		public Vector4 GetColumn( int index )
		{
			Vector4 v = new Vector4();

			for ( int i = 0; i < 4; i++ )
				v[ i + 1 ] = _rows[ i ][ index ];

			return v;
		}

		public double this[ int row, int column ]
		{
			get
			{
				// Column is passed unchanged because the Vector4 indexer itself subtracts 1.
				return _rows[ row - 1 ][ column ];
			}
			set
			{
				_rows[ row - 1 ][ column ] = value;
			}
		}

		public Matrix Multiply( Matrix m )
		{
			Matrix n = new Matrix();

			for ( int col = 1; col < 5; col++ )
			{
				Vector4 v = m.GetColumn( col );
				for ( int row = 1; row < 5; row++ )
					n[ row, col ] = _rows[ row - 1 ].DotProduct( v );
			}
			return n;
		}

		public static Matrix operator *( Matrix x, Matrix y )
		{
			return x.Multiply( y );
		}

		public static Matrix Identity
		{
			get
			{
				Matrix m = new Matrix();
				m[ 1, 1 ] = 1;
				m[ 2, 2 ] = 1;
				m[ 3, 3 ] = 1;
				m[ 4, 4 ] = 1;
				return m;
			}
		}

		/// <summary>
		/// Rotation about the z axis in the upper-left 2x2 block; for theta = pi/2, row 1 becomes
		/// about (0, -1, 0, 0) and row 2 about (1, 0, 0, 0).
		/// </summary>
		public static Matrix RotationZ( double theta )
		{
			Matrix m = Matrix.Identity;
			m[ 1, 1 ] = Math.Cos( theta );
			m[ 1, 2 ] = -Math.Sin( theta );
			m[ 2, 1 ] = Math.Sin( theta );
			m[ 2, 2 ] = Math.Cos( theta );
			return m;
		}

		public static Matrix Translation( Vector3 d )
		{
			Matrix m = Matrix.Identity;
			m[ 1, 4 ] = d.x; m[ 2, 4 ] = d.y; m[ 3, 4 ] = d.z;
			return m;
		}

		/// <summary>
		/// Returns a scaling matrix.
		/// </summary>
		/// <param name="s">The vector by which to scale.</param>
		public static Matrix Scaling( Vector3 s )
		{
			Matrix m = Matrix.Identity;
			m[ 1, 1 ] = s.x;
			m[ 2, 2 ] = s.y;
			m[ 3, 3 ] = s.z;
			return m;
		}
	}




}
