/*
 * Tests that drive a shown FormSign through Driver, each building and disposing its own so no form
 * outlives its test. They check the controls a new window has, that a drag on the pad reaches the
 * ink collector and the figures SignProperties derives from it, that Clear empties the ink without
 * stopping collection, and that the mode menu swaps the button text, label and check marks. The
 * last test compares the tablet report, built from the stub's single mouse tablet, with the
 * message boxes Help and TabletAdded show.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Ink;
using Xunit;

namespace RecognizeSignature.Tests
{
	public class FormTests
	{
		[Fact]
		public void MainWindowOpensWithItsControls()
		{
			using (Driver d = new Driver())
			{
				Assert.Equal("Recognize Signature", d.Form.Text);
				Assert.True(d.Get<Panel>("panelInk").IsHandleCreated);
				Assert.Equal("&Recognize", d.Get<Button>("btnRecognize").Text);
				Assert.Equal("&Clear", d.Get<Button>("btnClear").Text);
				// The collector takes ink as soon as the form is shown, with no step by the user.
				Assert.True(d.Get<InkCollector>("myInkCollector").Enabled);
			}
		}

		[Fact]
		public void StrokeOnThePadIsCollectedAndClearDiscardsIt()
		{
			using (Driver d = new Driver())
			{
				d.Draw(new[] { new Point(10, 20), new Point(13, 24), new Point(40, 30) });
				SignProperties sign = new SignProperties(d.Get<InkCollector>("myInkCollector"));
				Assert.Equal(1, sign.properties.NumberStrokes);
				// Driver.Draw raises MouseDown at the first point and MouseMove at each later one,
				// while MouseUp adds none, so three points make three packets.
				Assert.Equal(3, sign.properties.NumberPixels);
				// 31 is 40 - 10 + 1: the X span of the bounding box, both ends counted.
				Assert.Equal(31, sign.properties.Width);
				// Segment (10,20)-(13,24) is sqrt(9 + 16) = 5 and segment (13,24)-(40,30) is
				// sqrt(27² + 6²), compared to 9 decimal places.
				Assert.Equal(5 + System.Math.Sqrt(27 * 27 + 6 * 6), sign.properties.Length, 9);

				d.Get<Button>("btnClear").PerformClick();
				Assert.Equal(0, d.Get<InkCollector>("myInkCollector").Ink.Strokes.Count);
				// A stroke drawn after Clear counts from one again, showing the collector still
				// works.
				d.Draw(new[] { new Point(5, 5), new Point(6, 6) });
				Assert.Equal(1, d.Get<InkCollector>("myInkCollector").Ink.Strokes.Count);
			}
		}

		[Fact]
		public void ModeMenuSwitchesButtonAndLabel()
		{
			using (Driver d = new Driver())
			{
				d.Draw(new[] { new Point(10, 20), new Point(30, 40) });
				d.Get<MenuItem>("menuInputData").PerformClick();
				Assert.Equal("Add", d.Get<Button>("btnRecognize").Text);
				Assert.Equal("Signature: 1", d.Get<Label>("lSignature").Text);
				Assert.True(d.Get<MenuItem>("menuInputData").Checked);
				Assert.False(d.Get<MenuItem>("menuRecognize").Checked);
				// Entering collection mode starts from a blank pad.
				Assert.Equal(0, d.Get<InkCollector>("myInkCollector").Ink.Strokes.Count);

				d.Get<MenuItem>("menuRecognize").PerformClick();
				Assert.Equal("Recognize", d.Get<Button>("btnRecognize").Text);
				Assert.Equal("Signature", d.Get<Label>("lSignature").Text);
				Assert.True(d.Get<MenuItem>("menuRecognize").Checked);
				Assert.False(d.Get<MenuItem>("menuInputData").Checked);
			}
		}

		[Fact]
		public void HelpShowsTheTabletReport()
		{
			using (Driver d = new Driver())
			{
				string report = d.Form.ReportOnEachTablet();
				// The default tablet alone carries the "(Default)" line right after its name.
				Assert.Contains("Tablet Name: Mouse\r\n(Default)\r\n", report);
				Assert.Contains("HardwareCapabilities: HardProximity\r\n    HardProximity\r\n", report);
				Assert.Contains("    X\r\n        Max: ", report);
				Assert.Contains("    TimerTick\r\n", report);
				// The stub's tablet supports only X, Y and TimerTick, so no pressure line appears.
				Assert.DoesNotContain("NormalPressure", report);

				Tablet mouse = new Tablets().DefaultTablet;
				// A one-tablet report is that tablet's ReportTablet text with the default marker
				// added.
				Assert.Equal(report.Replace("(Default)\r\n", ""), d.Form.ReportTablet(mouse));

				MenuItem help = d.Get<MenuItem>("menuHelp");
				// The Help menu shows the whole report in a message box.
				Assert.Equal(report, Driver.CloseMessageBox(() => help.PerformClick()));

				// The stand-in's mouse is never plugged in later, so its TabletAdded is raised here.
				Delegate tabletAdded = (Delegate)typeof(InkCollector).GetField("TabletAdded", BindingFlags.NonPublic | BindingFlags.Instance)
					.GetValue(d.Get<InkCollector>("myInkCollector"));
				// The TabletAdded handler reports only the tablet it was given, without the
				// default marker.
				Assert.Equal(d.Form.ReportTablet(mouse),
					Driver.CloseMessageBox(() => tabletAdded.DynamicInvoke(null, new InkCollectorTabletAddedEventArgs(mouse))));
			}
		}
	}
}
