/*
 * Holds a person row keyed by an EGN plus three names, and reads sex and birth date out of that
 * EGN. IsEgn checks length, the encoded date and a weighted check digit, and CreateCorrectInstance
 * uses it to decide whether to construct. The constructor derives sex through Pol. GetValues and
 * SetValues map the fields to the Person columns so that the inherited Root methods can insert,
 * update and load rows, and GetPersonById loads one row by Id.
 */
using System;
using System.Collections;

namespace RecognizeSignature.DataBase
{
    public class Person : Root
    {
        #region Variables Declaration
        private string egn;
        private string fName;
        private string sName;
        private string lName;
        private int sex;
        #endregion

        #region Properties
        public override string DisplayId
        {
            get
            {
                return fName + " " + sName + " " + lName;
            }
        }
        /// <summary>
        /// Initial of the first name, a dot, two spaces and the last name; Substring(0, 1) throws
        /// if the first name is empty or null.
        /// </summary>
        public string ShortDisplayId
        {
            get
            {
                return fName.Substring(0, 1) + ".  " + lName;
            }
        }
        public string EGN
        {
            get
            {
                return egn;
            }
        }
        public string F_name
        {
            get
            {
                return fName;
            }
        }
        public string S_name
        {
            get
            {
                return sName;
            }
        }
        public string L_name
        {
            get
            {
                return lName;
            }
        }
        public int Sex
        {
            get
            {
                return sex;
            }
        }
        /// <summary>
        /// Field initializers run before the Root constructor, so a Person from the parameterless
        /// constructor, as CreateInstance builds for Find, still maps to this table and these
        /// columns.
        /// </summary>
        protected string tableName = "Person";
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
        /// GetValues reads these by position 0 to 4 while SetValues matches the literal names, so a
        /// rename must be made in both.
        /// </summary>
        protected string[] columns = { "EGN", "F_name", "S_name", "L_name", "Sex" };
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

        #region Static methods
        /// <summary>
        /// Returns null instead of throwing when the EGN fails IsEgn; the names are passed on
        /// unchecked, and a null egn throws at IsEgn's Length check.
        /// </summary>
        public static Person CreateCorrectInstance(string egn, string fName, string sName, string lName)
        {
            if (IsEgn(egn))
                return new Person(egn, fName, sName, lName);
            else return null;
        }
        #endregion

        #region Class methods
        public Person(string egn, string fName, string sName, string lName)
        {
            this.TableName = "Person";
            this.Columns = columns;

            this.egn = egn;
            this.fName = fName;
            this.sName = sName;
            this.lName = lName;
            this.sex = Pol(egn);
        }
        public Person()
        {
        }
        /// <summary>
        /// Adds the five columns after the base Id entry; Hashtable.Add throws on a duplicate key,
        /// so Columns must never contain Id.
        /// </summary>
        public override Hashtable GetValues()
        {
            Hashtable hash = base.GetValues();

            hash.Add(columns[0], egn);
            hash.Add(columns[1], fName);
            hash.Add(columns[2], sName);
            hash.Add(columns[3], lName);
            hash.Add(columns[4], sex);

            return hash;
        }
        /// <summary>
        /// Root.Find passes one entry per column; the base handles Id and unknown keys are ignored.
        /// Names go through ToString, so a database NULL becomes an empty string, while Sex needs a
        /// boxed int and throws InvalidCastException otherwise.
        /// </summary>
        public override void SetValues(Hashtable hashTable)
        {
            base.SetValues(hashTable);
            foreach (string key in hashTable.Keys)
                switch (key)
                {
                    case "EGN":
                        egn = hashTable[key].ToString();
                        break;
                    case "F_name":
                        fName = hashTable[key].ToString();
                        break;
                    case "S_name":
                        sName = hashTable[key].ToString();
                        break;
                    case "L_name":
                        lName = hashTable[key].ToString();
                        break;
                    case "Sex":
                        sex = (int)hashTable[key];
                        break;
                    default: break;
                }
        }
        public override Root CreateInstance()
        {
            return new Person();
        }

        /// <summary>
        /// Looks only at index 8: an even digit gives 0 and an odd one gives 1, so a 7 there gives
        /// 1. A non-digit throws FormatException and a shorter string throws
        /// IndexOutOfRangeException.
        /// </summary>
        public int Pol(string Egn)   //mujki - sex=0  zenski - sex=1
        {
            int p;
            if (int.Parse(Egn[8].ToString()) % 2 == 0)
                p = 0;
            else
                p = 1;
            return p;
        }
        /// <summary>
        /// Digits 0-1 are the year, 2-3 the month and 4-5 the day. The first month digit picks the
        /// century prefix: 0 or 1 gives 19, 2 or 3 gives 18 with 20 taken off the month, and 4 or 5
        /// gives 20 with 40 taken off, so month digits 41 mean month 1 with prefix 20. Nothing is
        /// validated here.
        /// </summary>
        public static DateTime BirthDate(string Egn)
        {
            string den = Egn.Substring(4, 2);
            string mesec = Egn.Substring(2, 2);
            string godina = Egn.Substring(0, 2);

            // Определяне на века
            if (mesec[0] == '0' || mesec[0] == '1')
                godina = "19" + godina;

            if (mesec[0] == '2' || mesec[0] == '3')
            {
                int iMonth = int.Parse(mesec);
                iMonth -= 20;
                mesec = iMonth.ToString();
                godina = "18" + godina;
            }
            else if (mesec[0] == '4' || mesec[0] == '5')
            {
                int iMonth = int.Parse(mesec);
                iMonth -= 40;
                mesec = iMonth.ToString();
                godina = "20" + godina;
            }
            // For a first month digit from 6 to 9 no branch runs, the year stays two digits and
            // the month stays above 12, so this throws ArgumentOutOfRangeException.
            DateTime d = new DateTime(int.Parse(godina), int.Parse(mesec), int.Parse(den));
            return d;
        }
        /// <summary>
        /// True only for ten characters whose first six digits form a real date under the same
        /// century rule as BirthDate and whose tenth digit matches the weighted checksum of the
        /// first nine.
        /// </summary>
        public static bool IsEgn(string Egn)
        {  // MyEGN == - 2 4 8 5 10 9  7 3 6
          
            int[] weights = { 2, 4, 8, 5, 10, 9, 7, 3, 6};
            if (Egn.Length != 10)
                return false;

            string den = Egn.Substring(4, 2);
            string mesec = Egn.Substring(2, 2);
            string godina = Egn.Substring(0, 2);

            // Определяне на века
            if (mesec[0] == '0' || mesec[0] == '1')
                godina = "19" + godina;

            int iMonth;
            if (mesec[0] == '2' || mesec[0] == '3')
            {
                if (!int.TryParse(mesec, out iMonth))
                    return false;
                iMonth -= 20;
                mesec = iMonth.ToString();
                godina = "18" + godina;
            }
            else if (mesec[0] == '4' || mesec[0] == '5')
            {
                if (!int.TryParse(mesec, out iMonth))
                    return false;
                iMonth -= 40;
                mesec = iMonth.ToString();
                godina = "20" + godina;
            }
            // Проверка относно вида данни.
            DateTime birthdate;
            // Any parse failure or impossible date, such as month 00, turns into false here.
            try
            {
                birthdate = new DateTime(int.Parse(godina), int.Parse(mesec), int.Parse(den));
            }
            catch { return false; }

            // Проверка по контролно число
            int sum = 0;
            int i = 0;
            // Weights pair with characters 0 to 8 in order. For digits 1 through 9 the sum is
            // 2+8+24+20+50+54+49+24+54 = 285, and 285 % 11 = 10, which becomes 0, so the tenth
            // digit must be 0.
            foreach (int weight in weights)
            {
                int digit;
                if (!int.TryParse(Egn[i++].ToString(), out digit))
                    return false;
                sum += digit * weight;
            }

            // Определя се остатъка от целочислено деление между 11 и полученото число "SUM'.
            sum %= 11;

            // Ако полученото число е 10, се приема за 0.
            if (sum == 10) sum = 0;
            // Сравняване остатъка с контролното число 
            if (sum.ToString() != Egn[9].ToString())
                return false;
            
            return true;
        }
        /// <summary>
        /// Accepts any object whose text parses as an int; null or non-numeric input returns null
        /// without a query. No match returns null, several return the first, and a database error
        /// is rethrown by Find.
        /// </summary>
        public static Person GetPersonById(object idPerson)
        {
            Person p = new Person();
            int numericId;
            if (idPerson == null || !int.TryParse(idPerson.ToString(), out numericId))
                return null;
            object[] objs = p.Find("[Id] = " + numericId);
            if (objs.Length==0)
                return null;
            return (Person)objs[0];
        }
        #endregion

        public static string ErrorEGN = "ЕГН е грешно или не са попълнени трите имена. Моля, въведете данните отново!";
    }
}
