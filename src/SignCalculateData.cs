/*
 * Computes numeric features of one handwritten signature from its sampled points. Coordinates are
 * shifted to the bounding-box corner and counted into per-value histograms. They are also used for
 * the path length, the geometric and pressure-weighted centres, and the spreads. The constructor
 * does this work once and stores the results, and the getters and the centre, angle and dispersion
 * methods read those stored lists later. The X, Y and pressure lists run parallel, one boxed int
 * per point. The two static helpers give the mean and sample standard deviation of any list of
 * numbers.
 */
using System;
using System.Collections;
using System.Drawing;

namespace RecognizeSignature
{
    class SignCalculateData
    {
        private ArrayList xAxis;
        private ArrayList yAxis;
        private ArrayList normalPressure;
        private ArrayList timeTick;
        /// <summary>
        /// Entry i of each histogram holds how many points have value i (see Histograma).
        /// </summary>
        private ArrayList histogramP;
        private ArrayList histogramX;
        private ArrayList histogramY;

        private int numberStrokes;
        private int numberPixels;
        private int width;
        private double length;
        private double complexity;

        public int NumberStrokes
        {
            get { return numberStrokes; }
        }
        public int NumberPixels
        {
            get { return numberPixels; }
        }
        public int Width
        {
            get { return width; }
        }
        public double Length
        {
            get { return length; }
        }
        public double Complexity
        {
            get { return complexity; }
        }

        /// <summary>
        /// Normalizing must come before the histograms, because Histograma only counts values from
        /// 0 to maxValue, so raw tablet coordinates would land outside the bins. Width is an int
        /// and length a double, so complexity uses floating division, and a box of zero width gives
        /// a non-finite value.
        /// </summary>
        public SignCalculateData(ArrayList xAxis, ArrayList yAxis, ArrayList normalPressure,                                  
                                    Rectangle boundingBox, int numberStrokes)
        {
            this.xAxis = NormalizeCoordinate(xAxis, boundingBox.Left);
            this.yAxis = NormalizeCoordinate(yAxis, boundingBox.Top);
            this.normalPressure = normalPressure;
            // Pressures are not shifted, and their bins run from 0 to the number of points minus
            // one, so pressures above that count are not counted.
            this.histogramP = Histograma(this.normalPressure, normalPressure.Count - 1);
            this.histogramX = Histograma(this.xAxis, boundingBox.Width - 1);
            this.histogramY = Histograma(this.yAxis, boundingBox.Height - 1);
            // The raw list's count equals the normalized one, since normalizing keeps one entry
            // per point.
            this.numberPixels = xAxis.Count;
            this.numberStrokes = numberStrokes;
            this.width = boundingBox.Width;
            this.length = GetLengthSignature(this.xAxis, this.yAxis);
            this.complexity = length / width;
        }
        /// <summary>
        /// Only the three point lists are created here; the histograms and numeric fields keep
        /// their default values.
        /// </summary>
        public SignCalculateData()
        {
            this.xAxis = new ArrayList();
            this.yAxis = new ArrayList();
            this.normalPressure = new ArrayList();
        }

        /// <summary>
        /// Subtracts the box corner from every value, so with Left = 1000 a point at 1003 becomes
        /// 3. Each element must be a boxed int or the cast throws.
        /// </summary>
        private ArrayList NormalizeCoordinate(ArrayList coordinates, int origin)
        {
            ArrayList normalized = new ArrayList();

            for (int i = 0; i < coordinates.Count; i++)
                normalized.Add((int)coordinates[i] - origin);

            return normalized;
        }
        /// <summary>
        /// Integer mean of the stored coordinates, truncated by integer division; an empty list
        /// gives (0,0).
        /// </summary>
        public Point GetGeometCenter()
        {
            int Xc = 0;
            int Yc = 0;
            for (int i = 0; i < xAxis.Count; i++)
            {
                Xc += (int)xAxis[i];
                Yc += (int)yAxis[i];
            }
            if (xAxis.Count != 0)
                Xc = Xc / xAxis.Count;
            if (yAxis.Count != 0)
                Yc = Yc / yAxis.Count;

            return new Point(Xc, Yc);
        }
        /// <summary>
        /// Each coordinate is weighted by its pressure and the sum is divided by the total
        /// pressure, so x = 0 and x = 10 with pressures 1 and 3 give (0 + 30) / 4 = 7 after integer
        /// truncation. The pressure list must be at least as long as the X list.
        /// </summary>
        public Point GetWeightCenter()
        {
            int Xc = 0;
            int Yc = 0;
            int all = 0;
            for (int i = 0; i < normalPressure.Count; i++)
                all += (int)normalPressure[i];
            for (int i = 0; i < xAxis.Count; i++)
            {
                Xc += ((int)xAxis[i]) * ((int)normalPressure[i]);
                Yc += ((int)yAxis[i]) * ((int)normalPressure[i]);
            }
            // When the pressures sum to zero, no division happens and the raw weighted sums are
            // returned.
            if (all != 0)
            {
                Xc = Xc / all;
                Yc = Yc / all;
            }
            return new Point(Xc, Yc);
        }
        public double GetDistanceCenters()
        {
            Point g = this.GetGeometCenter();
            Point w = this.GetWeightCenter();
            // Straight-line distance between the two centres, so centres 3 and 4 apart on the axes
            // give 5.
            double dis = Math.Pow(g.X - w.X, 2) + Math.Pow(g.Y - w.Y, 2);
            dis = Math.Pow(dis, 0.5);

            return dis;
        }
        /// <summary>
        /// Takes atan of dx/dy between the two centres and folds the result into [0, π). For
        /// example, dx = 1 and dy = -1 give atan(-1) = -π/4, which becomes 3π/4; equal Y values
        /// return π/2.
        /// </summary>
        public double GetAngle_GC_WC()
        {
            double Angle = 0;
            Point g = this.GetGeometCenter();
            Point w = this.GetWeightCenter();

            double b = g.Y - w.Y;
            if (b == 0)
                return (Math.PI/2);

            double tg = (g.X - w.X) / b;
            Angle = Math.Atan(tg);

            if (Angle < 0)
                Angle = Math.PI + Angle;

            return Angle;
        }

        /// <summary>
        /// Only "X", "Y" and "P" (case-sensitive) pick a histogram; any other string returns 0.
        /// </summary>
        public double GetDispersia(string kind)
        {
            double Dis = 0;
            switch (kind)
            {
                case "X":
                    Dis = Dispersia (this.histogramX);
                    break;

                case "Y":
                    Dis = Dispersia (this.histogramY);
                    break;

                case "P":
                    Dis = Dispersia(this.histogramP);
                    break;
            }
            return Dis;
        }
        /// <summary>
        /// Spread of bin indices around the histogram centre, weighted by count. It divides by the
        /// number of bins minus two, not by the number of points. For example, [1,0,1] has centre
        /// 1, giving a sum of 1 + 1 = 2 and a result of 2 / 1 = 2. Two or fewer bins give 0.
        /// </summary>
        private double Dispersia(ArrayList histogram)
        {
            double Sum = 0;
            double Dis = 0;
            double gr = GetCenterHistogram(histogram);

            for (int i = 0; i < histogram.Count; i++)
                Sum = Sum + ((int)histogram[i]) * Math.Pow((i - gr), 2);
            if (histogram.Count > 2)
                Dis = Sum / (histogram.Count - 2);
            return Dis;
        }

        /// <summary>
        /// Builds bins from 0 to maxValue and scans all the data for each bin, so the cost is bins
        /// times points. Values outside the range are dropped, and a negative maxValue gives an
        /// empty list.
        /// </summary>
        private ArrayList Histograma(ArrayList data, int maxValue)
        {
            ArrayList hist = new ArrayList();
            for (int x = 0; x <= maxValue; x++)
            {
                int sum = 0;
                for (int i = 0; i < data.Count; i++)
                    if ((int)data[i] == x)
                        sum++;
                hist.Add(sum);
            }
            return hist;
        }
        /// <summary>
        /// Sum of index times count, divided by the total count. For example, [1,0,2] gives
        /// (0+0+4)/3. An empty histogram gives 0.
        /// </summary>
        private double GetCenterHistogram(ArrayList histogram)
        {
            int sum = 0;
            int all = 0;
            for (int i = 0; i < histogram.Count; i++)
            {
                sum = sum + i * (int)histogram[i];
                all = all + (int)histogram[i];
            }
            if (all > 0)
                return (double)sum / all;
            return sum;
        }
        /// <summary>
        /// Adds the straight segments between consecutive points, so (0,0) then (3,4) gives 5.
        /// Fewer than two points gives 0. The lists run on across strokes, so the gap from one
        /// stroke's end to the next stroke's start is counted too.
        /// </summary>
        private double GetLengthSignature(ArrayList xAxis, ArrayList yAxis)
        {
            double length = 0;
            for (int i = 1; i < xAxis.Count; i++)
                length = length + Math.Pow ( (Math.Pow ( ((int)xAxis[i]) - ((int)xAxis[i-1]), 2) +
                                        Math.Pow(((int)yAxis[i]) - ((int)yAxis[i - 1]), 2)
                                        ) , 0.5);
            return length;
        }

        /// <summary>
        /// Parses each element's text, so any boxed numeric type is accepted; an empty list gives
        /// 0.
        /// </summary>
        public static double SrednoAritmetichno(ArrayList data)
        {
            double Sum = 0;
            
            for (int i = 0; i < data.Count; i++)
                Sum = Sum + double.Parse(data[i].ToString());
            if ( data.Count != 0)
                Sum = Sum / data.Count;

            return Sum;
        }
        /// <summary>
        /// Sample standard deviation with an n−1 divisor: for [2,4] the mean is 3, the squares sum
        /// to 2, 2 / 1 = 2 and the root is about 1.414. With one element or none, the sum stays 0
        /// and is returned without the root.
        /// </summary>
        public static double SrednoKvadratichno(ArrayList data)
        {
            double Sum = 0;
            double Srednoak = SrednoAritmetichno(data);

            for (int i = 0; i < data.Count; i++)
                Sum = Sum + Math.Pow(double.Parse(data[i].ToString())- Srednoak, 2);
            if (data.Count > 1)
            {
                Sum = Sum / (data.Count-1);
                Sum = Math.Pow(Sum, 0.5);
            }

            return Sum;
        }
    }
}
