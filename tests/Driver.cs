using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RecognizeSignature;
using Xunit;

// The forms share one X display and the tests share one database.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RecognizeSignature.Tests
{
	/// <summary>
	/// Drives a shown FormSign as a person would: private controls are reached by reflection, a
	/// stroke is MouseDown, MouseMove and MouseUp raised on panelInk.
	/// </summary>
	sealed class Driver : IDisposable
	{
		public readonly FormSign Form = new FormSign();

		public Driver()
		{
			Form.Show();
		}

		public T Get<T>(string name)
		{
			return (T)typeof(FormSign).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
		}

		public void Draw(params Point[][] strokes)
		{
			Panel panel = Get<Panel>("panelInk");
			foreach (Point[] stroke in strokes)
			{
				Mouse(panel, "OnMouseDown", stroke[0]);
				foreach (Point p in stroke.Skip(1))
					Mouse(panel, "OnMouseMove", p);
				Mouse(panel, "OnMouseUp", stroke[stroke.Length - 1]);
			}
		}

		static void Mouse(Control control, string method, Point p)
		{
			typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0) });
		}

		public void Names(string first, string second, string last)
		{
			Get<TextBox>("tbFName").Text = first;
			Get<TextBox>("tbSName").Text = second;
			Get<TextBox>("tbLName").Text = last;
		}

		/// <summary>
		/// Collection mode, the three names, then ten samples with Add after each.
		/// </summary>
		public void Enrol(string first, string second, string last, Func<int, Point[][]> sample)
		{
			Get<MenuItem>("menuInputData").PerformClick();
			Names(first, second, last);
			for (int i = 0; i < 10; i++)
			{
				Draw(sample(i));
				Get<Button>("btnRecognize").PerformClick();
			}
		}

		/// <summary>
		/// Runs action and closes the message box it shows; returns that box's text, or null when
		/// none was shown.
		/// </summary>
		public static string CloseMessageBox(Action action)
		{
			string text = null;
			using (Timer timer = new Timer { Interval = 50 })
			{
				timer.Tick += delegate
				{
					foreach (Form form in Application.OpenForms)
					{
						FieldInfo field = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
						if (field != null)
						{
							text = (string)field.GetValue(form);
							timer.Stop();
							form.Close();
							return;
						}
					}
				};
				timer.Start();
				action();
			}
			return text;
		}

		public void Dispose()
		{
			Form.Dispose();
		}
	}
}
