/*
 * Loads a DXF file into a Teigha Database and turns each entity of its current space into a host
 * drawing item, in points. The calls must come in order. ReadDocument comes first; it disposes any
 * earlier database and keeps the new one. GetDatabaseSettings and ReadAndTranslateToNativeObjects
 * then read that database, and Dispose frees it. Translate maps lines, arcs, solids, ellipses and
 * texts. It gives null for any other entity, and the caller drops those.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Melnotro.Designer.PcbDrawing.Contracts;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using FontStyle = Melnotro.Designer.PcbDrawing.Contracts.FontStyle;

namespace Melnotro.Designer.PcbDrawing
{
	/// <summary>
	/// Reads a DXF file and translates its model-space entities into drawing items, in points.
	/// </summary>
	public class DxfReader : IDisposable
	{
		/// <summary>
		/// Nothing in this class fills this field. It is null until a composition service satisfies
		/// the reader's imports, and ReadAndTranslateToNativeObjects needs it.
		/// </summary>
		[Import]
		private IUiService uiService;

		private Database database;

		public bool ReadDocument(string fileName)
		{
			database?.Dispose();
			database = new Database();
			// Any exception from DxfIn gives false. The new, empty database then stays in place.
			try
			{
				database.DxfIn(fileName, null);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public DxfDatabaseSettings GetDatabaseSettings()
		{
			// The units come from the header's Insunits. The dialog uses them only to choose
			// between mils and millimetres.
			return new DxfDatabaseSettings { Units = database.Insunits };
		}

		public IEnumerable<DrawingDocumentItem> ReadAndTranslateToNativeObjects(DrawingDocument document, DxfImportSettings importSettings, UiProgressData progressData)
		{
			var items = new List<DrawingDocumentItem>();
			// GetObject needs an open transaction. Nothing is written, so ending it uncommitted
			// when it is disposed loses nothing.
			using (database.TransactionManager.StartTransaction())
			{
				var modelSpace = (BlockTableRecord)database.CurrentSpaceId.GetObject(OpenMode.ForRead);
				// The ids are listed once up front so their count is known for the progress
				// reports.
				List<ObjectId> ids = modelSpace.ToList();
				for (int i = 0; i < ids.Count; i++)
				{
					// Progress is reported before each entity. For 50 entities it runs from 0 of
					// 50 to 49 of 50.
					uiService.ReportProgress(progressData, "Translating DXF entities...", i, ids.Count);
					DrawingDocumentItem item = Translate((Entity)ids[i].GetObject(OpenMode.ForRead), document, importSettings);
					if (item != null)
					{
						items.Add(item);
					}
				}
			}
			return items;
		}

		public void Dispose()
		{
			database?.Dispose();
		}

		/// <summary>
		/// The inverse of the export: x × PointsPerUnit, y × −PointsPerUnit. Entity kinds that the export doesn't write are skipped.
		/// </summary>
		private static DrawingDocumentItem Translate(Entity entity, DrawingDocument document, DxfImportSettings importSettings)
		{
			// The y axis is flipped because DXF y grows upwards and the drawing's y grows
			// downwards. With 2.835 points per unit, (10, 5) becomes (28.35, -14.17).
			double scale = importSettings.PointsPerUnit;
			Point ToPoint(Point3d point) => new Point(point.X * scale, -point.Y * scale);

			System.Drawing.Color entityColor = entity.Color.ColorValue;
			Color color = Color.FromArgb(entityColor.A, entityColor.R, entityColor.G, entityColor.B);
			// A positive Thickness is scaled like a coordinate. Zero takes the dialog's default
			// width, which is already in points and is not scaled again.
			var lineStyle = new LineStyle
			{
				Color = color,
				Thickness = entity.Thickness > 0 ? entity.Thickness * scale : importSettings.DefaultLineWidth
			};

			switch (entity)
			{
				case Line line:
					return new LineItem(document, ToPoint(line.StartPoint), ToPoint(line.EndPoint), lineStyle);

				case Arc arc:
					// OnArc gives a point on the circle in file coordinates. ToPoint flips and
					// scales it afterwards.
					Point3d OnArc(double angle) => new Point3d(arc.Center.X + arc.Radius * Math.Cos(angle), arc.Center.Y + arc.Radius * Math.Sin(angle), 0);
					// The sweep is brought into [0, 2π). A start of 350° and an end of 10° give
					// -340°, floor(-340/360) = -1, so +360 gives 20°, which is not a large arc.
					// Equal angles give 0.
					double sweep = arc.EndAngle - arc.StartAngle;
					sweep -= Math.Floor(sweep / (2 * Math.PI)) * 2 * Math.PI;
					return new ArcItem(document, ToPoint(OnArc(arc.StartAngle)), ToPoint(OnArc(arc.EndAngle)), arc.Radius * scale, sweep > Math.PI, lineStyle);

				case Solid solid:
					// A solid's corners go 0, 1, 3, 2 round its outline.
					List<Point> corners = new short[] { 0, 1, 3, 2 }.Select(index => ToPoint(solid.GetPointAt(index))).ToList();
					// A solid becomes a filled polygon with no outline, in the entity's colour.
					return new PolygonItem(document, corners, new FillStyle { Color = color });

				case Ellipse ellipse:
					// The major radius is the length of the major axis vector in x and y, scaled.
					// The minor radius is that length times RadiusRatio.
					double major = Math.Sqrt(ellipse.MajorAxis.X * ellipse.MajorAxis.X + ellipse.MajorAxis.Y * ellipse.MajorAxis.Y) * scale;
					double minor = major * ellipse.RadiusRatio;
					// An EllipseItem has only horizontal and vertical radii, so the major radius
					// goes to whichever of these the axis is closer to. An axis of (3, 4) with
					// ratio 0.5 and scale 1 gives Size(2.5, 5).
					Size radius = Math.Abs(ellipse.MajorAxis.X) >= Math.Abs(ellipse.MajorAxis.Y) ? new Size(major, minor) : new Size(minor, major);
					return new EllipseItem(document, ToPoint(ellipse.Center), radius, lineStyle);

				case DBText text:
					// The export writes a text's height as its size × GetFactor, so divide that back out.
					var font = new FontStyle { FamilyName = importSettings.FontFamily };
					font.Size = text.Height * scale / Importers.Implementation.DxfDrawingContextWrapper.GetFactor(font);
					// DXF rotation is in radians, counterclockwise. TextItem takes degrees
					// clockwise, so π/2 becomes -90.
					return new TextItem(document, text.TextString, ToPoint(text.Position), font, color, -text.Rotation * 180 / Math.PI);

				default:
					// Only a null item is left out of the list.
					return null;
			}
		}
	}
}
