/*
 * Holds a viewport rectangle and a render size and keeps four matrices in step with them. The
 * matrices map between screen pixels, the unit square and the viewport. Each setter and
 * Update(rect, size) recompute only on an actual change. When the pair is invalid, every matrix
 * falls back to identity.
 */
using System.Windows;
using Brasazo.PortableGeometry;
using Brasazo.PortableGeometry.Extensions;
using Point = Brasazo.PortableGeometry.Point;
using Rect = Brasazo.PortableGeometry.Rect;
using Size = Brasazo.PortableGeometry.Size;

namespace FiberizerWeb.AbstractUi.Utils
{
	public class ViewPortAndRenderSize
	{
		private Rect _viewPort;
		private Size _renderSize;

		public Rect ViewPort
		{
			get => _viewPort;
			set
			{
				if (_viewPort == value)
				{
					return;
				}
				_viewPort = value;
				Update();
			}
		}

		public Size RenderSize
		{
			get => _renderSize;
			set
			{
				if (_renderSize == value)
				{
					return;
				}
				_renderSize = value;
				Update();
			}
		}

		public Matrix ViewPortToScreen { get; private set; }
		public Matrix ScreenToViewPort { get; private set; }

		public Matrix ScreenToNorm { get; private set; }
		public Matrix NormToScreen { get; private set; }

		/// <summary>
		/// Invalid means a render size under 1 pixel in either direction, or a viewport thinner
		/// than 1e-9.
		/// </summary>
		public bool IsValid => !RenderSize.IsEmpty
			&& RenderSize.Width >= 1
			&& RenderSize.Height >= 1
			&& !ViewPort.IsEmpty
			&& ViewPort.Width >= 1e-9
			&& ViewPort.Height >= 1e-9;

		public ViewPortAndRenderSize()
		{
			ResetMatrixes();
		}

		/// <summary>
		/// Sets both values with a single recompute, and returns false without doing anything when
		/// neither changed.
		/// </summary>
		public bool Update(Rect viewPort, Size renderSize)
		{
			if (_viewPort == viewPort && _renderSize == renderSize)
			{
				return false;
			}
			_viewPort = viewPort;
			_renderSize = renderSize;
			Update();
			return true;
		}

		private void Update()
		{
			if (IsValid)
			{
				SetupMatrixes();
			}
			else
			{
				ResetMatrixes();
			}
		}

		private void ResetMatrixes()
		{
			ViewPortToScreen = Matrix.Identity;
			ScreenToViewPort = Matrix.Identity;

			NormToScreen = Matrix.Identity;
			ScreenToNorm = Matrix.Identity;
		}

		private void SetupMatrixes()
		{
			// The screen rectangle starts at the origin and has the render size, e.g. 800x600
			// gives (0,0)-(800,600).
			var rect = new Rect(default(Point), RenderSize);

			NormToScreen = MatrixExt.NormToRect(Matrix.Identity, rect);
			ScreenToNorm = MatrixExt.RectToNorm(Matrix.Identity, rect);

			ViewPortToScreen = MatrixExt.RectToRect(Matrix.Identity, ViewPort, rect);
			ScreenToViewPort = MatrixExt.RectToRect(Matrix.Identity, rect, ViewPort);
		}
	}
}
