using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using static Galtetec.Geometry.polygon;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Utilities
{
	/// <summary>Provides extension methods for drawing measurements on top of clinical images.</summary>
	public static class ImageAnnotations
	{
		private static void DrawOutlinesOnImage(Image image, Color colour, OutlineDetails[] outlines)
		{
			Graphics g = Graphics.FromImage(image);
			g.SmoothingMode = SmoothingMode.AntiAlias;

			//The radius of solid circle to draw at each measurement vertex, depending on the image size.
			int vertexRadius = 3;
			// Vertex markers shrink with the image width, so thumbnails are not covered by dots; a
			// radius of zero skips them entirely.
			if (image.Size.Width < 100)
			{
				//Small due to droplet / thumbnail sizes.
				vertexRadius = 0;
			}
			else if (image.Size.Width > 100 && image.Size.Width < 500)
			{
				//Small, as used in the worksheet.
				vertexRadius = 1;
			}
			else if (image.Size.Width > 500 && image.Size.Width < 900)
			{
				//As drawn on thumbnails.
				vertexRadius = 2;
			}

			foreach (OutlineDetails outlineDetails in outlines)
			{
				// Outline points are stored as fractions of the image size and are scaled here to
				// pixels for the requested width and height.
				PointF[] points = outlineDetails.Outline.Select(currentPoint =>
					new PointF(currentPoint.X * image.Width, currentPoint.Y * image.Height)).ToArray();

				using (Pen pen = CreateAnnotationPen(image, colour))
				{
					pen.LineJoin = LineJoin.Round;
					// Islands are drawn dashed so they can be told apart from the main wound
					// outline, which stays solid.
					pen.DashPattern = outlineDetails.IsIsland ? new float[] { 3f, 1f } : new float[] { 1f };
					pen.DashStyle = outlineDetails.IsIsland ? DashStyle.Custom : DashStyle.Solid;

					// DrawLines needs at least two points; a single-point outline still gets its
					// vertex marker.
					if (points.Length > 1)
					{
						g.DrawLines(pen, points);
					}

					if (vertexRadius > 0)
					{
						using (Brush brush = new SolidBrush(colour))
						{
							foreach (PointF vertex in points)
							{
								g.FillEllipse(brush, vertex.X - vertexRadius, vertex.Y - vertexRadius, 2 * vertexRadius,
															 2 * vertexRadius);
							}
						}
					}

					//Draw a line from the end of the measurement back to the start.
					g.DrawLine(pen, points.Last(), points.First());
				}
			}
		}

		private static void DrawRulersAndAxesOnImage(Bitmap bitmap, Color defaultRulerColor, RulerDrawMode drawRulers, RulerMeasurement[] rulers,
													AxisMeasurement[] axes)
		{
			Graphics unwrappedImageGraphics = null;
			try
			{
				// One Graphics instance is shared by the ruler and axis drawing, and it is
				// disposed in the finally block even if drawing throws.
				unwrappedImageGraphics = Graphics.FromImage(bitmap);
				//Slightly smoother lines (arguably).
				unwrappedImageGraphics.SmoothingMode = SmoothingMode.AntiAlias;
				//Draw the rulers, if they are turned on.
				DrawRulersOnImage(bitmap, defaultRulerColor, drawRulers, rulers, unwrappedImageGraphics);

				//Draw the axes, if they are turned on.
				DrawAxesOnImage(bitmap, axes, unwrappedImageGraphics);
			}
			finally
			{
				if (unwrappedImageGraphics != null)
				{
					unwrappedImageGraphics.Dispose();
					unwrappedImageGraphics = null;
				}
			}
		}

		private static void DrawRulersOnImage(Bitmap bitmap, Color defaultRulerColor, RulerDrawMode drawRulers, RulerMeasurement[] rulers,
											Graphics unwrappedImageGraphics)
		{
			// Rulers are skipped when they are turned off or when the scan has none.
			if (drawRulers == RulerDrawMode.None || rulers == null) return;

			//Put the colour index outside of the foreach, so that it continues to increase with each new line:
			int colourIndex = 0;

			foreach (RulerMeasurement currentRuler in rulers)
			{
				// In InRulerColour mode each ruler keeps its own stored colour; otherwise every
				// ruler uses the default colour passed in.
				using (Pen currentPen = CreateAnnotationPen(bitmap, drawRulers == RulerDrawMode.InRulerColour ? currentRuler.Colour : defaultRulerColor))
				{
					if (unwrappedImageGraphics != null)
					{
						//Points are stored relative to the image size, so scale them to pixels:
						PointF startPoint = new PointF(currentRuler.Start.X * bitmap.Width, currentRuler.Start.Y * bitmap.Height);
						PointF endPoint = new PointF(currentRuler.End.X * bitmap.Width, currentRuler.End.Y * bitmap.Height);

						//Larger end points on larger images.
						float pointSize = bitmap.Width > 500 ? 2 : 0.5f;

						unwrappedImageGraphics.DrawLine(currentPen, startPoint.X, startPoint.Y, endPoint.X, endPoint.Y);
						unwrappedImageGraphics.DrawEllipse(currentPen, new RectangleF(startPoint.X - 1, startPoint.Y - 1, pointSize, pointSize));
						unwrappedImageGraphics.DrawEllipse(currentPen, new RectangleF(endPoint.X - 1, endPoint.Y - 1, pointSize, pointSize));
					}
				}
				colourIndex++;
			}
		}

		private static readonly Color axesColor = Color.White;

		private static void DrawAxesOnImage(Bitmap bitmap, AxisMeasurement[] axes, Graphics unwrappedImageGraphics)
		{
			// A null axes array is how the caller turns axis drawing off.
			if (axes == null) return;

			foreach (AxisMeasurement currentAxis in axes)
			{
				using (Pen currentPen = new Pen(axesColor, 2))
				{
					if (unwrappedImageGraphics != null)
					{
						// Some extent methods describe the wound by a rectangle and are drawn as
						// dashed boxes; the others draw the length and width as two crossing solid
						// lines.
						if (RectangularAxisMethod(currentAxis))
						{

							currentPen.DashStyle = DashStyle.Dash;
							currentPen.DashPattern = new float[] { 10, 10 };

							var rectanglePoints = GetRectanglePointsInOrder(currentAxis, bitmap);
							unwrappedImageGraphics.DrawLine(currentPen, rectanglePoints[0].X, rectanglePoints[0].Y, rectanglePoints[1].X, rectanglePoints[1].Y);
							unwrappedImageGraphics.DrawLine(currentPen, rectanglePoints[1].X, rectanglePoints[1].Y, rectanglePoints[2].X, rectanglePoints[2].Y);
							unwrappedImageGraphics.DrawLine(currentPen, rectanglePoints[2].X, rectanglePoints[2].Y, rectanglePoints[3].X, rectanglePoints[3].Y);
							unwrappedImageGraphics.DrawLine(currentPen, rectanglePoints[3].X, rectanglePoints[3].Y, rectanglePoints[0].X, rectanglePoints[0].Y);
						}
						else
						{
							currentPen.DashStyle = DashStyle.Solid;
							PointF startLenghtPointInImage = new PointF(currentAxis.LengthStart.X * bitmap.Width, currentAxis.LengthStart.Y * bitmap.Height);
							PointF endLenghtPointInImage = new PointF(currentAxis.LengthEnd.X * bitmap.Width, currentAxis.LengthEnd.Y * bitmap.Height);
							PointF startWidthPointInImage = new PointF(currentAxis.WidthStart.X * bitmap.Width, currentAxis.WidthStart.Y * bitmap.Height);
							PointF endWidthPointInImage = new PointF(currentAxis.WidthEnd.X * bitmap.Width, currentAxis.WidthEnd.Y * bitmap.Height);
							unwrappedImageGraphics.DrawLine(currentPen, startLenghtPointInImage.X, startLenghtPointInImage.Y, endLenghtPointInImage.X, endLenghtPointInImage.Y);
							unwrappedImageGraphics.DrawLine(currentPen, startWidthPointInImage.X, startWidthPointInImage.Y, endWidthPointInImage.X, endWidthPointInImage.Y);
						}
					}
				}
			}
		}

		/// <summary>
		/// These extent methods are drawn as dashed bounding rectangles instead of crossing lines.
		/// </summary>
		private static bool RectangularAxisMethod(AxisMeasurement item)
		{
			return item.AxisExtentMethod == ExtentMethod.SmallestRectangle
				|| item.AxisExtentMethod == ExtentMethod.NorthSouthEastWestRectangle_NorthSouthIsLength
				|| item.AxisExtentMethod == ExtentMethod.NorthSouthEastWestRectangle_EastWestIsLength;
		}

		/// <summary>
		/// Builds the four corners of the dashed bounding rectangle in drawing order: two edges run
		/// parallel to one axis through each endpoint of the other axis. The corners go round the
		/// rectangle, so the four lines drawn from consecutive corners form an outline rather than
		/// a crossed shape.
		/// </summary>
		private static PointF[] GetRectanglePointsInOrder(AxisMeasurement axisMeasurement, Bitmap bitmap)
		{
			PointF[] point1;
			PointF[] point2;
			// When the length axis is vertical its X difference is zero, so the slope in
			// GetRectangleEdgePoints cannot be taken from it. In that case the edges are built
			// parallel to the width axis through the length endpoints instead.
			if (axisMeasurement.LengthStart.X - axisMeasurement.LengthEnd.X != 0)
			{
				point1 = GetRectangleEdgePoints(axisMeasurement.LengthStart, axisMeasurement.LengthEnd, axisMeasurement.WidthStart, bitmap);
				point2 = GetRectangleEdgePoints(axisMeasurement.LengthStart, axisMeasurement.LengthEnd, axisMeasurement.WidthEnd, bitmap);
			}
			else
			{
				point1 = GetRectangleEdgePoints(axisMeasurement.WidthStart, axisMeasurement.WidthEnd, axisMeasurement.LengthStart, bitmap);
				point2 = GetRectangleEdgePoints(axisMeasurement.WidthStart, axisMeasurement.WidthEnd, axisMeasurement.LengthEnd, bitmap);
			}

			// Point1 runs start to end and point2 runs start to end in the same direction, so
			// point2 is reversed to close the loop.
			return new PointF[] { point1[0], point1[1], point2[1], point2[0] };
		}

		/// <summary>
		/// Returns a segment as long as the parallel axis, centred on the given endpoint of the
		/// other axis, in pixels. The inputs are relative (0 to 1) and are scaled only at the end.
		/// For example, a parallel axis from (0.2, 0.3) to (0.6, 0.5) gives x = 0.4, y = 0.2 and a
		/// slope of 0.5. Around an endpoint (0.5, 0.1) this yields (0.3, 0.0) to (0.7, 0.2) before
		/// scaling.
		/// </summary>
		private static PointF[] GetRectangleEdgePoints(PointF parallelAxisStart, PointF parallelAxisEnd, PointF endpointOnOtherAxis, Bitmap bitmap)
		{
			float x = Math.Abs(parallelAxisStart.X - parallelAxisEnd.X);
			float y = Math.Abs(parallelAxisStart.Y - parallelAxisEnd.Y);
			// Only the sign of the slope is used, to choose whether Y rises or falls as X
			// increases.
			float tan = (parallelAxisStart.Y - parallelAxisEnd.Y) / (parallelAxisStart.X - parallelAxisEnd.X);

			// A non-negative slope pairs the smaller X with the smaller Y; a negative slope pairs
			// it with the larger Y.
			PointF startPoint = new PointF((endpointOnOtherAxis.X - (x / 2)) * bitmap.Width, (endpointOnOtherAxis.Y + (tan >= 0 ? -(y / 2) : (y / 2))) * bitmap.Height);
			PointF endPoint = new PointF((endpointOnOtherAxis.X + (x / 2)) * bitmap.Width, (endpointOnOtherAxis.Y + (tan >= 0 ? (y / 2) : -(y / 2))) * bitmap.Height);

			return new PointF[] { startPoint, endPoint };
		}

		/// <summary>
		/// Images wider than 500 pixels get a 2-pixel pen and smaller ones get a 0.5-pixel pen, so
		/// lines stay in proportion to the picture.
		/// </summary>
		private static Pen CreateAnnotationPen(Image image, Color color)
		{
			return new Pen(color, image.Width > 500 ? 2 : 0.5f);
		}

		/// <summary>
		/// Draws the current image measurements on top of the clinical image, then returns it
		/// for drawing it to screen.
		/// </summary>
		/// <param name="width">The width in pixels.</param>
		/// <param name="height">The height in pixels.</param>
		/// <param name="measurements">The measurements associated with this scan (null if no measurements need to be included).</param>
		/// <param name="sdr">Scan Data Record from which we get clinical image</param>
		/// <param name="drawLasers">Draw current laser positions</param>
		/// <param name="drawDetections">Draw laser detections if true. False otherwise</param>
		/// <param name="drawOutlines">Draw the current outlines if true. False otherwise.</param>
		/// <param name="drawRulers">How should any rulers be drawn?</param>
		/// <param name="drawAxes">Draw all the axes if true. False otherwise.</param>
		/// <returns>The annotated image.</returns>
		public static Bitmap DrawImageWithMeasurements(int width, int height, Measurements measurements, Processing.ScanDataRecord.IScanDataRecord sdr, bool drawLasers, bool drawDetections, bool drawOutlines, RulerDrawMode drawRulers, bool drawAxes)
		{
			// Passes false for the per-laser colour option.
			return DrawImageWithMeasurements(width, height, measurements, sdr, drawLasers, drawDetections, drawOutlines, drawRulers, drawAxes, false);
		}

		/// <summary>
		/// Draws the current image measurements on top of the clinical image, then returns it
		/// for drawing it to screen.
		/// </summary>
		/// <param name="width">The width in pixels.</param>
		/// <param name="height">The height in pixels.</param>
		/// <param name="measurements">The measurements associated with this scan (null if no measurements need to be included).</param>
		/// <param name="sdr">Scan Data Record from which we get clinical image</param>
		/// <param name="drawLasers">Draw current laser positions</param>
		/// <param name="drawDetections">Draw laser detections if true. False otherwise</param>
		/// <param name="drawOutlines">Draw the current outlines if true. False otherwise.</param>
		/// <param name="drawRulers">How should any rulers be drawn?</param>
		/// <param name="drawAxes">Draw all the axes if true. False otherwise.</param>
		/// <param name="differentColorPerLaser">Not used.</param>
		/// <returns>The annotated image.</returns>
		public static Bitmap DrawImageWithMeasurements(int width, int height, Measurements measurements, Processing.ScanDataRecord.IScanDataRecord sdr, bool drawLasers, bool drawDetections, bool drawOutlines, RulerDrawMode drawRulers, bool drawAxes, bool differentColorPerLaser)
		{
			////Extract the clinical image:
			Bitmap bitmap = sdr.DrawImage(new Processing.ScanDataRecord.SdrDrawOption
			{
				Width = width,
				Height = height,
				Laser = drawLasers,
				LaserDetection = drawDetections
			});

			////Draw measurements on the clinical image, now we've extracted it:
			if (measurements != null)
			{
				////Draw the outlines. Do so before the other measurements so they are drawn on top of the wounds.
				if (drawOutlines)
				{
					// Outlines are drawn first, so the rulers and axes drawn afterwards appear on
					// top of them.
					DrawOutlinesOnImage(bitmap, Patient.WoundOutlineColor, measurements.Outlines);
				}

				////Draw the rulers and axes:
				if (drawRulers != RulerDrawMode.None || drawAxes)
				{
					// When axes are off, null is passed so that DrawAxesOnImage draws nothing,
					// while the rulers can still be drawn.
					DrawRulersAndAxesOnImage(bitmap, Patient.WoundOutlineColor, drawRulers, measurements.Rulers,
						drawAxes ? measurements.Axes : null);
				}
			}

			// The caller owns the returned bitmap and is responsible for disposing it.
			return bitmap;
		}
	}
}
