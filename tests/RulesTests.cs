/*
 * Checks the program's pure rules against hand-worked numbers. These are EGN validation and the
 * birth date read from it, building a Person from an EGN and names, and Bulgarian date text both
 * ways. They also cover the shape features SignCalculateData derives from points, pressures and a
 * bounding box, the averages and scaled feature list SignRecognize builds, and its Euclidean
 * distance.
 */
using System;
using System.Collections;
using System.Drawing;
using RecognizeSignature.DataBase;
using Xunit;

namespace RecognizeSignature.Tests
{
	public class RulesTests
	{
		[Fact]
		public void EgnCheck()
		{
			// With weights 2,4,8,5,10,9,7,3,6 the first nine digits of 7501020018 sum to
			// 14+20+0+5+0+18+0+0+6 = 63, and 63 mod 11 = 8, the last digit; for 1111111110 the
			// weights sum to 54 and 54 mod 11 = 10, which counts as 0.
			Assert.True(Person.IsEgn("7501020018"));
			Assert.True(Person.IsEgn("0345071239"));
			Assert.False(Person.IsEgn("7501020017"));   // wrong check digit
			Assert.False(Person.IsEgn("8602290029"));   // right check digit, no 29 Feb 1986
			Assert.False(Person.IsEgn("750102001"));
			Assert.True(Person.IsEgn("1111111110"));    // a sum mod 11 of 10 counts as 0
			Assert.False(Person.IsEgn("750102A018"));   // a letter among the digits
			Assert.False(Person.IsEgn("752A020018"));   // a letter in a month code of the 1800s
		}

		[Fact]
		public void BirthDateReadsTheCenturyFromTheMonth()
		{
			Assert.Equal(new DateTime(1975, 1, 2), Person.BirthDate("7501020018"));
			// Month code 28 gives August 1899, so 20 is added to the month of a birth in the
			// 1800s.
			Assert.Equal(new DateTime(1899, 8, 5), Person.BirthDate("9928051245"));
			// Month code 45 gives May 2003, so 40 is added to the month of a birth in the 2000s.
			Assert.Equal(new DateTime(2003, 5, 7), Person.BirthDate("0345071239"));
		}

		[Fact]
		public void PersonFromEgnAndNames()
		{
			Person woman = Person.CreateCorrectInstance("7501020018", "Ana", "Ivanova", "Petrova");
			// The ninth digit is 1, odd, here and 4, even, in the next EGN, giving Sex 1 and Sex
			// 0.
			Assert.Equal(1, woman.Sex);
			Assert.Equal("Ana Ivanova Petrova", woman.DisplayId);
			// The short form is the first initial, a full stop, two spaces and the last name.
			Assert.Equal("A.  Petrova", woman.ShortDisplayId);
			Assert.Equal(0, Person.CreateCorrectInstance("9928051245", "Ivan", "Ivanov", "Petrov").Sex);
			Assert.Null(Person.CreateCorrectInstance("7501020017", "Ana", "Ivanova", "Petrova"));
		}

		[Fact]
		public void BulgarianDateText()
		{
			Assert.Equal("7.5.2003 г.", Root.DateBg(new DateTime(2003, 5, 7)));
			Assert.Equal(new DateTime(2003, 5, 7), Root.ToDate("7.5.2003 г."));
			// A leading space and a missing "г." suffix still parse.
			Assert.Equal(new DateTime(2003, 12, 25), Root.ToDate(" 25.12.2003"));
			// Empty text yields 1 January 1900 rather than an exception.
			Assert.Equal(new DateTime(1900, 1, 1), Root.ToDate(""));
		}

		/// <summary>
		/// Points (10,20), (13,24), (16,20) in their bounding box, with pressures 0, 1, 2.
		/// </summary>
		[Fact]
		public void ShapeFeaturesOfThreePoints()
		{
			SignCalculateData data = new SignCalculateData(new ArrayList { 10, 13, 16 }, new ArrayList { 20, 24, 20 },
				new ArrayList { 0, 1, 2 }, new Rectangle(10, 20, 7, 5), 1);

			// Relative to the box the points are (0,0), (3,4), (6,0), whose mean (9/3, 4/3) is
			// kept as whole numbers: (3,1).
			Assert.Equal(new Point(3, 1), data.GetGeometCenter());
			// Weighting by pressures 0, 1, 2 gives x = (0 + 3 + 12) / 3 = 5 and y = (0 + 4 + 0) /
			// 3, kept as 1.
			Assert.Equal(new Point(5, 1), data.GetWeightCenter());
			Assert.Equal(2, data.GetDistanceCenters());
			// The centres differ only in x (dx 2, dy 0), and the expected angle is PI/2.
			Assert.Equal(Math.PI / 2, data.GetAngle_GC_WC());
			// Length sums the segments, (3,4) and (3,-4), each 5 long.
			Assert.Equal(10, data.Length);
			Assert.Equal(7, data.Width);
			// Complexity is Length over Width: 10 / 7.
			Assert.Equal(10.0 / 7, data.Complexity);
			// Histogram X [1,0,0,1,0,0,1] centred at 9/3 = 3: (9 + 0 + 9) / 5.
			Assert.Equal(3.6, data.GetDispersia("X"), 12);
			// Histogram Y [2,0,0,0,1] centred at 4/3: (2 * 16/9 + 64/9) / 3.
			Assert.Equal(32.0 / 9, data.GetDispersia("Y"), 12);
			Assert.Equal(2, data.GetDispersia("P"));
			Assert.Equal(0, data.GetDispersia("Z"));
		}

		[Fact]
		public void AngleBetweenCentres()
		{
			// Geometric centre (2,1), weight centre (4,3): dx/dy = 1.
			SignCalculateData down = new SignCalculateData(new ArrayList { 0, 4 }, new ArrayList { 0, 3 },
				new ArrayList { 0, 1 }, new Rectangle(0, 0, 5, 4), 1);
			Assert.Equal(Math.PI / 4, down.GetAngle_GC_WC(), 12);
			// Geometric centre (2,1), weight centre (0,3): dx/dy = -1, so PI + (-PI/4).
			SignCalculateData up = new SignCalculateData(new ArrayList { 4, 0 }, new ArrayList { 0, 3 },
				new ArrayList { 0, 1 }, new Rectangle(0, 0, 5, 4), 1);
			Assert.Equal(3 * Math.PI / 4, up.GetAngle_GC_WC(), 12);
		}

		[Fact]
		public void Averages()
		{
			// Ints and doubles mix in one list: (1 + 4 + 2.5) / 3 = 2.5, and an empty list gives
			// 0.
			Assert.Equal(2.5, SignCalculateData.SrednoAritmetichno(new ArrayList { 1, 4.0, 2.5 }));
			Assert.Equal(0, SignCalculateData.SrednoAritmetichno(new ArrayList()));
			// Deviations from 2.5 are -1.5, 1.5 and 0, their squares sum to 4.5, and dividing by n
			// - 1 = 2 gives 2.25.
			Assert.Equal(Math.Sqrt(2.25), SignCalculateData.SrednoKvadratichno(new ArrayList { 1, 4.0, 2.5 }), 12);
			// A single value gives 0, where n - 1 would be zero.
			Assert.Equal(0, SignCalculateData.SrednoKvadratichno(new ArrayList { 3 }));
		}

		[Fact]
		public void DistanceOverScaledFeatures()
		{
			Signature sign = new Signature(1.5, 0.5, 2, 3, 4, "", 7, 2, 30, 40, 50.5, 1.25, 0);
			// The text, the 7 and the final 0 are left out; 0.5 comes out times 100 as 50, and 2
			// and 1.25 times 1000 as 2000 and 1250.
			Assert.Equal(new ArrayList { 1.5, 50.0, 2.0, 3.0, 4.0, 2000, 30, 40, 50.5, 1250.0 }, SignRecognize.GetSignProperties(sign));
			// Only the paired positions count: sqrt(3² + 4²) = 5, so the unpaired 9 is ignored.
			Assert.Equal(5, SignRecognize.EvklidDistance(new ArrayList { 3, 4.0, 9 }, new ArrayList { 0, 0.0 }));
		}
	}
}
