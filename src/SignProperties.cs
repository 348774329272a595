/*
 * Reads the strokes held by an ink collector and flattens every packet of every stroke into
 * parallel X, Y and pressure lists. It passes these, with the ink's bounding box and stroke count,
 * to SignCalculateData and keeps the result in the public field. It also writes the collector's
 * ink out in serialized form.
 */
using System;
using System.Text;
using Microsoft.Ink;
using System.Collections;
using System.Drawing;

namespace RecognizeSignature
{
    class SignProperties
    {
        public SignCalculateData properties;

        public SignProperties(InkCollector myInkCollector)
        {
            Strokes strokes = myInkCollector.Ink.Strokes;

            ArrayList dataX, dataY, dataP;
            GetDataFromStrokes(strokes, out dataX, out dataY, out dataP);
            // The points-only box encloses the packet points themselves, which matches the
            // coordinates that SignCalculateData shifts against its corner.
            Rectangle rectangle = myInkCollector.Ink.GetBoundingBox(BoundingBoxMode.PointsOnly);

            properties = new SignCalculateData(dataX, dataY, dataP, rectangle, strokes.Count);
        }

        /// <summary>
        /// Appends strokes in collection order, one after another, so the returned lists keep no
        /// stroke boundaries.
        /// </summary>
        public void GetDataFromStrokes(Strokes theStrokes,
                                       out ArrayList xAxis,
                                       out ArrayList yAxis,
                                       out ArrayList normalPressure)
        {
            xAxis = new ArrayList();
            yAxis = new ArrayList();
            normalPressure = new ArrayList();

            foreach (Stroke stroke in theStrokes)
            {
                Guid[] PacketDescription = stroke.PacketDescription;

                int[] x = stroke.GetPacketValuesByProperty(PacketProperty.X);
                int[] y = stroke.GetPacketValuesByProperty(PacketProperty.Y);
                int[] p = null;
                if( this.IsTypePacketSupport(PacketDescription, PacketProperty.NormalPressure))
                    p = stroke.GetPacketValuesByProperty(PacketProperty.NormalPressure);
                // One value per packet, so the pressure list stays parallel to the X and Y lists. A
                // tablet without pressure gets the generated values instead.
                int[] pressure = p != null ? p : GeneratePressure(y.Length);
                int[] T = null;
                if (this.IsTypePacketSupport(PacketDescription, PacketProperty.TimerTick))
                    T = stroke.GetPacketValuesByProperty(PacketProperty.TimerTick);

                // The loop is bounded by the Y count and indexes X and pressure with the same
                // index, so all three arrays must have at least that many values.
                for (int i2 = 0; i2 < y.Length; i2++)
                {
                    xAxis.Add(x[i2]);
                    yAxis.Add(y[i2]);
                    normalPressure.Add(pressure[i2]);
                }

            }
        }

        public string SaveISF(InkCollector myInkCollector)
        {
            byte[] data;
            data = myInkCollector.Ink.Save(PersistenceFormat.InkSerializedFormat);
            string s = "";

            return s;
        }

        /// <summary>
        /// Returns true if the guid appears anywhere in the stroke's packet description.
        /// </summary>
        private bool IsTypePacketSupport(Guid[] theGuids, Guid theGuid)
        {
            bool Ok = false;
            for (int i = 0; i < theGuids.Length; i++)
                if (theGuids[i].Equals(theGuid))
                    Ok = true;
            return Ok;
        }

        /// <summary>
        /// Produces the ramp 0, 1, …, count−1. It restarts at 0 for each stroke because it is
        /// called once per stroke.
        /// </summary>
        private int[] GeneratePressure(int count)
        {
            int[] Pressure = new int[count];

            for (int i = 0; i < count; i++)
                Pressure[i] = i;

            return Pressure;
        }

        /// <summary>
        /// Saves the ink as Base64 serialized data. It finds the last non-zero byte and drops the
        /// zero bytes after it before decoding to text. After the loop, i++ turns that byte's index
        /// into a length, so empty or all-zero data gives an empty string.
        /// </summary>
        public static string SaveInkCollectorToString(InkCollector myInkCollector )
        {
            UTF8Encoding utf= new UTF8Encoding();
            byte[] data = myInkCollector.Ink.Save(PersistenceFormat.Base64InkSerializedFormat);

            int i = data.Length - 1;
            for (; i >= 0; i--)
                if (data[i] != 0)
                    break;
            i++;

            return utf.GetString(data, 0, i);
        }
    }
}
