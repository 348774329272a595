/*
 * Holds the numeric features of one signature for a person and persists them through the Root
 * table mapping. Rows with Kind 0 act as samples. CalculateEtalon loads a person's samples, passes
 * each feature list to SignCalculateData.SrednoAritmetichno, and writes the results into that
 * person's Kind 1 row, updating the first one found or inserting a new one. GetValues and
 * SetValues translate between the fields and the thirteen Signature columns, and CreateInstance
 * lets Root.Find return Signature objects.
 */
using System.IO;
using System.Collections;

namespace RecognizeSignature.DataBase
{
    public class Signature : Root
    {
        #region Variables Declaration
        /// <summary>
        /// Value of the Id_Person column, which CalculateEtalon filters rows by.
        /// </summary>
        private int idPerson;
        private double distance;
        private double angle;
        private double dispersiaX;
        private double dispersiaY;
        private double dispersiaP;

        /// <summary>
        /// Stored and loaded as text with no processing here; an etalon created by CalculateEtalon
        /// gets an empty string.
        /// </summary>
        private string signBinary;
        private int numberStrokes;
        private int numberPixels;
        private int width;
        private double length;
        private double complexity;

        /// <summary>
        /// Kind column: CalculateEtalon reads Kind 0 rows and writes a Kind 1 row. It has no
        /// property and is set only by the constructor or SetValues.
        /// </summary>
        private int kind;
        #endregion

        #region Properties
        public int IdPerson
        {
            get
            {
                return idPerson;
            }
        }
        public double Distance
        {
            get
            {
                return distance;
            }
        }
        public double Angle
        {
            get
            {
                return angle;
            }
        }
        public double DispersiaX
        {
            get
            {
                return dispersiaX;
            }
        }
        public double DispersiaY
        {
            get
            {
                return dispersiaY;
            }
        }
        public double DispersiaP
        {
            get
            {
                return dispersiaP;
            }
        }
        public int NumberStrokes
        {
            get
            {
                return numberStrokes;
            }
        }
        public int NumberPixels
        {
            get
            {
                return numberPixels;
            }
        }
        public int Width
        {
            get
            {
                return width;
            }
        }
        public double Length
        {
            get
            {
                return length;
            }
        }
        public double Complexity
        {
            get
            {
                return complexity;
            }
        }
        /// <summary>
        /// Initializers run before the Root constructor, so an instance from the parameterless
        /// constructor still maps to table Signature and these columns.
        /// </summary>
        protected string tableName = "Signature";
        public override string TableName
        {
            get
            {
                return tableName;
            }
            set
            {
                tableName = value;
            }
        }
        /// <summary>
        /// GetValues reads these by position 0 to 12 and SetValues by literal name, so order and
        /// spelling must stay in step with both methods and the table.
        /// </summary>
        protected string[] columns = { "Distance", "Angle", "DispersiaX", "DispersiaY", "DispersiaP", "SignBinary",
                                          "Id_Person", "NumberStrokes", "NumberPixels", "Width", "Length", "Complexity", "Kind" };
        public override string[] Columns
        {
            get
            {
                return columns;
            }
            set
            {
                columns = value;
            }
        }
        #endregion

        #region ______________ Calculate Etalon ________________
        /// <summary>
        /// Rebuilds one person's Kind 1 row from all of that person's Kind 0 rows. Find throws on a
        /// database error, so a failed lookup writes nothing.
        /// </summary>
        public static void CalculateEtalon(int idPerson)
        {
            Signature sign = new Signature();
            string constraint = "Id_Person=" + idPerson + " and Kind = 0";
            // With no samples Find returns an empty array and the averages below are 0; a database
            // error throws instead.
            object[] objs = sign.Find(constraint);

            ArrayList distance = new ArrayList();
            ArrayList angle = new ArrayList();
            ArrayList dispersiaX = new ArrayList();
            ArrayList dispersiaY = new ArrayList();
            ArrayList dispersiaP = new ArrayList();
            ArrayList numberStrokes = new ArrayList();
            ArrayList numberPixels = new ArrayList();
            ArrayList width = new ArrayList();
            ArrayList length = new ArrayList();
            ArrayList complexity = new ArrayList();

            // The loop reuses sign; afterwards it serves only as a Signature instance for the
            // second Find.
            for (int i = 0; i < objs.Length; i++)
            {
                sign = (Signature)objs[i];
                distance.Add(sign.distance);
                angle.Add(sign.angle);
                dispersiaX.Add(sign.dispersiaX);
                dispersiaY.Add(sign.dispersiaY);
                dispersiaP.Add(sign.dispersiaP);
                numberStrokes.Add(sign.numberStrokes);
                numberPixels.Add(sign.numberPixels);
                width.Add(sign.width);
                length.Add(sign.length);
                complexity.Add(sign.complexity);
            }
            double dist = SignCalculateData.SrednoAritmetichno(distance);
            double ang = SignCalculateData.SrednoAritmetichno(angle);
            double dispX = SignCalculateData.SrednoAritmetichno(dispersiaX);
            double dispY = SignCalculateData.SrednoAritmetichno(dispersiaY);
            double dispP = SignCalculateData.SrednoAritmetichno(dispersiaP);
            // Integer features are truncated by the cast, not rounded: a returned 4.8 strokes is
            // stored as 4.
            int numStrokes = (int)SignCalculateData.SrednoAritmetichno(numberStrokes);
            int numPixels = (int)SignCalculateData.SrednoAritmetichno(numberPixels);
            int wi = (int)SignCalculateData.SrednoAritmetichno(width);
            double len = SignCalculateData.SrednoAritmetichno(length);
            double comp = SignCalculateData.SrednoAritmetichno(complexity);

            constraint = "Id_Person=" + idPerson + " and Kind = 1";
            // If several Kind 1 rows exist, only the first returned is updated.
            object[] etalonSigns = sign.Find(constraint);
            if (etalonSigns.Length > 0)
            {
                // Only the ten feature fields change; Id, Id_Person, Kind and SignBinary keep
                // their loaded values and are written back unchanged by Update, which matches the
                // row by Id.
                sign = (Signature)etalonSigns[0];
                sign.distance = dist;
                sign.angle = ang;
                sign.dispersiaX = dispX;
                sign.dispersiaY = dispY;
                sign.dispersiaP = dispP;
                sign.numberStrokes = numStrokes;
                sign.numberPixels = numPixels;
                sign.width = wi;
                sign.length = len;
                sign.complexity = comp;
                sign.Update();
            }
            else
            {
                // The new object keeps id -1 from the Root constructor, which makes Create insert
                // the row and then read back its generated Id.
                sign = new Signature(dist, ang, dispX, dispY, dispP, "", idPerson, numStrokes, numPixels, wi, len, comp, 1);
                sign.Create();
            } 
        }
        #endregion
        #region Class methods
        /// <summary>
        /// Parameters follow the order of the columns array; id is left at -1 so Create inserts.
        /// </summary>
        public Signature(double distance, double angle, double dispersiaX, double dispersiaY, double dispersiaP, string signBinary,
                                          int idPerson, int numberStrokes, int numberPixels, int width, double length, double complexity, int kind)
        {
            // These assign the same values the field initializers already set.
            this.TableName = "Signature";
            this.Columns = columns;

            this.distance = distance;
            this.angle = angle;
            this.dispersiaX = dispersiaX;
            this.dispersiaY = dispersiaY;
            this.dispersiaP = dispersiaP;

            this.signBinary = signBinary;
            this.idPerson = idPerson;
            this.numberStrokes = numberStrokes;
            this.numberPixels = numberPixels;
            this.width = width;
            this.length = length;
            this.complexity = complexity;

            this.kind = kind;
        } 
        /// <summary>
        /// Used by CreateInstance and CalculateEtalon; every feature stays 0 and id stays -1.
        /// </summary>
        public Signature()
        {
        }
        /// <summary>
        /// Adds the thirteen columns after the base Id entry; Create and Update turn this key set
        /// into SQL, so every listed column must exist in the table.
        /// </summary>
        public override Hashtable GetValues()
        {
            Hashtable hash = base.GetValues();

            hash.Add(columns[0], distance);
            hash.Add(columns[1], angle);
            hash.Add(columns[2], dispersiaX);
            hash.Add(columns[3], dispersiaY);
            hash.Add(columns[4], dispersiaP);
            hash.Add(columns[5], signBinary);
            hash.Add(columns[6], idPerson);
            hash.Add(columns[7], numberStrokes);
            hash.Add(columns[8], numberPixels);

            hash.Add(columns[9], width);
            hash.Add(columns[10], length);
            hash.Add(columns[11], complexity);
            hash.Add(columns[12], kind);

            return hash;
        }
        /// <summary>
        /// Doubles are read back through ToString and double.Parse, both in the current culture, so
        /// any numeric column type converts. Integer fields and SignBinary are cast directly and
        /// need a boxed int or string; a database NULL throws InvalidCastException.
        /// </summary>
        public override void SetValues(Hashtable hashTable)
        {
            base.SetValues(hashTable);
            foreach (string key in hashTable.Keys)
                switch (key)
                {
                    case "Id_Person":
                        idPerson = (int)hashTable[key];
                        break;
                    case "Distance":
                        distance = double.Parse(hashTable[key].ToString());
                        break;
                    case "Angle":
                        angle = double.Parse(hashTable[key].ToString());
                        break;
                    case "DispersiaX":
                        dispersiaX = double.Parse(hashTable[key].ToString());
                        break;
                    case "DispersiaY":
                        dispersiaY = double.Parse(hashTable[key].ToString());
                        break;
                    case "DispersiaP":
                        dispersiaP = double.Parse(hashTable[key].ToString());
                        break;
                    case "SignBinary":
                        signBinary = (string)hashTable[key];
                        break;
                    case "NumberStrokes":
                        numberStrokes = (int)hashTable[key];
                        break;
                    case "NumberPixels":
                        numberPixels = (int)hashTable[key];
                        break;
                    case "Width":
                        width = (int)hashTable[key];
                        break;
                    case "Length":
                        length = double.Parse(hashTable[key].ToString());
                        break;
                    case "Complexity":
                        complexity = double.Parse(hashTable[key].ToString());
                        break;
                    case "Kind":
                        kind = (int)hashTable[key];
                        break;
                    default: break;
                }
        }
        /// <summary>
        /// Root.Find calls this once per row so the results come back as Signature objects.
        /// </summary>
        public override Root CreateInstance()
        {
            return new Signature();
        }
        #endregion
    }
}
