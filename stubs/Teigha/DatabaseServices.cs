// Stand-in for the Teigha.NET database (Teigha.DatabaseServices): model space, text styles and transactions in memory, with DXF in and out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using Color = Teigha.Colors.Color;

namespace Teigha.DatabaseServices
{
	public enum OpenMode
	{
		ForRead,
		ForWrite
	}

	// Values of the DXF header variable $INSUNITS.
	public enum UnitsValue
	{
		Undefined = 0,
		Millimeters = 4,
		Mils = 9
	}

	public struct ObjectId
	{
		private readonly DBObject target;

		internal ObjectId(DBObject target)
		{
			this.target = target;
		}

		/// <summary>
		/// The mode is ignored in this stub, and a default ObjectId gives null here, whereas Teigha
		/// throws for a null id.
		/// </summary>
		public DBObject GetObject(OpenMode mode)
		{
			return target;
		}
	}

	public abstract class DBObject : IDisposable
	{
		public ObjectId ObjectId => new ObjectId(this);

		public void Dispose()
		{
		}
	}

	public class Database : IDisposable
	{
		private readonly BlockTableRecord modelSpace = new BlockTableRecord();
		private readonly TextStyleTable textStyles = new TextStyleTable();

		public Database()
		{
			TransactionManager = new TransactionManager(modelSpace);
		}

		public UnitsValue Insunits { get; set; }

		public ObjectId CurrentSpaceId => modelSpace.ObjectId;

		public ObjectId TextStyleTableId => textStyles.ObjectId;

		public TransactionManager TransactionManager { get; }

		// Writes ASCII DXF with the given number of decimals; the stand-in writes no thumbnail.
		public void DxfOut(string fileName, int precision, bool saveThumbnailImage)
		{
			DxfFile.Write(fileName, precision, Insunits, textStyles.Records, modelSpace.Entities);
		}

		// Reads an ASCII DXF into model space; throws when the file is not DXF. The stand-in keeps no log.
		public void DxfIn(string fileName, string logFileName)
		{
			Insunits = DxfFile.Read(fileName, modelSpace);
		}

		public void Dispose()
		{
		}
	}

	public class TransactionManager
	{
		private readonly BlockTableRecord modelSpace;

		internal TransactionManager(BlockTableRecord modelSpace)
		{
			this.modelSpace = modelSpace;
		}

		public Transaction StartTransaction()
		{
			return new Transaction(modelSpace);
		}
	}

	public class Transaction : IDisposable
	{
		private readonly BlockTableRecord modelSpace;
		private readonly List<DBObject> created = new List<DBObject>();
		private bool committed;

		internal Transaction(BlockTableRecord modelSpace)
		{
			this.modelSpace = modelSpace;
		}

		public void AddNewlyCreatedDBObject(DBObject obj, bool add)
		{
			if (add)
			{
				created.Add(obj);
			}
		}

		public void Commit()
		{
			committed = true;
		}

		// Ending a transaction that was not committed takes back the entities it added.
		public void Dispose()
		{
			// Only entities passed to AddNewlyCreatedDBObject are removed, and only from model
			// space, while aborting in Teigha undoes every change the transaction made.
			if (!committed)
			{
				modelSpace.Entities.RemoveAll(created.Contains);
			}
		}
	}

	public class BlockTableRecord : DBObject, IEnumerable<ObjectId>
	{
		internal readonly List<Entity> Entities = new List<Entity>();

		/// <summary>
		/// Returns nothing in this stub, unlike Teigha, which returns the new entity's ObjectId.
		/// </summary>
		public void AppendEntity(Entity entity)
		{
			Entities.Add(entity);
		}

		public IEnumerator<ObjectId> GetEnumerator()
		{
			return Entities.Select(entity => entity.ObjectId).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class TextStyleTable : DBObject
	{
		internal readonly List<TextStyleTableRecord> Records = new List<TextStyleTableRecord>();

		/// <summary>
		/// This stub accepts duplicate names and returns nothing, whereas Teigha rejects a name
		/// already in the table and returns the record's ObjectId.
		/// </summary>
		public void Add(TextStyleTableRecord record)
		{
			Records.Add(record);
		}
	}

	public class TextStyleTableRecord : DBObject
	{
		public string Name { get; set; }

		public double TextSize { get; set; }

		public FontDescriptor Font { get; set; }
	}

	public abstract class Entity : DBObject
	{
		public Color Color { get; set; } = Color.FromColor(System.Drawing.Color.Black);

		public double Thickness { get; set; }
	}

	public class Line : Entity
	{
		public Line(Point3d startPoint, Point3d endPoint)
		{
			StartPoint = startPoint;
			EndPoint = endPoint;
		}

		public Point3d StartPoint { get; }

		public Point3d EndPoint { get; }
	}

	public class Arc : Entity
	{
		// Angles in radians, counterclockwise from the X axis.
		public Arc(Point3d center, double radius, double startAngle, double endAngle)
		{
			Center = center;
			Radius = radius;
			StartAngle = startAngle;
			EndAngle = endAngle;
		}

		public Point3d Center { get; set; }

		public double Radius { get; }

		public double StartAngle { get; }

		public double EndAngle { get; }
	}

	public class Solid : Entity
	{
		private readonly Point3d[] points;

		public Solid(Point3d pointAt0, Point3d pointAt1, Point3d pointAt2, Point3d pointAt3)
		{
			points = new[] { pointAt0, pointAt1, pointAt2, pointAt3 };
		}

		public Point3d GetPointAt(short index)
		{
			return points[index];
		}
	}

	public class Ellipse : Entity
	{
		public Ellipse(Point3d center, Vector3d unitNormal, Vector3d majorAxis, double radiusRatio, double startAngle, double endAngle)
		{
			Center = center;
			Normal = unitNormal;
			MajorAxis = majorAxis;
			RadiusRatio = radiusRatio;
			StartAngle = startAngle;
			EndAngle = endAngle;
		}

		public Point3d Center { get; }

		public Vector3d Normal { get; }

		public Vector3d MajorAxis { get; }

		public double RadiusRatio { get; }

		public double StartAngle { get; }

		public double EndAngle { get; }
	}

	public class DBText : Entity
	{
		public Point3d Position { get; set; }

		public double Height { get; set; }

		// Radians, counterclockwise.
		public double Rotation { get; set; }

		public string TextString { get; set; }

		public ObjectId TextStyleId { get; set; }
	}
}
