/*
 * Matches a signature against stored ones by turning each into a ten-value feature vector. It
 * picks the stored signature of Kind 1 whose vector is nearest in Euclidean distance, then loads
 * that signature's person. Angle is scaled by 100, and stroke count and complexity by 1000, before
 * comparing, which gives them more weight in the distance.
 */
using System;
using System.Collections;
using RecognizeSignature.DataBase;

namespace RecognizeSignature
{
    public class SignRecognize
    {
        public SignRecognize()
        {
        }

        /// <summary>
        /// Loops over the second list's count, so the first list must be at least as long. Each
        /// value is parsed from its text, so mixed numeric types can be compared.
        /// </summary>
        public static double EvklidDistance(ArrayList recognizeData, ArrayList databaseDataN)
        {
            double sum = 0;
            for (int i = 0; i < databaseDataN.Count; i++)
                sum = sum + Math.Pow(double.Parse(recognizeData[i].ToString()) - double.Parse(databaseDataN[i].ToString()), 2);
            return Math.Pow(sum, 0.5);
        }

        /// <summary>
        /// Both vectors in a comparison come from this method, so each position holds the same
        /// feature in both.
        /// </summary>
        public static ArrayList GetSignProperties(RecognizeSignature.DataBase.Signature sg)
        {
            ArrayList data = new ArrayList();

            data.Add(sg.Distance);
            data.Add(sg.Angle * 100);
            data.Add(sg.DispersiaX);
            data.Add(sg.DispersiaY);
            data.Add(sg.DispersiaP);
            data.Add(sg.NumberStrokes * 1000);
            data.Add(sg.NumberPixels);
            data.Add(sg.Width);
            data.Add(sg.Length);
            data.Add(sg.Complexity * 1000);

            return data;
        }

        /// <summary>
        /// Nearest neighbour among stored signatures with Kind = 1, using the distance over
        /// GetSignProperties values.
        /// </summary>
        public static Person RecognizeSignaturePerson_Evklid(Signature signTablet)
        {
            Signature sgn = new Signature();

            string Query = "Kind = 1";
            Person pr = new Person();

            object[] sgnArray = sgn.Find(Query);

            ArrayList propSignTablet = SignRecognize.GetSignProperties(signTablet);
            ArrayList propSignDB;

            // Starts above any expected distance. The strict comparison below keeps the first of
            // several equally near signatures.
            double distance = 100000000000;
            // If no stored signature is found, id stays 0 and the person lookup queries Id = 0.
            int id = 0;

            for (int i = 0; i < sgnArray.Length; i++)
            {
                propSignDB = SignRecognize.GetSignProperties((Signature)sgnArray[i]);
                double l = SignRecognize.EvklidDistance(propSignTablet, propSignDB);
                if (distance > l)
                {
                    distance = l;
                    id = ((Signature)sgnArray[i]).IdPerson;
                }
            }

            Query = "Id = " + id;
            object[] pr1 = pr.Find(Query);

            // When no person matches, the new empty Person created above is returned.
            if (pr1.Length > 0)
                pr = (Person)pr1[0];

            return pr;
        }
    }
}
