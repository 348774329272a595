/*
 * Drives the signature form end to end through a Driver that clicks its menus and button and draws
 * strokes, then checks what reached the database through the Person and Signature data classes.
 * The helpers build stroke point arrays and fetch rows by SQL filter text. Every test shares one
 * database, so each relies only on names that no other test uses. The last test calls the data
 * layer directly, covering create, lookup, join, update, raw commands, delete and the paths that
 * raise SqlException.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RecognizeSignature.DataBase;
using Xunit;

namespace RecognizeSignature.Tests
{
	/// <summary>
	/// Runs against the SQL Server stand-in that the README's test command starts on a fresh
	/// database; each test uses names of its own.
	/// </summary>
	public class StoreTests
	{
		/// <summary>
		/// Returns n points evenly spaced from (x0,y0) to (x1,y1), both ends included, using
		/// integer division. For example, Line(10,10,59,10,6) gives x = 10, 19, 29, 39, 49, 59. n
		/// must be at least 2, because with 1 the division by n - 1 throws.
		/// </summary>
		static Point[] Line(int x0, int y0, int x1, int y1, int n)
		{
			return Enumerable.Range(0, n).Select(k => new Point(x0 + (x1 - x0) * k / (n - 1), y0 + (y1 - y0) * k / (n - 1))).ToArray();
		}

		// One stroke, a V 80 wide and 60 deep; apex moves the bottom point sideways.
		static Point[][] Vee(int apex)
		{
			// The second half skips its first point so that the apex appears once, which gives 17
			// points.
			return new[] { Line(20, 20, 60 + apex, 80, 9).Concat(Line(60 + apex, 80, 100, 20, 9).Skip(1)).ToArray() };
		}

		// Three short vertical strokes.
		static Point[][] Bars(int height)
		{
			// Each bar has 5 points, and the bars sit 20 apart in x.
			return new[] { Line(20, 20, 20, 20 + height, 5), Line(40, 20, 40, 20 + height, 5), Line(60, 20, 60, 20 + height, 5) };
		}

		static int PersonId(string first, string second, string last)
		{
			// Names go into the filter text as they are, so callers must double any quote
			// themselves, as with "O''Neil". Assert.Single fails the test unless exactly one
			// person matches.
			object[] people = new Person().Find("F_name='" + first + "' and S_name='" + second + "' and L_name='" + last + "'");
			Assert.Single(people);
			return ((Person)people[0]).id;
		}

		/// <summary>
		/// Kind 0 rows are the individual samples and Kind 1 is the reference, as the enrol test
		/// checks.
		/// </summary>
		static Signature[] Signatures(int personId, int kind)
		{
			return new Signature().Find("Id_Person=" + personId + " and Kind = " + kind).Cast<Signature>().ToArray();
		}

		[Fact]
		public void EnrolStoresTenSamplesAndTheirReference()
		{
			// 400 points: the ink's Base64 text is longer than 4000 characters, so nvarchar(max).
			Point[] stroke = Enumerable.Range(0, 400).Select(k => new Point(10 + k * 3 % 240, 10 + k * 3 / 240 * 5 + k % 2 * 3)).ToArray();
			using (Driver d = new Driver())
			{
				d.Get<MenuItem>("menuInputData").PerformClick();
				d.Names("Ivan", "Petrov", "O'Neil");
				Button add = d.Get<Button>("btnRecognize");
				// Nine adds plus the one further down make ten samples. After nine, the counter
				// reads 10 and the button offers Save.
				for (int i = 0; i < 9; i++)
				{
					d.Draw(stroke);
					add.PerformClick();
				}
				Assert.Equal("Signature: 10", d.Get<Label>("lSignature").Text);
				Assert.Equal("&Save", add.Text);
				// The person row already exists at this point, but no sample is stored until the
				// tenth click.
				Assert.Empty(Signatures(PersonId("Ivan", "Petrov", "O''Neil"), 0));
				d.Draw(stroke);
				add.PerformClick();

				// Saving resets the form: the button reads Add again, the counter returns to 1 and
				// the name fields are cleared.
				Assert.Equal("&Add", add.Text);
				Assert.Equal("Signature: 1", d.Get<Label>("lSignature").Text);
				Assert.Equal("", d.Get<TextBox>("tbFName").Text);

				// Leaving collection mode midway drops the batch; the next is for the names typed then.
				d.Names("Petar", "Petrov", "Dimov");
				d.Draw(stroke);
				add.PerformClick();
				d.Get<MenuItem>("menuRecognize").PerformClick();
				d.Get<MenuItem>("menuInputData").PerformClick();
				d.Names("Georgi", "Georgiev", "Dimov");
				d.Draw(stroke);
				add.PerformClick();
				Assert.Equal("Signature: 2", d.Get<Label>("lSignature").Text);
				// A single add is enough to create Georgi's person row.
				PersonId("Georgi", "Georgiev", "Dimov");
			}

			int id = PersonId("Ivan", "Petrov", "O''Neil");
			Signature[] samples = Signatures(id, 0);
			Assert.Equal(10, samples.Length);
			// signBinary is private, so reflection reads the stored Base64 ink. Every sample must
			// hold the same ink as the first.
			FieldInfo ink = typeof(Signature).GetField("signBinary", BindingFlags.NonPublic | BindingFlags.Instance);
			string first = (string)ink.GetValue(samples[0]);
			Assert.True(first.Length > 4000);
			Assert.All(samples, s => Assert.Equal(first, ink.GetValue(s)));

			Signature sample = samples[0], reference = Signatures(id, 1).Single();
			// The reference row stores no ink, only features. Because all ten samples are
			// identical, each of its features must match a sample's to 9 decimal places.
			Assert.Equal("", ink.GetValue(reference));
			Assert.Equal(400, reference.NumberPixels);
			Assert.Equal(1, reference.NumberStrokes);
			Assert.Equal(sample.Width, reference.Width);
			Assert.Equal(sample.Distance, reference.Distance, 9);
			Assert.Equal(sample.Angle, reference.Angle, 9);
			Assert.Equal(sample.DispersiaX, reference.DispersiaX, 9);
			Assert.Equal(sample.DispersiaY, reference.DispersiaY, 9);
			Assert.Equal(sample.DispersiaP, reference.DispersiaP, 9);
			Assert.Equal(sample.Length, reference.Length, 9);
			Assert.Equal(sample.Complexity, reference.Complexity, 9);
		}

		[Fact]
		public void EmptyNameStoresNothing()
		{
			// An empty filter counts every person, so the total must not change after the refused
			// add.
			int people = new Person().Find("").Length;
			using (Driver d = new Driver())
			{
				d.Get<MenuItem>("menuInputData").PerformClick();
				d.Names("Maria", "", "Petrova");
				d.Draw(Vee(0));
				Button add = d.Get<Button>("btnRecognize");
				// CloseMessageBox returns the text of the message box that was shown. An empty
				// second name is refused, and the counter stays at 1.
				Assert.Equal("Please insert F_name or S_name or L_name!", Driver.CloseMessageBox(() => add.PerformClick()));
				Assert.Equal("Signature: 1", d.Get<Label>("lSignature").Text);
			}
			Assert.Equal(people, new Person().Find("").Length);
		}

		[Fact]
		public void SameNamesAgainReuseThePersonAndUpdateTheReference()
		{
			using (Driver d = new Driver())
			{
				// The points span x from 10 to 59, so the width is 50. The second batch spans 10
				// to 90, which is 81, and the same reference row becomes the integer mean (50 +
				// 81) / 2 = 65.
				d.Enrol("Boris", "Borisov", "Kirov", i => new[] { Line(10, 10, 59, 10, 6), Line(10, 40, 59, 60, 6) });
				int id = PersonId("Boris", "Borisov", "Kirov");
				int referenceId = Signatures(id, 1).Single().id;
				Assert.Equal(50, Signatures(id, 1).Single().Width);

				d.Enrol("Boris", "Borisov", "Kirov", i => new[] { Line(10, 10, 90, 10, 6), Line(10, 40, 90, 60, 6) });
				Assert.Equal(id, PersonId("Boris", "Borisov", "Kirov"));
				Assert.Equal(20, Signatures(id, 0).Length);
				Signature reference = Signatures(id, 1).Single();
				Assert.Equal(referenceId, reference.id);
				Assert.Equal((50 + 81) / 2, reference.Width);
			}
		}

		[Fact]
		public void RecognizeNamesTheNearestPerson()
		{
			using (Driver d = new Driver())
			{
				// Anna is trained on apexes 0 to 2 and Dimitar on bar heights 40 to 42. Bars(45)
				// and Vee(4) fall outside those ranges but lie nearest their own person.
				d.Enrol("Anna", "Ilieva", "Koleva", i => Vee(i % 3));
				d.Enrol("Dimitar", "Stoyanov", "Marinov", i => Bars(40 + i % 3));
				d.Get<MenuItem>("menuRecognize").PerformClick();
				Button recognize = d.Get<Button>("btnRecognize");

				d.Draw(Bars(45));
				recognize.PerformClick();
				Assert.Equal(new[] { "Dimitar", "Stoyanov", "Marinov" }, new[] { "tbFName", "tbSName", "tbLName" }.Select(n => d.Get<TextBox>(n).Text));
				// Recognition clears the collected ink.
				Assert.Equal(0, d.Get<Microsoft.Ink.InkCollector>("myInkCollector").Ink.Strokes.Count);

				d.Draw(Vee(4));
				recognize.PerformClick();
				Assert.Equal(new[] { "Anna", "Ilieva", "Koleva" }, new[] { "tbFName", "tbSName", "tbLName" }.Select(n => d.Get<TextBox>(n).Text));
			}
		}

		[Fact]
		public void DataLayerAgainstTheServer()
		{
			Person person = new Person("7501020018", "Elena", "Todorova", "Vasileva");
			person.Create();
			Assert.True(person.id > 0);
			Person twin = new Person("7501020018", "Elena", "Todorova", "Vasileva");
			twin.Create();
			// Identical persons are not refused; they get consecutive ids.
			Assert.Equal(person.id + 1, twin.id);
			Person stored = Person.GetPersonById(person.id);
			Assert.Equal("Elena Todorova Vasileva", stored.DisplayId);
			Assert.Equal(1, stored.Sex);
			// A lookup whose id text is not a plain number returns null, as does an id with no
			// row.
			Assert.Null(Person.GetPersonById("1 or 1=1"));
			Assert.Null(Person.GetPersonById(int.MaxValue));

			Signature sign = new Signature(1, 2, 3, 4, 5, "ink", person.id, 1, 10, 20, 30, 1.5, 0);
			sign.Create();
			// With two arguments, the join clause comes first and the filter second.
			object[] joined = new Signature().Find("Person on Person.Id = Signature.Id_Person", "Person.L_name = 'Vasileva'");
			Assert.Equal(sign.id, ((Signature)joined.Single()).id);

			Hashtable values = person.GetValues();
			values["L_name"] = "Nikolova";
			// Changes made to the Hashtable take effect only after SetValues and then Update.
			person.SetValues(values);
			person.Update();
			Assert.Equal("Nikolova", Person.GetPersonById(person.id).L_name);

			Assert.True(Root.ExecuteCommand("UPDATE Signature SET Kind = 2 WHERE Id = " + sign.id));
			Assert.Single(new Signature().Find("Kind = 2"));
			// ExecuteCommand reports a failure as false, whereas Find and Update raise
			// SqlException.
			Assert.False(Root.ExecuteCommand("UPDATE Nowhere SET Kind = 2"));
			Assert.Throws<SqlException>(() => new Signature().Find("NoSuchColumn = 1"));
			sign.TableName = "Nowhere";
			Assert.Throws<SqlException>(() => sign.Update());
			// TableName is restored so that Delete acts on the Signature table.
			sign.TableName = "Signature";

			Assert.True(sign.Delete("Id = " + sign.id));
			Assert.Empty(new Signature().Find("Id = " + sign.id));
		}
	}
}
