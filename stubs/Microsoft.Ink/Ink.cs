// Stand-in for the Tablet PC ink platform (Microsoft.Ink) and its pen device, which can't be had
// here: the mouse is the pen and the only tablet. It holds just the members RecognizeSignature calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Microsoft.Ink
{
	public delegate void InkCollectorStrokeEventHandler(object sender, InkCollectorStrokeEventArgs e);
	public delegate void InkCollectorNewPacketsEventHandler(object sender, InkCollectorNewPacketsEventArgs e);
	public delegate void InkCollectorTabletAddedEventHandler(object sender, InkCollectorTabletAddedEventArgs e);

	public class InkCollectorStrokeEventArgs : EventArgs
	{
	}

	public class InkCollectorNewPacketsEventArgs : EventArgs
	{
	}

	public class InkCollectorTabletAddedEventArgs : EventArgs
	{
		public InkCollectorTabletAddedEventArgs(Tablet tablet)
		{
			Tablet = tablet;
		}

		public Tablet Tablet { get; private set; }
	}

	public enum BoundingBoxMode { PointsOnly }

	public enum PersistenceFormat { InkSerializedFormat, Base64InkSerializedFormat }

	[Flags]
	public enum TabletHardwareCapabilities { Integrated = 1, CursorMustTouch = 2, HardProximity = 4, CursorsHavePhysicalIds = 8 }

	public enum TabletPropertyMetricUnit { Default, Inches, Seconds }

	public struct TabletPropertyMetrics
	{
		public int Minimum;
		public int Maximum;
		public float Resolution;
		public TabletPropertyMetricUnit Units;
	}

	/// <summary>
	/// Packet property ids of the stand-in's own.
	/// </summary>
	public static class PacketProperty
	{
		public static readonly Guid X = new Guid("7a1e0a01-0000-4000-8000-000000000001");
		public static readonly Guid Y = new Guid("7a1e0a01-0000-4000-8000-000000000002");
		public static readonly Guid Z = new Guid("7a1e0a01-0000-4000-8000-000000000003");
		public static readonly Guid PacketStatus = new Guid("7a1e0a01-0000-4000-8000-000000000004");
		public static readonly Guid TimerTick = new Guid("7a1e0a01-0000-4000-8000-000000000005");
		public static readonly Guid SerialNumber = new Guid("7a1e0a01-0000-4000-8000-000000000006");
		public static readonly Guid NormalPressure = new Guid("7a1e0a01-0000-4000-8000-000000000007");
		public static readonly Guid TangentPressure = new Guid("7a1e0a01-0000-4000-8000-000000000008");
		public static readonly Guid ButtonPressure = new Guid("7a1e0a01-0000-4000-8000-000000000009");
		public static readonly Guid XTiltOrientation = new Guid("7a1e0a01-0000-4000-8000-00000000000a");
		public static readonly Guid YTiltOrientation = new Guid("7a1e0a01-0000-4000-8000-00000000000b");
		public static readonly Guid AzimuthOrientation = new Guid("7a1e0a01-0000-4000-8000-00000000000c");
		public static readonly Guid AltitudeOrientation = new Guid("7a1e0a01-0000-4000-8000-00000000000d");
		public static readonly Guid TwistOrientation = new Guid("7a1e0a01-0000-4000-8000-00000000000e");
		public static readonly Guid PitchRotation = new Guid("7a1e0a01-0000-4000-8000-00000000000f");
		public static readonly Guid RollRotation = new Guid("7a1e0a01-0000-4000-8000-000000000010");
		public static readonly Guid YawRotation = new Guid("7a1e0a01-0000-4000-8000-000000000011");
	}

	/// <summary>
	/// One stroke: a packet for each pointer position of a left-button drag.
	/// </summary>
	public class Stroke
	{
		internal static readonly Guid[] Description = { PacketProperty.X, PacketProperty.Y, PacketProperty.TimerTick };
		private readonly List<int>[] values = { new List<int>(), new List<int>(), new List<int>() };

		public Guid[] PacketDescription
		{
			get { return (Guid[])Description.Clone(); }
		}

		public int[] GetPacketValuesByProperty(Guid id)
		{
			int index = Array.IndexOf(Description, id);
			if (index < 0)
				throw new ArgumentException("The stroke has no such packet property.", "id");
			return values[index].ToArray();
		}

		internal int Count
		{
			get { return values[0].Count; }
		}

		/// <summary>
		/// X and Y are the mouse position in the control's client pixels, so a drag from (10,20) to
		/// (40,30) spans 30 units in X; Microsoft.Ink records packet X and Y in ink space, in
		/// HIMETRIC units of 0.01 mm, so any figure derived from them differs by that scale.
		/// </summary>
		internal void Add(int x, int y, int tick)
		{
			values[0].Add(x);
			values[1].Add(y);
			values[2].Add(tick);
		}

		internal Point this[int i]
		{
			get { return new Point(values[0][i], values[1][i]); }
		}

		/// <summary>
		/// Draws the segments that end at packets from..Count-1.
		/// </summary>
		internal void Draw(Graphics g, int from)
		{
			for (int i = Math.Max(from, 1); i < Count; i++)
				g.DrawLine(Pens.Black, this[i - 1], this[i]);
		}
	}

	public class Strokes : IEnumerable
	{
		internal readonly List<Stroke> List = new List<Stroke>();

		public int Count
		{
			get { return List.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return List.GetEnumerator();
		}
	}

	public class Ink
	{
		private readonly Strokes strokes = new Strokes();

		public Strokes Strokes
		{
			get { return strokes; }
		}

		/// <summary>
		/// Encloses every packet point: Left/Top are the least X/Y and Width/Height span up to the
		/// greatest, both ends included. No ink gives an empty rectangle.
		/// </summary>
		public Rectangle GetBoundingBox(BoundingBoxMode mode)
		{
			// The mode argument is not read and the box comes out in the same pixels as the
			// packets; Microsoft.Ink gives this box in HIMETRIC ink space units.
			int left = int.MaxValue, top = int.MaxValue, right = int.MinValue, bottom = int.MinValue;
			foreach (Stroke stroke in strokes.List)
				for (int i = 0; i < stroke.Count; i++)
				{
					Point p = stroke[i];
					left = Math.Min(left, p.X);
					top = Math.Min(top, p.Y);
					right = Math.Max(right, p.X);
					bottom = Math.Max(bottom, p.Y);
				}
			if (left > right)
				return Rectangle.Empty;
			return new Rectangle(left, top, right - left + 1, bottom - top + 1);
		}

		/// <summary>
		/// The stand-in's own format: the stroke count, then for each stroke its packet count and
		/// each point's X and Y, as little-endian 32-bit integers. The Base64 form is that text in
		/// ASCII bytes.
		/// </summary>
		public byte[] Save(PersistenceFormat format)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(strokes.Count);
			foreach (Stroke stroke in strokes.List)
			{
				writer.Write(stroke.Count);
				for (int i = 0; i < stroke.Count; i++)
				{
					writer.Write(stroke[i].X);
					writer.Write(stroke[i].Y);
				}
			}
			writer.Flush();
			byte[] data = stream.ToArray();
			if (format == PersistenceFormat.Base64InkSerializedFormat)
				return Encoding.ASCII.GetBytes(Convert.ToBase64String(data));
			return data;
		}
	}

	/// <summary>
	/// Collects the mouse's left-button drags on the control behind the handle as strokes and
	/// draws them on it.
	/// </summary>
	public class InkCollector : IDisposable
	{
		private readonly Control control;
		private readonly Ink ink = new Ink();
		private Microsoft.Ink.Stroke current;

		public event InkCollectorStrokeEventHandler Stroke;
		public event InkCollectorNewPacketsEventHandler NewPackets;
		// The mouse is the only tablet and is never plugged in later, so this never fires.
		public event InkCollectorTabletAddedEventHandler TabletAdded;

		public InkCollector(IntPtr handle)
		{
			// The handle must belong to a Windows Forms control of this process, because
			// Control.FromHandle finds no other; Microsoft.Ink's InkCollector attaches to any
			// window handle.
			control = Control.FromHandle(handle);
			control.MouseDown += OnMouseDown;
			control.MouseMove += OnMouseMove;
			control.MouseUp += OnMouseUp;
			control.Paint += OnPaint;
		}

		public bool Enabled { get; set; }

		public Ink Ink
		{
			get { return ink; }
		}

		private void OnMouseDown(object sender, MouseEventArgs e)
		{
			if (!Enabled || e.Button != MouseButtons.Left)
				return;
			current = new Microsoft.Ink.Stroke();
			ink.Strokes.List.Add(current);
			AddPacket(e);
		}

		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (current != null)
				AddPacket(e);
		}

		private void OnMouseUp(object sender, MouseEventArgs e)
		{
			if (current == null)
				return;
			current = null;
			if (Stroke != null)
				Stroke(this, new InkCollectorStrokeEventArgs());
		}

		private void AddPacket(MouseEventArgs e)
		{
			current.Add(e.X, e.Y, Environment.TickCount);
			using (Graphics g = control.CreateGraphics())
				current.Draw(g, current.Count - 1);
			if (NewPackets != null)
				NewPackets(this, new InkCollectorNewPacketsEventArgs());
		}

		private void OnPaint(object sender, PaintEventArgs e)
		{
			foreach (Microsoft.Ink.Stroke stroke in ink.Strokes.List)
				stroke.Draw(e.Graphics, 1);
		}

		public void Dispose()
		{
			control.MouseDown -= OnMouseDown;
			control.MouseMove -= OnMouseMove;
			control.MouseUp -= OnMouseUp;
			control.Paint -= OnPaint;
		}
	}

	public class Tablet
	{
		public string Name
		{
			get { return "Mouse"; }
		}

		public string PlugAndPlayId
		{
			get { return "STANDIN\\MOUSE"; }
		}

		// A mouse reports its position without touching anything.
		public TabletHardwareCapabilities HardwareCapabilities
		{
			get { return TabletHardwareCapabilities.HardProximity; }
		}

		public Rectangle MaximumInputRectangle
		{
			get { return Screen.PrimaryScreen.Bounds; }
		}

		public bool IsPacketPropertySupported(Guid id)
		{
			return Array.IndexOf(Microsoft.Ink.Stroke.Description, id) >= 0;
		}

		public TabletPropertyMetrics GetPropertyMetrics(Guid id)
		{
			TabletPropertyMetrics metrics = new TabletPropertyMetrics();
			if (id == PacketProperty.X || id == PacketProperty.Y)
			{
				metrics.Maximum = (id == PacketProperty.X ? MaximumInputRectangle.Width : MaximumInputRectangle.Height) - 1;
				metrics.Resolution = 96;
				metrics.Units = TabletPropertyMetricUnit.Inches;
			}
			else if (id == PacketProperty.TimerTick)
			{
				metrics.Maximum = int.MaxValue;
				metrics.Resolution = 1000;
				metrics.Units = TabletPropertyMetricUnit.Seconds;
			}
			else
				throw new ArgumentException("The tablet does not support this packet property.", "id");
			return metrics;
		}
	}

	public class Tablets : IEnumerable
	{
		private readonly Tablet mouse = new Tablet();

		public Tablet DefaultTablet
		{
			get { return mouse; }
		}

		public IEnumerator GetEnumerator()
		{
			return new Tablet[] { mouse }.GetEnumerator();
		}
	}
}
