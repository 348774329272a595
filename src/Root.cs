/*
 * Base for objects that map to one SQL Server table. Subclasses supply TableName, Columns,
 * GetValues, SetValues and CreateInstance, and the methods here build SELECT, INSERT, UPDATE and
 * DELETE text from them. Every database call opens its own SqlConnection from the shared
 * connection string and closes it before returning or rethrowing. Find, Create and Update write
 * errors to the console and rethrow, while Delete and ExecuteCommand return false. The Id column
 * and the id field tie an object to its row, with -1 meaning not yet inserted.
 */
using System;
using System.Data.SqlClient;
using System.Collections;
using System.Globalization;
namespace RecognizeSignature {
	public class Root {

		// Data-access Attributes

		public static CultureInfo cl_en = new System.Globalization.CultureInfo("en-US");
		public static CultureInfo cl_bg = new System.Globalization.CultureInfo("bg-BG");

		
		// The database connection string
		public static string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["RecognizeSignature"].ConnectionString;

		#region Properties
		// Which columns are stored in persistent storage 
		protected string[] extraColumns;  
		/// <summary>
		/// Holds only Id; index 0 is the key column used by GetValues, SetValues, Update and both
		/// Find methods.
		/// </summary>
		protected string[] commonColumns;

		// Identifier in persistent storage
		public int id;

		/// <summary>
		/// Display Id - meant to be overridden in subclasses.
		/// </summary>
		public virtual string DisplayId {
			get {
				return "Oбект със служебни данни";
			}
		}

		/// <summary>
		/// Subclasses override this with their own storage, so extraColumns matters only for a
		/// plain Root.
		/// </summary>
		public virtual string[] Columns {
			get {
				return extraColumns;
			}
			set {
				extraColumns = value;
			}
		}

		// Which table is used to store the object
		protected string baseTableName;
		public virtual string TableName {
			get {
				return baseTableName;
			}
			set {
				baseTableName = value;
			}
		}
		#endregion

		#region Class methods
		// Attribute values accessed by column name
		public virtual Hashtable GetValues() {
			Hashtable hash = new Hashtable();
			hash.Add(commonColumns[0], id);
			return hash;
		}
		/// <summary>
		/// Id is parsed through ToString, so any numeric database type works; without an Id key, id
		/// keeps its value.
		/// </summary>
		public virtual void SetValues(Hashtable hashTable) {
			if (hashTable.ContainsKey(commonColumns[0])) id = int.Parse(hashTable[commonColumns[0]].ToString());
		}

		// Simple persistence support
		public object[] Find(string constraint) {	
			SqlConnection cn = new SqlConnection(connectionString);
			ArrayList results = new ArrayList();
			try {
				cn.Open();
				
				SqlCommand command;
				// An empty constraint selects the whole table; other text goes after WHERE
				// unchanged, so the caller writes the SQL condition. A null constraint throws here
				// and is logged and rethrown.
				if (constraint.Length == 0)
					command = new SqlCommand("SELECT * FROM [" + TableName + "]", cn);
				else
					command = new SqlCommand("SELECT * FROM [" + TableName + "] WHERE " + constraint, cn);
				
				SqlDataReader reader = command.ExecuteReader();

				while (reader.Read()) {
					Hashtable hash = new Hashtable();
					// Columns are read by name, so a name missing from the result throws
					// IndexOutOfRangeException.
					foreach(string col in commonColumns)
						hash.Add(col, reader[col]);
					foreach(string col in Columns)
						hash.Add(col, reader[col]);
					
					// CreateInstance gives a fresh object of the subclass, so callers can cast the
					// array elements to that type.
					Root r = CreateInstance();
					r.SetValues(hash);
					results.Add(r);
				}
				reader.Close();
				cn.Close();
				return results.ToArray();
			}
			catch (Exception ex) {
				Console.WriteLine(ex.Message);
				Console.WriteLine(ex.StackTrace);
			if (cn.State == System.Data.ConnectionState.Open) cn.Close();
				throw;
			}
		}
		// Simple persistence support
		public object[] Find(string joinCondition, string constraint) {	
			SqlConnection cn = new SqlConnection(connectionString);
			ArrayList results = new ArrayList();
			try {
				cn.Open();

				SqlCommand command;
				// joinCondition follows inner join directly, so it must carry the joined table and
				// its ON clause; DISTINCT over this table's columns drops rows the join repeats.
				if (constraint.Length == 0)
					command = new SqlCommand("SELECT DISTINCT [" + TableName + "].* FROM [" + TableName + "] " + "inner join " + joinCondition, cn);
				else
					command = new SqlCommand("SELECT DISTINCT [" + TableName + "].* FROM [" + TableName + "] " + "inner join " + joinCondition + " WHERE " + constraint, cn);
				SqlDataReader reader = command.ExecuteReader();
                while (reader.Read()) {
					Hashtable hash = new Hashtable();
					foreach(string col in commonColumns)
						hash.Add(col, reader[col]);

					foreach(string col in Columns)
						hash.Add(col, reader[col]);
					
					Root r = CreateInstance();
					r.SetValues(hash);
					results.Add(r);
				}
				reader.Close();
				cn.Close();
				return results.ToArray();
			}
			catch (Exception ex) {
				Console.WriteLine(ex.Message);
				Console.WriteLine(ex.StackTrace);
			if (cn.State == System.Data.ConnectionState.Open) cn.Close();
				throw;
			}
		}
		// Simple persistence support
		public void Create() {
			// Inserts only while id is -1; for an object already stored the connection is opened
			// and closed and nothing else happens.
			SqlConnection cn = new SqlConnection(connectionString);
			try {
				cn.Open();
				// Create
				if (id == -1) {
					string strCol="";
					string strVal="";

					
					// Prepare colums and values
					Hashtable h = GetValues();
					SqlCommand command = new SqlCommand();
					command.Connection = cn;
					int paramIndex = 0;
					// Hashtable order is unspecified, but each column and its @p placeholder are
					// appended in the same pass, so names and parameter numbers line up. Id is
					// skipped so the database assigns it.
					foreach(object columnName in h.Keys)
					{
						if(columnName.ToString()=="Id")
							continue;
						strCol = strCol + columnName + ",";
						strVal += "@p" + paramIndex + ",";
						command.Parameters.AddWithValue("@p" + paramIndex, h[columnName]);
						paramIndex++;
					}
					// With no column besides Id, the length here is 0 and Substring throws; id stays
					// -1 and the exception reaches the caller.
					strCol = strCol.Substring(0, strCol.Length-1);  //remove trailing comma
					strVal = strVal.Substring(0, strVal.Length-1);  //remove trailing comma

					string sqlCommand = "INSERT INTO [" + TableName + " ] (" + strCol + ") VALUES( " + strVal + ")";
					command.CommandText = sqlCommand;
					command.ExecuteNonQuery();

					//Calculate actual id: the identity value that this connection's INSERT generated
					SqlCommand selectCommand = new SqlCommand();
					selectCommand.Connection = cn;

					string commandStr = "SELECT @@IDENTITY AS Id";
					selectCommand.CommandText = commandStr;
					SqlDataReader reader = selectCommand.ExecuteReader();
					reader.Read();
					// From here on Update targets this row and a further Create does nothing.
					id = int.Parse(reader["Id"].ToString());
				}
				cn.Close();
			}
			catch (Exception ex) {
				Console.WriteLine(ex.Message);
				Console.WriteLine(ex.StackTrace);
			if (cn.State == System.Data.ConnectionState.Open) cn.Close();
				throw;
			}
		}

		public void Update() {
			SqlConnection cn = new SqlConnection(connectionString);
			try {
				cn.Open();

				// Prepare colums and values
				string strValues="";
				Hashtable h = GetValues();
				SqlCommand command = new SqlCommand();
				command.Connection = cn;
				int paramIndex = 0;
				foreach(object columnName in h.Keys)
				{
					if(columnName.ToString()=="Id")
						continue;
					strValues += columnName + "= @p" + paramIndex + ",";
					command.Parameters.AddWithValue("@p" + paramIndex, h[columnName]);
					paramIndex++;
				}
				strValues=strValues.Substring(0, strValues.Length-1);  //remove trailing comma

				// The row is matched by Id; an object never created still has id -1, and the
				// statement runs without error.
				string sqlCommand = "UPDATE [" + TableName + "] SET " + strValues + " WHERE " + commonColumns[0] +"="+id ;
				command.CommandText = sqlCommand;
				command.ExecuteNonQuery();
				cn.Close();
			}
			catch (Exception ex) {
				Console.WriteLine(ex.Message);
				Console.WriteLine(ex.StackTrace);
			if (cn.State == System.Data.ConnectionState.Open) cn.Close();
				throw;
			}
		}
		/// <summary>
		/// Removes every row matching the raw constraint text and reports failure by returning
		/// false instead of throwing; true does not mean any row matched.
		/// </summary>
		public bool Delete(string constraint) {	
			SqlConnection cn = new SqlConnection(connectionString);
			try {
				cn.Open();
				
				string commandStr = "DELETE FROM [" + TableName + "] WHERE " + constraint;
				SqlCommand command = new SqlCommand(commandStr, cn);
				command.ExecuteNonQuery();
				cn.Close();
				return true;
			}
			catch (Exception ex) {
				Console.WriteLine(ex.Message);
				Console.WriteLine(ex.StackTrace);
			if (cn.State == System.Data.ConnectionState.Open) cn.Close();
				return false;
			}
		}

		/// <summary>
		/// Runs any statement text on a new connection; a failure is logged and returned as false.
		/// </summary>
		public static bool ExecuteCommand(string myCommand) {	
			SqlConnection cn = new SqlConnection(connectionString);
			try {
				cn.Open();
				
				SqlCommand command = new SqlCommand(myCommand, cn);
				command.ExecuteNonQuery();
				cn.Close();
				return true;
			}
			catch (Exception ex) {
				Console.WriteLine(ex.Message);
				Console.WriteLine(ex.StackTrace);
			if (cn.State == System.Data.ConnectionState.Open) cn.Close();
				return false;
			}
		}

		
		/// <summary>
		/// Day and month are not zero-padded: day 5 and month 3 give 5.3. followed by the year and
		/// the suffix.
		/// </summary>
		public static string DateBg(DateTime dateTime){
			string date = dateTime.Day.ToString();
			date+=".";
			date+=dateTime.Month;
			date+=".";
			date+=dateTime.Year;
			date+=" г.";
			return date;
		}
		/// <summary>
		/// Takes the day before the first dot, the month before the second, and exactly four
		/// characters after that as the year, so the suffix DateBg adds is ignored and its output
		/// parses back. A missing dot or a year shorter than four characters throws
		/// ArgumentOutOfRangeException, and null throws at Trim.
		/// </summary>
		public static DateTime ToDate(string date){
			if(date=="")
			{
				return new DateTime(1900,1,1);
			}
			date = date.Trim();
			int dot = date.IndexOf(".");
			int den = int.Parse(date.Substring(0,dot));
			date=date.Substring(dot+1);
			dot = date.IndexOf(".");
			int mes = int.Parse(date.Substring(0, dot));
			date=date.Substring(dot+1,4);
			int godina = int.Parse(date);
			return  new DateTime(godina, mes, den);
		}

		/// <summary>
		/// Subclasses override this so Find builds objects of their own type.
		/// </summary>
		public virtual Root CreateInstance() {
			return new Root();
		}
		#endregion

		#region Private helper methods
		/// <summary>
		/// Copies every entry of hash2 into hash1; a key already present throws ArgumentException,
		/// and entries copied before it stay.
		/// </summary>
		protected static void ConcatHashtables(Hashtable hash1, Hashtable hash2){
			foreach(object key in hash2.Keys)
				hash1.Add(key, hash2[key]);
		}
		#endregion

		/// <summary>
		/// Subclasses override TableName and Columns with their own fields, and field initializers
		/// run before this body, so these defaults do not replace subclass values.
		/// </summary>
		public Root() {
			this.extraColumns = new string[] {};
			this.commonColumns = new string[] {"Id"};
			this.id = -1;

			this.baseTableName = "";
		}
	}
}
