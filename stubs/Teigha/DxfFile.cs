// Part of the Teigha.NET stand-in: the ASCII DXF that Database.DxfOut writes and Database.DxfIn reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Teigha.Geometry;
using Color = Teigha.Colors.Color;
using DrawingColor = System.Drawing.Color;

namespace Teigha.DatabaseServices
{
	internal static class DxfFile
	{
		private const string DefaultStyleName = "STANDARD";
		private const int ItalicFontFlag = 0x1000000;
		private const int BoldFontFlag = 0x2000000;

		// The standard index colours 1 to 7; 7 (white on a dark screen) is black on the white sheet.
		private static readonly DrawingColor[] IndexColors =
		{
			DrawingColor.Red, DrawingColor.Yellow, DrawingColor.Lime, DrawingColor.Cyan, DrawingColor.Blue, DrawingColor.Magenta, DrawingColor.Black
		};

		public static void Write(string fileName, int precision, UnitsValue units, List<TextStyleTableRecord> styles, List<Entity> entities)
		{
			using (var writer = new StreamWriter(fileName))
			{
				void Pair(int code, object value)
				{
					writer.WriteLine(code);
					writer.WriteLine(value is double number
						? number.ToString("F" + precision, CultureInfo.InvariantCulture)
						: Convert.ToString(value, CultureInfo.InvariantCulture));
				}

				void Coordinates(int code, double x, double y, double z)
				{
					Pair(code, x);
					Pair(code + 10, y);
					Pair(code + 20, z);
				}

				// Only a HEADER with two variables, the STYLE table and ENTITIES are written, with
				// no handles, layer table or blocks, whereas Teigha's DxfOut writes the whole
				// database.
				Pair(0, "SECTION");
				Pair(2, "HEADER");
				Pair(9, "$ACADVER");
				Pair(1, "AC1009");
				Pair(9, "$INSUNITS");
				Pair(70, (int)units);
				Pair(0, "ENDSEC");

				Pair(0, "SECTION");
				Pair(2, "TABLES");
				Pair(0, "TABLE");
				Pair(2, "STYLE");
				Pair(70, styles.Count);
				foreach (TextStyleTableRecord style in styles)
				{
					Pair(0, "STYLE");
					Pair(2, style.Name);
					Pair(70, 0);
					Pair(40, style.TextSize);
					Pair(41, 1.0);
					Pair(50, 0.0);
					Pair(71, 0);
					Pair(42, style.TextSize);
					Pair(3, style.Font.TypeFace);
					Pair(4, "");
					Pair(1001, "ACAD");
					Pair(1000, style.Font.TypeFace);
					Pair(1071, (style.Font.Italic ? ItalicFontFlag : 0) | (style.Font.Bold ? BoldFontFlag : 0));
				}
				Pair(0, "ENDTAB");
				Pair(0, "ENDSEC");

				Pair(0, "SECTION");
				Pair(2, "ENTITIES");
				foreach (Entity entity in entities)
				{
					DrawingColor color = entity.Color.ColorValue;
					Pair(0, entity switch
					{
						Line _ => "LINE",
						Arc _ => "ARC",
						Solid _ => "SOLID",
						Ellipse _ => "ELLIPSE",
						_ => "TEXT"
					});
					Pair(8, "0");
					if (entity.Thickness != 0)
					{
						Pair(39, entity.Thickness);
					}
					Pair(420, (color.R << 16) | (color.G << 8) | color.B);

					switch (entity)
					{
						case Line line:
							Coordinates(10, line.StartPoint.X, line.StartPoint.Y, line.StartPoint.Z);
							Coordinates(11, line.EndPoint.X, line.EndPoint.Y, line.EndPoint.Z);
							break;

						case Arc arc:
							Coordinates(10, arc.Center.X, arc.Center.Y, arc.Center.Z);
							Pair(40, arc.Radius);
							Pair(50, ToDegrees(arc.StartAngle));
							Pair(51, ToDegrees(arc.EndAngle));
							break;

						case Solid solid:
							for (short i = 0; i < 4; i++)
							{
								Point3d point = solid.GetPointAt(i);
								Coordinates(10 + i, point.X, point.Y, point.Z);
							}
							break;

						case Ellipse ellipse:
							Coordinates(10, ellipse.Center.X, ellipse.Center.Y, ellipse.Center.Z);
							Coordinates(11, ellipse.MajorAxis.X, ellipse.MajorAxis.Y, ellipse.MajorAxis.Z);
							Coordinates(210, ellipse.Normal.X, ellipse.Normal.Y, ellipse.Normal.Z);
							Pair(40, ellipse.RadiusRatio);
							Pair(41, ellipse.StartAngle);
							Pair(42, ellipse.EndAngle);
							break;

						case DBText text:
							Coordinates(10, text.Position.X, text.Position.Y, text.Position.Z);
							Pair(40, text.Height);
							Pair(1, text.TextString);
							Pair(50, ToDegrees(text.Rotation));
							Pair(7, (text.TextStyleId.GetObject(OpenMode.ForRead) as TextStyleTableRecord)?.Name ?? DefaultStyleName);
							break;
					}
				}
				Pair(0, "ENDSEC");
				Pair(0, "EOF");
			}
		}

		// Adds the LINE, ARC, SOLID, ELLIPSE and TEXT entities of the file to model space and gives its $INSUNITS.
		public static UnitsValue Read(string fileName, BlockTableRecord modelSpace)
		{
			string[] lines = File.ReadAllLines(fileName);
			var pairs = new List<(int Code, string Value)>();
			for (int i = 0; i + 1 < lines.Length; i += 2)
			{
				if (!int.TryParse(lines[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int code))
				{
					throw new InvalidDataException($"'{fileName}' is not a DXF file: line {i + 1} is not a group code.");
				}
				pairs.Add((code, code == 1 ? lines[i + 1] : lines[i + 1].Trim()));
			}
			if (pairs.Count == 0 || pairs[pairs.Count - 1] != (0, "EOF"))
			{
				throw new InvalidDataException($"'{fileName}' is not a DXF file: it does not end with EOF.");
			}

			// The TABLES section of the file is skipped, so no styles are loaded, and a TEXT keeps
			// a default TextStyleId whatever its group 7 names; Teigha's DxfIn loads the style
			// table and links each text to its style.
			var units = UnitsValue.Undefined;
			string section = null;
			for (int i = 0; i < pairs.Count; i++)
			{
				(int code, string value) = pairs[i];
				if (code == 0 && value == "SECTION")
				{
					section = pairs[i + 1].Value;
				}
				else if (section == "HEADER" && code == 9 && value == "$INSUNITS")
				{
					units = (UnitsValue)int.Parse(pairs[i + 1].Value, CultureInfo.InvariantCulture);
				}
				else if (section == "ENTITIES" && code == 0)
				{
					var groups = new Dictionary<int, string>();
					for (int j = i + 1; j < pairs.Count && pairs[j].Code != 0; j++)
					{
						groups[pairs[j].Code] = pairs[j].Value;
					}

					Entity entity = CreateEntity(value, groups);
					if (entity != null)
					{
						modelSpace.AppendEntity(entity);
					}
				}
			}
			return units;
		}

		private static Entity CreateEntity(string type, Dictionary<int, string> groups)
		{
			double Number(int code) => groups.TryGetValue(code, out string text) ? double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture) : 0;
			Point3d Point(int code) => new Point3d(Number(code), Number(code + 10), Number(code + 20));
			Vector3d Vector(int code) => new Vector3d(Number(code), Number(code + 10), Number(code + 20));

			Entity entity;
			switch (type)
			{
				case "LINE":
					entity = new Line(Point(10), Point(11));
					break;

				case "ARC":
					entity = new Arc(Point(10), Number(40), ToRadians(Number(50)), ToRadians(Number(51)));
					break;

				case "SOLID":
					// A triangle leaves out the fourth point, which is then the third.
					entity = new Solid(Point(10), Point(11), Point(12), Point(groups.ContainsKey(13) ? 13 : 12));
					break;

				case "ELLIPSE":
					var normal = groups.ContainsKey(230) ? Vector(210) : new Vector3d(0, 0, 1);
					entity = new Ellipse(Point(10), normal, Vector(11), Number(40), Number(41), Number(42));
					break;

				case "TEXT":
					entity = new DBText
					{
						Position = Point(10),
						Height = Number(40),
						Rotation = ToRadians(Number(50)),
						TextString = groups.TryGetValue(1, out string text) ? text : ""
					};
					break;

				default:
					return null;
			}

			entity.Thickness = Number(39);
			if (groups.TryGetValue(420, out string trueColor))
			{
				int rgb = int.Parse(trueColor, CultureInfo.InvariantCulture);
				entity.Color = Color.FromColor(DrawingColor.FromArgb(255, DrawingColor.FromArgb(rgb)));
			}
			else if (groups.TryGetValue(62, out string index) && int.TryParse(index, out int colorIndex) && colorIndex >= 1 && colorIndex <= IndexColors.Length)
			{
				entity.Color = Color.FromColor(IndexColors[colorIndex - 1]);
			}
			return entity;
		}

		private static double ToDegrees(double radians)
		{
			return radians * 180 / Math.PI;
		}

		private static double ToRadians(double degrees)
		{
			return degrees * Math.PI / 180;
		}
	}
}
