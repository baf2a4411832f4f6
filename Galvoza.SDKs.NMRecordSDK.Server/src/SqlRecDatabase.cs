using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlClient;

using Galvoza.Core;
using Galvoza.Core.Data;
using Galvoza.Core.Logging;

using Galvoza.NetMedEx.Utility;

using Galvoza.Shared;
using Galvoza.Shared.Data;

namespace Galvoza.SDKs.NMRecordSDK
{
    /// <summary>
    /// An implementation of a recording database for use with the NMRecordSDK
    /// This a SQL server version which requires connection details and appropriate
    /// table names. It implements the INmrDatabase and IRecDbInternal interfaces.
    /// </summary>
	internal sealed class SqlRecDatabase : ComponentBase, IRecDbInternal, INmrDatabase
	{
        // Arbitrary static strings for DataSet DataTables
        private const string DefDataSetTableRecordings   = "Recordings";
        private const string DefDataSetTableRecordMetaData  = "RecordMetaData";
        private const string DefDataSetTableRecordParams    = "RecordParams";

		// Defaults for database table names
		private const string DefTableConstants			= "NMRecordDBConstants";
		private const string DefTableRecordings 		= "NMRecordings";
		private const string DefTableRecordMetaData		= "NMRecordMetaData";
		private const string DefTableRecordParams		= "NMRecordParams";

		// Well-known aliases
		private const string ValueAlias				= "Value";
		private const string RecIdAlias				= "RecID";
		private const string RecVidLoss				= "VidLoss";
		private const string MetaStringAlias		= "StringValue";

        // Interface view of this instance - used where calls are routed through the interface
        private IRecDbInternal m_iThis;

		// local DB vars
		private string			m_connectStr;

		private string			m_tableConstants;
		private string			m_tableRecordings;
		private string			m_tableRecordMetaData;
		private string			m_tableRecordParams;

		public SqlRecDatabase(IPropertyTable props,
						   string location,
						   string connect,
						   SafeLock syncRoot) :
			base(props, syncRoot, location)
		{
			LOG.INFO_SDK("Constructing new SQL Recording Database");
            m_iThis = this;

			m_connectStr		= connect;

			// Table name accessors
			m_tableConstants    = (string)Props.GetOrSet("dbTableNameConstants",
							SqlRecDatabase.DefTableConstants);
			// Table names come from properties, with defaults written back when they are absent.
			// They are concatenated into SQL, so they must be valid identifiers.
			m_tableRecordings   = (string)Props.GetOrSet("dbTableNameRecordings",
							SqlRecDatabase.DefTableRecordings);
			m_tableRecordMetaData = (string)Props.GetOrSet("dbTableNameRecordMetaData",
							SqlRecDatabase.DefTableRecordMetaData);
			m_tableRecordParams = (string)Props.GetOrSet("dbTableNameRecordParams",
							SqlRecDatabase.DefTableRecordParams);

			// Test the connection string
			ValidateDBConnection(m_connectStr);
		}

		~SqlRecDatabase()
		{
			try
			{
				Dispose(false);
			}
			catch
			{
				LOG.WARN_SDK("Failed to dispose database in destructor");
			}
		}

        #region DesignInfo
        #region Design Info
        //--------------------------------------------------------------------------------
        // NMRecord DataBase Design Info
        // This db component uses 3 main tables and a 'constant' table which stores
        // any known, well-defined configuration values that shouldn't change, for
        // instance the version number of the DB schema. The main tables are:
        //		NMRecordings
        //		NMRecordMetaData
        //		NMRecordParams
        //--------------------------------------------------------------------------------
        // NMRecordings Table
        //--------------------------------------------------------------------------------
        // RecID primary key - uniqueIdentifier
        // Location - nvarchar
        // CreateUTC - datetime - UTC Created
        // StartUTC - datetime - UTC
        // EndUTC - datetime - UTC
        // Started - bit - Mark when data storage is really started - storage may be delayed
        // Finished - bit - Mark when data storage has finished - may not close asap...
        // CreatorID - nvarchar - the Hostname of the computer
        //--------------------------------------------------------------------------------
        // NMRecordMetaData Table
        //--------------------------------------------------------------------------------
        // RecID - uniqueIdentifier - Foreign key to the Recordings table
        // Persist - bit - marks an item as permanent
        // TimestampUTC - datetime - UTC
        // Category - nvarchar - category of the meta data
        // AuthorID - nvarchar - the hostname of the creator
        // StringValue - nvarchar - Text value for the item
        // BinaryValue - varbinary - Binary valud for the item
        //--------------------------------------------------------------------------------
        // NMRecordParams Table
        //--------------------------------------------------------------------------------
        // RecID - uniqueIdentifier - Foreign key to the Recordings table
        // Name - nvarchar - the parameter name - internally namespaced with type eg.
        //		string, int64, double. These types are added as formalisms for the return
        //		values that are suffixed to the name, for instance: Source.string
        //		This type name suffix is used to know how to convert the Value to the
        //		returned type - if not supplied the type will be assumed to be 'string'.
        // Value - nvarchar - the parameter value. Stored as a string, the conversion is
        //		performed dependent upon the Name, as in above.
        //--------------------------------------------------------------------------------
        #endregion
        #endregion // DesignInfo

        #region Private Properties
        #region Creator ID
        private string CreatorID
        {
            // The machine name is recorded as the creator and author for rows this process writes.
            get { return System.Environment.MachineName; }
        }
        #endregion // Creator ID

        #region Connection Params
        private string ConnectionString
        {
            get { return m_connectStr; }
        }

        private string TableConstants
        {
            get { return m_tableConstants; }
        }

        private string TableRecordings
        {
            get { return m_tableRecordings; }
        }
        private string TableRecordMetaData
        {
            get { return m_tableRecordMetaData; }
        }
        private string TableRecordParams
        {
            get { return m_tableRecordParams; }
        }
        #endregion // Connection Params
        #endregion // Private Properties

        #region Private Methods

        #region Db Query Helpers
		private void ValidateDBConnection(string connectStr)
		{
			// The version query only checks that the connection and the constants table are
			// usable. Its result is discarded.
			DataSet DS = new DataSet();
			try
			{
				using( SqlConnection conn = new SqlConnection(connectStr) )
				{
					conn.Open();
					try
					{
						using( SqlDataAdapter getConstant =
							new SqlDataAdapter(
							"SELECT const.Value FROM " + this.TableConstants + " const " +
							"WHERE  const.Name = 'NMRecordDBVersion' ", conn) )
						{
							getConstant.Fill(DS);
						}
					}
					finally
					{
						conn.Close();
					}
				}

			}
			catch (Exception ex)
			{
				// Any connection or query failure is wrapped as an ArgumentException on
				// connectStr. The message does not include the connection string.
				ArgumentException rex =
					new ArgumentException("Unable to connect to the database.\n" +
					ex.Message +
					"\nPlease check your connection string.",
					"connectStr", ex);
				LOG.ERROR_SDK(rex.Message);
				throw rex;
			}
			finally
			{
				DS.Dispose();
			}
		}
		private void AddTableMappings(SqlDataAdapter adapter)
		{
			// We add a static mapping of aliases *not* target database table names.
			// Think of the aliases are DataSetNames
			adapter.TableMappings.Add(this.TableRecordings, SqlRecDatabase.DefDataSetTableRecordings);
			adapter.TableMappings.Add(this.TableRecordMetaData, SqlRecDatabase.DefDataSetTableRecordMetaData);
			adapter.TableMappings.Add(this.TableRecordParams, SqlRecDatabase.DefDataSetTableRecordParams);
		}
		private int ExecuteSQLQuery(SqlCommand sqlCommand,
									DataTable dataTarget)
		{
			using( SqlConnection conn = new SqlConnection(m_connectStr) )
			{
				sqlCommand.Connection = conn;
				conn.Open();
				try
				{
					using( SqlDataAdapter adapter = new SqlDataAdapter(sqlCommand) )
					{
						AddTableMappings(adapter);
						return adapter.Fill(dataTarget);
					}
				}
				finally
				{
					conn.Close();
				}
			}
		}
		private int ExecuteSQLQuery(SqlCommand sqlCommand,
									DataSet dataTarget,
                                    string strOptTableName)
		{
			using( SqlConnection conn = new SqlConnection(m_connectStr) )
			{
				sqlCommand.Connection = conn;
				conn.Open();
				try
				{
					using( SqlDataAdapter adapter = new SqlDataAdapter(sqlCommand) )
					{
						AddTableMappings(adapter);
						if( strOptTableName != null )
							return adapter.Fill(dataTarget, strOptTableName);
						else
							return adapter.Fill(dataTarget);
					}
				}
				finally
				{
					conn.Close();
				}
			}
		}
		private System.Data.SqlDbType MapDbType(Type type)
		{
			if( type == typeof(bool) )
				return SqlDbType.Bit;

			if( type == typeof(byte) || type == typeof(sbyte) )
				return SqlDbType.TinyInt;
			if( type == typeof(byte[]) || type == typeof(sbyte[]) )
				return SqlDbType.VarBinary;

			if( type == typeof(char) )
				return SqlDbType.NChar;
			if( type == typeof(string) )
				return SqlDbType.NVarChar;

			if( type == typeof(System.Guid) )
				return SqlDbType.UniqueIdentifier;
			if( type == typeof(DateTime) )
				return SqlDbType.DateTime;

			if( type == typeof(decimal) )
				return SqlDbType.Decimal;
			if( type == typeof(float) || type == typeof(double) )
				return SqlDbType.Float;
			if( type == typeof(short) || type == typeof(ushort) )
				return SqlDbType.SmallInt;
			if( type == typeof(int) || type == typeof(uint) )
				return SqlDbType.Int;
			if( type == typeof(long) || type == typeof(ulong) )
				return SqlDbType.BigInt;

			throw new ArgumentException("Unknown DB type mapping: " + type.Name);
		}
        private SqlCommand MakeMetaDataSelect(System.Guid recid, 
                                                System.DateTime fromUtc,
                                                System.DateTime untilUtc,
                                                NmrMetaFlags mdTypes)
        {
            // Build a query based on the search params
            StringBuilder selCols   =
                new StringBuilder(
                "SELECT meta.RecID , meta.Persist , meta.TimestampUTC , meta.Category , " +
                "meta.AuthorID , meta.StringValue StringValue , meta.BinaryValue ");
            StringBuilder selTabs   =
                new StringBuilder(
                "FROM " + this.TableRecordMetaData + " meta ");
            StringBuilder selWhere  =
                new StringBuilder(
                "WHERE meta.RecID = @RecID ");	// All our queries have this constraint

            // Parameters common to our queries
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.Parameters.AddWithValue("@RecID", recid);

            // Where clause for Time - filterable
            if( !RecDbConvert.IsMinTime(fromUtc) )
            {
                selWhere.Append("AND meta.TimestampUTC >= @TimeFrom ");
                sqlCommand.Parameters.AddWithValue("@TimeFrom", fromUtc);
            }
            if( !RecDbConvert.IsMaxTime(untilUtc) )
            {
                selWhere.Append("AND meta.TimestampUTC <= @TimeUntil ");
                sqlCommand.Parameters.AddWithValue("@TimeUntil", untilUtc);
            }

            // Select for Meta data types
            MetaDataQuery query = RecDbConvert.ConvertQueryFlags(mdTypes);
            if( query.SearchOnPersist )
            {
                selWhere.Append("AND meta.Persist = @Persist ");
                sqlCommand.Parameters.AddWithValue("@Persist", query.Persist);
            }
            // A null Categories array means no category filter. The same holds for Authors below.
            // An empty array would emit "AND ( )", which is invalid SQL.
            if( query.Categories != null )
            {
                selWhere.Append("AND ( ");
                for( int i = 0; i < query.Categories.Length; i++ )
                {
                    if( i > 0 ) selWhere.Append("OR ");

                    // Each value gets its own numbered parameter (@Cat0, @Cat1 and so on), so the
                    // names stay unique within a single command.
                    selWhere.AppendFormat("meta.Category = @Cat{0} ", i);
                    sqlCommand.Parameters.AddWithValue("@Cat"+i, query.Categories[i]);
                }
                selWhere.Append(") ");
            }
            if( query.Authors != null )
            {
                selWhere.Append("AND ( ");
                for( int i = 0; i < query.Authors.Length; i++ )
                {
                    if( i > 0 ) selWhere.Append("OR ");

                    selWhere.AppendFormat("meta.AuthorID = @Auth{0} ", i);
                    sqlCommand.Parameters.AddWithValue("@Auth"+i, query.Authors[i]);
                }
                selWhere.Append(") ");
            }


            // Select for state - active|inactive...
            if( query.SearchOnActive )
            {
                // Add a subselect of the recordings table to determine if we ARE
                // comparing ACTIVE meta or NON-ACTIVE meta - active = time in-range
                // of the Recording's StartUTC -> EndUTC - this implies the following:
                // Started = 1 
                // And ( For ACTIVE: meta.TimestampUTC >= rec.StartTime
                //          ( Either Finished = 0 OR meta.TimestampUTC <= EndTime )
                // Else If NON-ACTIVE:
                //    Either [Started = 0, meta.TimestampUTC < rec.StartTime]
                //    OR     [Finished = 1, meta.TimestampUTC > rec.EndTime]
                // This can be done using an EXISTS subselect on rec.RecID = meta.RecID
                selWhere.Append("AND EXISTS ( ");
                // The EXISTS correlates on RecID so that the active test compares each meta
                // timestamp with its own recording's span. A recording with Finished = 0 counts as
                // open-ended.
                selWhere.Append("SELECT rec.RecID ");
                selWhere.Append("FROM " + this.TableRecordings + " rec ");
                selWhere.Append("WHERE rec.RecID = meta.RecID ");
                if( query.Active )
                {
                    selWhere.Append("AND rec.Started = 1 ");
                    selWhere.Append("AND meta.TimestampUTC >= rec.StartUTC ");
                    selWhere.Append("AND ( rec.Finished = 0 ");
                    selWhere.Append("   OR meta.TimestampUTC <= rec.EndUTC ");
                    selWhere.Append("   ) ");

                }
                else
                {
                    // The inactive branch is the complement of the active one. It matches data
                    // before the start or an unstarted recording, or data after the end of a
                    // finished recording. For example, with StartUTC 10:00 and EndUTC 11:00 on a
                    // finished recording, an item at 09:59 or 11:01 is inactive, while one at
                    // 10:30 is active.
                    selWhere.Append("AND( ");
                    selWhere.Append("    ( rec.Started = 0 ");
                    selWhere.Append("    OR meta.TimestampUTC < rec.StartUTC ");
                    selWhere.Append("    ) ");
                    selWhere.Append(" OR ( rec.Finished = 1 ");
                    selWhere.Append("    AND meta.TimestampUTC > rec.EndUTC ");
                    selWhere.Append("    ) ");
                    selWhere.Append(" ) ");
                }
                selWhere.Append(")");
            }
            sqlCommand.CommandText = selCols.ToString() + selTabs.ToString() + selWhere.ToString();
            return sqlCommand;
        }
		private void RemoveOldMetaData(SqlTransaction sqlTrans,
									   System.Guid recid,
									   DateTime newStartTimeUtc)
		{
			LOG.INFO_SDK("Removing old meta data from recording: " +recid.ToString() );

			// Remember - only non-persistent data gets removed...
			SqlCommand removeOldMetaData =
				new SqlCommand(
				"DELETE FROM " + this.TableRecordMetaData + " " +
				"WHERE RecID      = @RecID AND "+
				"TimeStampUTC < @StartTime AND " +
				"Persist      = 0 " ,
				sqlTrans.Connection,
				sqlTrans);

			removeOldMetaData.Parameters.AddWithValue("@RecID", recid);
			removeOldMetaData.Parameters.AddWithValue("@StartTime", newStartTimeUtc);

			removeOldMetaData.ExecuteNonQuery();
		}
        #endregion // Db Query Helpers

        #region DB Selects
		private bool ExistsRecording(string id)
		{
			return this.ExistsRecording( new Guid(id));
		}
		private bool ExistsRecording(System.Guid recid)
		{
			SqlCommand getByRecID =
				new SqlCommand(
					"SELECT rec.RecID " +
					"FROM   " + this.TableRecordings + " rec " +
					"WHERE  rec.RecID = @RecID ");
			getByRecID.Parameters.AddWithValue("@RecID", recid);

			DataSet dataSetTest = new DataSet();
			try
			{
				if( ExecuteSQLQuery(getByRecID, dataSetTest, "RecIds") == 0 )
					return false;
				else
					return true;
			}
			finally
			{
				getByRecID.Dispose();
				dataSetTest.Dispose();
			}
		}
		private RecDbSet.RecordingsRow GetRecording(string id)
		{
			return this.GetRecording(new System.Guid(id));
		}
		private RecDbSet.RecordingsRow GetRecording(System.Guid recid)
		{
			// Retrieve from the DB the record of it all kicking off...
			SqlCommand getByRecID =
				new SqlCommand(
					"SELECT rec.RecID , rec.Location , rec.CreateUTC , rec.StartUTC , rec.EndUTC , " +
					"rec.Started , rec.Finished , rec.CreatorID " +
					"FROM " + this.TableRecordings + " rec " +
					"WHERE rec.RecID = @RecID ");

			getByRecID.Parameters.AddWithValue("@RecID", recid);

			RecDbSet recordsSetTest = new RecDbSet();
			try
			{
				int count = ExecuteSQLQuery(getByRecID, recordsSetTest.Recordings);
				switch( count )
				{
					case 0:
						return null;
					case 1:
						// RecID is the primary key, so more than one row indicates a schema
						// problem.
						return recordsSetTest.Recordings.Rows[0] as RecDbSet.RecordingsRow;
					default:
						throw new System.InvalidOperationException(
							"Select on Recordings table shouldn't return > 1 rows");
				}
			}
			finally
			{
				recordsSetTest.Dispose();
				getByRecID.Dispose();
			}
		}
		private bool GetParamValue(System.Guid recid, string name, ref string paramValue)
		{
			SqlCommand sqlCommand =
				new SqlCommand(
					"SELECT prm.Value Value " +
					"FROM " + this.TableRecordParams + " prm " +
					"WHERE prm.RecID = @RecID " +
					"AND   prm.Name  = @Name  ");
			sqlCommand.Parameters.AddWithValue("@RecID", recid);
			sqlCommand.Parameters.AddWithValue("@Name", name);

			DataSet recordsSetTest = new DataSet();
			try
			{
				int count = ExecuteSQLQuery(sqlCommand, recordsSetTest, "Param");
				switch( count )
				{
					case 0:
						return false;
					case 1:
					{
						DataRow row = recordsSetTest.Tables["Param"].Rows[0];
						// A stored NULL gives a null paramValue while still returning true, so
						// callers can tell "present but null" from "absent".
						paramValue = row[ValueAlias] as string;
						return true;
					}
					default:
						throw new System.InvalidOperationException("Expecting one row to be returned!");
				}
			}
			finally
			{
				recordsSetTest.Dispose();
				sqlCommand.Dispose();
			}
		}
		private NMRecordSDK.RecDbSet.RecordingsRow AddRecToSet(RecDbSet returnSet, System.Guid recid)
		{
			RecDbSet.RecordingsRow recording = this.GetRecording(recid);
			if( recording == null )
				throw new ArgumentException("No such recording: " + recid.ToString());

			// Import this row into _our_ dataset
			returnSet.Recordings.ImportRow(recording);

			// Find relies on RecID being the RecDbSet primary key. The returned row belongs to
			// returnSet, not to the disposed temporary set.
			return (RecDbSet.RecordingsRow)returnSet.Recordings.Rows.Find(recid);
		}
		private int AddParamsToSet(RecDbSet returnSet, System.Guid recid)
		{
			SqlCommand sqlCommand =
				new SqlCommand(
					"SELECT prm.RecID , prm.Name , prm.Value " +
					"FROM " + this.TableRecordParams + " prm " +
					"WHERE prm.RecID = @RecID ");
			sqlCommand.Parameters.AddWithValue("@RecID", recid);

			int count = 0;
			try
			{
				count = this.ExecuteSQLQuery(sqlCommand, returnSet.RecordParams);
			}
			finally
			{
				sqlCommand.Dispose();
			}
			return count;
		}
        private int AddMetaDataToSet(RecDbSet returnSet,
                                                System.Guid recid, 
                                                System.DateTime fromUtc,
                                                System.DateTime untilUtc,
                                                string metaRegex,
                                                NmrMetaFlags mdTypes)
        {
            SqlCommand sqlCommand = this.MakeMetaDataSelect( recid, fromUtc, untilUtc, mdTypes );

            // Retrieve the data
            int count = 0;

            // No regex filtering...
            if( metaRegex == null || metaRegex == string.Empty )
            {
                try
                {
                    count = this.ExecuteSQLQuery(sqlCommand, returnSet.RecordMetaData);
                }
                finally
                {
                    sqlCommand.Dispose();
                }
                return count;
            }
            else
            {
                // As the regex isn't supported by SQL avaible here, we use a DataSet to hold
                // the rows and filter using the regex. For those that match we import the
                // actual rows into the returnSet. If we imported the filtered set directly, the
                // the row conversion probably wouldn't maintain the table's primary keys...

                DataSet filterSet = new DataSet();
                try
                {
                    this.ExecuteSQLQuery(sqlCommand, filterSet, "MetaData" );

                    // An invalid pattern throws an ArgumentException from the Regex constructor
                    // after the query has already run.
                    Regex regEx = new Regex(metaRegex);

                    foreach( DataRow row in filterSet.Tables["MetaData"].Rows )
                    {
                        string metaString = row[MetaStringAlias] as string;
                        if( metaString != null && regEx.IsMatch(metaString) )
                        {
                            returnSet.RecordMetaData.ImportRow(row);
                            count++;
                        }
                    }
                }
                finally
                {
                    filterSet.Dispose();
                    sqlCommand.Dispose();
                }
            }
            return count;
        }

		private void AddDataToSetById(RecDbSet returnSet,
			System.Guid recid,
			System.DateTime metaFromUtc,
			System.DateTime metaUntilUtc,
			string metaRegex,
			NmrMetaFlags metaTypes)
		{
			try
			{
				// Add the data to return - will get the rec...
				RecDbSet.RecordingsRow rec = this.AddRecToSet(returnSet, recid );
				if( rec == null )
					throw new ArgumentException("Recording not found: " + recid.ToString(), "recid");

				// Add all the params and recording data
				this.AddParamsToSet(returnSet, recid);
				this.AddMetaDataToSet(returnSet, recid, metaFromUtc, metaUntilUtc, metaRegex, metaTypes );
			}
			catch(Exception)
			{
				// We get here if there is no valid data to get from the database
				// eg. A specified session ID is invalid.
				throw;
			}
		}
		private void AddDataToSetByState(RecDbSet returnSet,
										bool active,
										bool inactive,
										string creatorID,
										string sourceRegex,
										string metaRegex,
                                        NmrMetaFlags metaTypes)
		{
			SqlCommand sqlCommand = new SqlCommand();
			DataSet dataSetTest = new DataSet();
			try
			{
				StringBuilder selCols = new StringBuilder("SELECT rec.RecID RecID ");

				StringBuilder selTabs = new StringBuilder("FROM " + this.TableRecordings + " rec ");
				StringBuilder selWhere = new StringBuilder();

				// Search Active|InActive recordings
				if( !inactive && !active )
					return;	// No sessions to get...
				else if( inactive && !active )
					selWhere.Append("WHERE rec.Finished = 1 ");
				else if( !inactive && active )
					selWhere.Append("WHERE rec.Finished = 0 ");
				// else we search active and inactive - no change to the WHERE

				// Search for a creator
				if( creatorID != null )
				{
					// The first condition opens the WHERE clause, and later ones are joined with
					// AND.
					selWhere.Append(selWhere.Length == 0 ? "WHERE rec.CreatorID = @CreatorID " : "AND   rec.CreatorID = @CreatorID ");
					sqlCommand.Parameters.AddWithValue("@CreatorID", creatorID );
				}

				// Search for source match where regex supplied
				Regex sourceFilter = null;
				if( sourceRegex != null && sourceRegex != String.Empty )
				{
					sourceFilter = new Regex(sourceRegex);

					// A LEFT JOIN keeps recordings that have no Source.string param. Their Value
					// is null, so they are dropped whenever a source regex is supplied.
					selCols.Append(", prm.Value Value ");
					selTabs.Append("LEFT JOIN " + this.TableRecordParams + " prm " +
								   "ON  rec.RecID = prm.RecID AND prm.Name  = @SourceName ");
 				    sqlCommand.Parameters.AddWithValue("@SourceName", "Source.string");
				}

				// Construct the full select
				sqlCommand.CommandText = selCols.ToString() + selTabs.ToString() + selWhere.ToString();

				// Get the data...
				this.ExecuteSQLQuery(sqlCommand, dataSetTest, "Candidates");

				// Add all RecIDs  that match the filters
				foreach( DataRow row in dataSetTest.Tables["Candidates"].Rows )
				{
					if( sourceFilter != null )
					{
						string source = row[ValueAlias] as string;
						if( source == null || !sourceFilter.IsMatch(source) )
							continue;
					}
					System.Guid recid = (System.Guid)row[RecIdAlias];

					// Add all params and query recording data
					this.AddDataToSetById(returnSet, recid, DateTime.MinValue, DateTime.MaxValue, metaRegex, metaTypes);
				}
			}
			catch(Exception)
			{
				// We get here if there is no valid data to get from the database
				// eg. A specified session ID is invalid.
				throw;
			}
			finally
			{
				sqlCommand.Dispose();
				dataSetTest.Dispose();
			}
		}
		private void AddDataToSetByTime(RecDbSet returnSet,
										DateTime recFromUtc,
										DateTime recUntilUtc,
										bool fullSpanOnly,
										string sourceRegex,
										string metaRegex,
                                        NmrMetaFlags metaTypes)
		{
			SqlCommand sqlCommand = new SqlCommand();
			DataSet dataSetTest = new DataSet();
			try
			{
				// Equal times are rejected too, so a zero-length window is invalid.
				if( recFromUtc >= recUntilUtc )
					throw new System.ArgumentException("From time must be earlier than until time");

				StringBuilder selCols = new StringBuilder("SELECT rec.RecID RecID ");
				StringBuilder selTabs = new StringBuilder("FROM " + this.TableRecordings + " rec ");
				StringBuilder selWhere = new StringBuilder("WHERE rec.Started = 1 ");

				// A full-span match needs the recording to cover the whole window. It must have
				// started by "from" and either still be open or have ended at or after "until".
				// For example, a window from 10:00 to 11:00 matches a recording spanning 09:00 to
				// 12:00, but not one spanning 10:30 to 12:00.
				if( fullSpanOnly )
				{
					if( RecDbConvert.IsMinTime( recFromUtc) )
						throw new System.ArgumentException("Must specify a 'from' Time for fullSpan search", "recFromUtc");

					selWhere.Append("AND rec.StartUTC <= @FromTime ");
					selWhere.Append("AND ( rec.Finished = 0 ");
					if( !RecDbConvert.IsMaxTime(recUntilUtc) )
						selWhere.Append("OR rec.EndUTC >= @UntilTime ");
					selWhere.Append("    ) ");
				}
				else
				{
					// An overlap match needs the recording to start before the window ends and to
					// end after the window starts; an open recording counts as unending.
					if( !RecDbConvert.IsMaxTime(recUntilUtc) )
						selWhere.Append("AND rec.StartUTC <= @UntilTime ");
					if( !RecDbConvert.IsMinTime(recFromUtc) )
					{
						selWhere.Append("AND (  rec.Finished = 0 ");
						selWhere.Append("    OR rec.EndUTC  >= @FromTime ");
						selWhere.Append("    ) ");
					}
				}

				// Add the time args - they'll either all be there, or come through as DateTime.Max
				if( !RecDbConvert.IsMinTime( recFromUtc) )
					sqlCommand.Parameters.AddWithValue("@FromTime", recFromUtc);
				if( !RecDbConvert.IsMaxTime( recUntilUtc) )
					sqlCommand.Parameters.AddWithValue("@UntilTime", recUntilUtc);

				// Search for source match where regex supplied
				Regex sourceFilter = null;
				if( sourceRegex != null && sourceRegex != String.Empty )
				{
					sourceFilter = new Regex(sourceRegex);

					selCols.Append(", prm.Value Value ");
					selTabs.Append("LEFT JOIN " + this.TableRecordParams + " prm " +
						"ON  rec.RecID = prm.RecID AND prm.Name  = @SourceName ");
					sqlCommand.Parameters.AddWithValue("@SourceName", "Source.string");
				}

				// Construct the full select
				sqlCommand.CommandText = selCols.ToString() + selTabs.ToString() + selWhere.ToString();

				// Get the data...
				ExecuteSQLQuery(sqlCommand, dataSetTest, "Candidates");

				// Add all RecIDs  that match the filters
				foreach( DataRow row in dataSetTest.Tables["Candidates"].Rows )
				{
					System.Guid recid = (System.Guid)row[RecIdAlias];

					if( sourceFilter != null )
					{
						string source = row[ValueAlias] as string;
						if( source == null || !sourceFilter.IsMatch(source) )
							continue;
					}

					// Add all params and the recording data
					this.AddDataToSetById(returnSet, recid, DateTime.MinValue, DateTime.MaxValue, metaRegex, metaTypes);
				}
            }
            catch (Exception)
            {
                // We get here if there is no valid data to get from the database
                // eg. A specified session ID is invalid.
                throw;
            }
            finally
            {
                sqlCommand.Dispose();
                dataSetTest.Dispose();
            }
        }
        #endregion // DB Selects

        #region DB Inserts
		private void InsertRecording(SqlConnection sqlConn, SqlTransaction trans, RecDbSet.RecordingsRow recRow)
		{
			string insCmmd =
				"INSERT INTO " + this.TableRecordings + " " +
				" ( " +
				"RecID " +
				" , Location " +
				" , CreateUTC " +
				" , StartUTC " +
				" , EndUTC " +
                " , CreatorID " +
				" ) " +
				" VALUES " +
				" ( " +
				"@RecID " +
				" , @Location " +
				" , @CreateUTC " +
				" , @StartUTC " +
				" , @EndUTC " +
                " , @CreatorID " +
				" ) ";

			SqlCommand addRecording = null;
			if( trans != null )
				addRecording = new SqlCommand(insCmmd, trans.Connection, trans);
			else
				addRecording = new SqlCommand(insCmmd, sqlConn);

			addRecording.Parameters.AddWithValue("@RecID", recRow.RecID);
			addRecording.Parameters.AddWithValue("@Location", recRow.Location);
			addRecording.Parameters.AddWithValue("@CreateUTC", recRow.CreateUTC);
			if( !recRow.IsStartUTCNull() )
				addRecording.Parameters.AddWithValue("@StartUTC",  recRow.StartUTC);
			else
				addRecording.Parameters.AddWithValue("@StartUTC", DBNull.Value);
			if( !recRow.IsEndUTCNull() )
				addRecording.Parameters.AddWithValue("@EndUTC", recRow.EndUTC);
			else
				addRecording.Parameters.AddWithValue("@EndUTC", DBNull.Value);
			addRecording.Parameters.AddWithValue("@CreatorID", recRow.CreatorID);

			try
			{
				addRecording.ExecuteNonQuery();
			}
			finally
			{
				addRecording.Dispose();
			}
		}
		private void InsertRecordings(SqlConnection sqlConn, SqlTransaction trans, RecDbSet.RecordingsDataTable recTable)
		{
			for( int i=0; i<recTable.Count; i++ )
			{
				this.InsertRecording(sqlConn, trans, recTable[i]);
			}
		}
		private void InsertParams(SqlConnection sqlConn, SqlTransaction trans, RecDbSet.RecordParamsDataTable paramsTable)
		{
			this.InsertParams(sqlConn, trans, paramsTable, false);
		}
		private void InsertParam(SqlConnection sqlConn, SqlTransaction trans, RecDbSet.RecordParamsRow paramRow)
		{
			string insCmmd =
				"INSERT INTO " + this.TableRecordParams + " " +
				" ( " +
				"RecID " +
				" , Name " +
				" , Value " +
				" ) " +
				" VALUES " +
				" ( " +
				"@RecID " +
				" , @Name " +
				" , @Value " +
				" ) ";

			SqlCommand addParams = null;
			if( trans != null )
				addParams = new SqlCommand(insCmmd, trans.Connection, trans);
			else
				addParams = new SqlCommand(insCmmd, sqlConn);
			try
			{
				addParams.Parameters.AddWithValue("@RecID", paramRow.RecID);
				addParams.Parameters.AddWithValue("@Name", paramRow.Name);
				if( !paramRow.IsValueNull() )
					addParams.Parameters.AddWithValue("@Value", paramRow.Value);
				else
					addParams.Parameters.AddWithValue("@Value", DBNull.Value);

				addParams.ExecuteNonQuery();
			}
			finally
			{
				addParams.Dispose();
			}
		}
		private void InsertParams(SqlConnection sqlConn, SqlTransaction trans, RecDbSet.RecordParamsDataTable paramsTable, bool ignoreErrors)
		{
			for( int i=0; i<paramsTable.Count; i++ )
			{
                // Guard against errors for optional parameters
                try
                {
				    this.InsertParam(sqlConn, trans, paramsTable[i]);
                }
                catch( Exception e)
                {
                    if (!ignoreErrors)
                        throw e;
                }
			}
		}
		private void InsertMeta(SqlConnection sqlConn, SqlTransaction trans, RecDbSet.RecordMetaDataRow metaRow)
		{
			string insCmmd =
				"INSERT INTO " + this.TableRecordMetaData + " " +
				" ( " +
				"RecID " +
				" , Persist " +
				" , TimestampUTC " +
				" , Category " +
				" , AuthorID " +
				" , StringValue " +
				" ) " +
				" VALUES " +
				" ( " +
				"@RecID " +
				" , @Persist " +
				" , @TimestampUTC " +
				" , @Category " +
				" , @AuthorID " +
				" , @StringValue " +
				" ) ";

			SqlCommand addMetaData = null;
			if( trans != null )
				addMetaData = new SqlCommand(insCmmd, trans.Connection, trans);
			else
				addMetaData = new SqlCommand(insCmmd, sqlConn);

			try
			{
				addMetaData.Parameters.AddWithValue("@RecID", metaRow.RecID);
				addMetaData.Parameters.AddWithValue("@Persist", metaRow.Persist);
				addMetaData.Parameters.AddWithValue("@TimestampUTC", metaRow.TimestampUTC);
				if( !metaRow.IsCategoryNull() )
					addMetaData.Parameters.AddWithValue("@Category", metaRow.Category);
				else
					addMetaData.Parameters.AddWithValue("@Category", DBNull.Value);
				if( !metaRow.IsAuthorIDNull() )
					addMetaData.Parameters.AddWithValue("@AuthorID", metaRow.AuthorID);
				else
					addMetaData.Parameters.AddWithValue("@AuthorID", DBNull.Value);
				if( !metaRow.IsStringValueNull() )
					addMetaData.Parameters.AddWithValue("@StringValue", metaRow.StringValue);
				else
					addMetaData.Parameters.AddWithValue("@StringValue", DBNull.Value);

				addMetaData.ExecuteNonQuery();
			}
			finally
			{
				addMetaData.Dispose();
			}
		}
		private void InsertMetaData(SqlConnection sqlConn, SqlTransaction trans, RecDbSet.RecordMetaDataDataTable metaTable)
		{
			for( int i=0; i<metaTable.Count; i++ )
			{
				this.InsertMeta(sqlConn, trans, metaTable[i]);
			}
		}

		private void InsertDataset(RecDbSet dbSet)
		{
			using( SqlConnection sqlConn = new SqlConnection( m_connectStr ) )
			{
				sqlConn.Open();
				// The recordings are inserted first, because meta and param rows refer to them by
				// RecID. Everything commits or rolls back together.
				SqlTransaction sqlTrans = sqlConn.BeginTransaction(IsolationLevel.ReadCommitted);
				try
				{
					this.InsertRecordings(sqlConn, sqlTrans, dbSet.Recordings);
					this.InsertMetaData(sqlConn, sqlTrans, dbSet.RecordMetaData);
					this.InsertParams(sqlConn, sqlTrans, dbSet.RecordParams);

					sqlTrans.Commit();
				}
				catch(Exception)
				{
					if( sqlTrans != null )
						sqlTrans.Rollback();
					throw;
				}
				finally
				{
					if( sqlTrans != null )
						sqlTrans.Dispose();
					sqlConn.Close();
				}
			}
		}
        #endregion // DB Inserts

        #region DB updates
        private void UpdateRecording(SqlConnection sqlConn, SqlTransaction trans, RecDbSet.RecordingsRow recRow, string[] colsToUpdate)
        {
            // Build an update based on supplied colnames
            SqlCommand sqlCommand = new SqlCommand();
            if (trans != null)
                sqlCommand.Transaction = trans;
            sqlCommand.Connection = sqlConn;
            try
            {
                int count = 0;
                StringBuilder updateCmmd =
                    new StringBuilder("UPDATE " + this.TableRecordings + " SET ");
                string paramName;
                foreach( string colName in colsToUpdate )
                {
                    if (count > 0) 
                        updateCmmd.Append(", ");
                    // Column names are placed directly into the SQL text. UpdateRecordings and
                    // UpdateParams first check that each name is a column of the typed table.
                    paramName = string.Format("@{0}", colName);
                    updateCmmd.AppendFormat("{0} = {1} ", colName, paramName );
                    sqlCommand.Parameters.AddWithValue(paramName, recRow[colName]);

                    count++;
                }
                updateCmmd.Append("WHERE RecID = @RecID ");
                sqlCommand.Parameters.AddWithValue("@RecID", recRow.RecID);
                sqlCommand.CommandText = updateCmmd.ToString();
                sqlCommand.ExecuteNonQuery();
            }
            finally
            {
                sqlCommand.Dispose();
            }
        }
        private void UpdateRecordings(SqlConnection sqlConn, SqlTransaction trans, RecDbSet.RecordingsDataTable recTable, params string[] colsToUpdate)
        {
            // All column names are checked before any row is updated, so a bad name never leaves a
            // partial update.
            if (colsToUpdate == null || colsToUpdate.Length == 0)
                throw new System.ArgumentException("No columns or invalid columns specified", "colsToUpdate");

            // check params first
            for (int i = 0; i < colsToUpdate.Length; i++)
                if (!recTable.Columns.Contains(colsToUpdate[i]))
                    throw new System.ArgumentException("Table doesn't contain column " + colsToUpdate[i]);
            // fully checked - commence update cmmd
            for (int i = 0; i < recTable.Count; i++)
            {
                this.UpdateRecording(sqlConn, trans, recTable[i], colsToUpdate);
            }
        }

        private void UpdateParam(SqlConnection sqlConn, SqlTransaction trans, RecDbSet.RecordParamsRow paramRow, string[]  colsToUpdate)
        {
            // Build an update based on supplied colnames
            SqlCommand sqlCommand = new SqlCommand();
            if (trans != null)
                sqlCommand.Transaction = trans;
            sqlCommand.Connection = sqlConn;
            try
            {
                StringBuilder updateCmmd =
                    new StringBuilder("UPDATE " + this.TableRecordParams + " SET ");
                int count = 0;
                string paramName;
                foreach( string colName in colsToUpdate )
                {
                    if (count > 0) 
                        updateCmmd.Append(", ");
                    paramName = string.Format("@{0}", colName);
                    updateCmmd.AppendFormat("{0} = {1} ", colName, paramName );
                    sqlCommand.Parameters.AddWithValue(paramName, paramRow[colName]);

                    count++;
                }
                // Params are keyed by RecID plus Name, so only the matching named value is
                // updated.
                updateCmmd.Append(
                    "WHERE RecID = @RecID " +
                    "AND   Name  = @Name " );
                sqlCommand.Parameters.AddWithValue("@RecID", paramRow.RecID);
                sqlCommand.Parameters.AddWithValue("@Name", paramRow.Name);
                sqlCommand.CommandText = updateCmmd.ToString();
                sqlCommand.ExecuteNonQuery();
            }
            finally
            {
                sqlCommand.Dispose();
            }
        }
        private void UpdateParams(SqlConnection sqlConn, SqlTransaction trans, 
                                    RecDbSet.RecordParamsDataTable paramsTable,
                                    params string[] colsToUpdate)
        {
            if (colsToUpdate == null || colsToUpdate.Length == 0)
                throw new System.ArgumentException("No columns to update", "colsToUpdate");
            // check params first
            for (int i = 0; i < colsToUpdate.Length; i++)
                if (!paramsTable.Columns.Contains(colsToUpdate[i]))
                    throw new System.ArgumentException("Table doesn't contain column " + colsToUpdate[i]);
            // all checked - commence update cmmd
            for (int i = 0; i < paramsTable.Count; i++)
            {
                this.UpdateParam(sqlConn, trans, paramsTable[i], colsToUpdate);
            }
        }
        #endregion // DB updates
        #endregion // Private Methods

        #region Component Overrides
        /// <summary>
        /// Nothing is held between calls, because each operation opens and closes its own
        /// connection.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
        }
		#endregion // Component Overrides

		#region IRecDbInternal Interface
		#region Recording and Completion
		void IRecDbInternal.CreateRecording(string id,
											string metaData,
											string file,
											string sourceTarget,
											NamedValue[] extData)
		{
			// See if we have en entry with this ID - supplying a bogus session supplied by the
			// user (not generated from this class) may clash with the internal UUIDs if the
			// clients hand the client supplied session_ids through this database interface

			System.Guid recid = new Guid(id);
			// The id must parse as a Guid, and a duplicate is rejected before anything is written.
			if( this.ExistsRecording(recid) )
				throw new ArgumentException("A recording with ID " + id + " already exists", "id");

			// Ensure the filename is full qualified - If we recover the database at a later
			// time, we need to preserve the correct locations...
			if( !System.IO.Path.IsPathRooted(file) )
			{
				file = System.IO.Path.GetFullPath(file);
				// We get an absolute path from the above operation...
			}

			// Create a new chunk of data to write to the DB
			RecDbSet dataSet = new RecDbSet();
			try
			{
                RecDbSet.RecordingsRow recs = dataSet.Recordings.NewRecordingsRow();
				recs.RecID 					= recid;
				recs.Location				= file;
				recs.CreateUTC 				= DateTime.UtcNow;
				recs.CreatorID				= this.CreatorID;
				dataSet.Recordings.AddRecordingsRow(recs);

				// A persistent meta data entry
				dataSet.RecordMetaData.
									AddRecordMetaDataRow(recs,
                                                         true,
										                 recs.CreateUTC,
										                 "internal:start",
                                                         null,
										                 metaData,
										                 null);

				// The client may register 'any' extra params - typically much over kill but it
				// allows extendability for different recording types...

				// Source is a mandatory named param...
				dataSet.RecordParams.AddRecordParamsRow(recs, "Source.string", sourceTarget);

				// Add any supplied values
				if( extData != null )
				{
					foreach( NamedValue extValPair in extData )
					{
						dataSet.RecordParams.AddRecordParamsRow(recs, RecDbParams.MakeName(extValPair.Name, extValPair.TypeString), extValPair.ValueString);
					}
				}

				// Do the insert
				this.InsertDataset(dataSet);
			}
			finally
			{
				dataSet.Dispose();
			}
		}
        void IRecDbInternal.UpdateOnRestart(string id)
        {
            RecDbSet.RecordingsRow recs = this.GetRecording(id);
            if (recs == null)
            {
                LOG.ERROR("Don't have entry with id: " + id);
                throw new ArgumentException("Don't have entry with id: " + id);
            }

            // when, now? when do we start (technically)
            DateTime currentTime = DateTime.Now;

            RecDbSet dataSet = null;
            using (SqlConnection sqlConn = new SqlConnection(m_connectStr))
            {
                sqlConn.Open();
                SqlTransaction sqlTrans = sqlConn.BeginTransaction(IsolationLevel.ReadCommitted);
                try
                {
                    // The gap note records the previous end (converted to local time) and the
                    // restart time, both in the "u" sortable format. This must run before EndUTC
                    // is cleared below, because it reads recs.EndUTC; on a row with a null EndUTC
                    // the typed accessor throws and the transaction is rolled back.
                    string metaString = "recVidLossMeta:" + recs.EndUTC.ToLocalTime().ToString("u") + ":" + currentTime.ToString("u");
                    this.AddMetaData(id, metaString, NmrMetaFlags.RESTART, currentTime.ToUniversalTime(), false, sqlTrans);
                    this.AddMetaData(id, "Recording session re-started", NmrMetaFlags.RESTART, currentTime.ToUniversalTime(), false, sqlTrans);

                    // and update end time
                    recs.SetEndUTCNull();
                    dataSet = new RecDbSet();
                    dataSet.Recordings.ImportRow(recs);
                    // Only EndUTC is written back, so the stored row reads as unfinished-by-time
                    // again. Both gap entries and this update share one transaction, so either all
                    // three land or none do.
                    this.UpdateRecordings(sqlConn, sqlTrans, dataSet.Recordings, "EndUTC");

                    sqlTrans.Commit();
                }
                catch (Exception)
                {
                    if (sqlTrans != null)
                        sqlTrans.Rollback();
                   throw;
                }
                finally
                {
                    if (dataSet != null)
                        dataSet.Dispose();
                    if (sqlTrans != null)
                        sqlTrans.Dispose();
                    sqlConn.Close();
                }
            }
        }

        bool IRecDbInternal.UpdateRecording(string id, DateTime newStartTime, bool utc, string sourceTarget)
		{
			bool retVal = false;	// Used to indicate updates happened

			if( !utc )
				newStartTime = newStartTime.ToUniversalTime();

			// See if we have en entry with this ID
			RecDbSet.RecordingsRow recs = this.GetRecording(id);
			if( recs == null )
			{
				LOG.ERROR("Don't have entry with id: " + id);
				throw new ArgumentException("Don't have entry with id: " + id);
			}

			if( !recs.IsStartUTCNull() )
			{
				DateTime startTime		= recs.StartUTC;

				// Cmp for time change in whole seconds
				TimeSpan currentTime	= TimeSpan.FromTicks(startTime.Ticks);
				TimeSpan newTime		= TimeSpan.FromTicks(newStartTime.Ticks);

				// Only update if new time is after existing...
				if( currentTime.TotalSeconds < newTime.TotalSeconds )
				{
					recs.StartUTC	= newStartTime;
					// rely on the autosetting of restart for all old meta data...
					retVal = true;	// We have updated the table
				}
			}
			else
			{
				recs.StartUTC	= newStartTime;
				retVal = true;	// We have updated the table
			}

			// Determine if we are using parameters for the "Source.string" record, or
			// if we need to add it - we check the current value of the param also as we
			// may be re-writing the same damn thing :)
			string sourceParamValue = "NotFound";
			bool oldSourceExists = this.GetParamValue( recs.RecID, "Source.string", ref sourceParamValue );

			// Create a new chunk of data
			RecDbSet dataSet = new RecDbSet();
			dataSet.Recordings.ImportRow(recs);

			using( SqlConnection sqlConn = new SqlConnection( m_connectStr ) )
			{
				sqlConn.Open();
				SqlTransaction sqlTrans = sqlConn.BeginTransaction(IsolationLevel.ReadCommitted);
				try
				{
					// Update the recording table with the new time
					if( retVal )
					{
						this.UpdateRecordings(sqlConn, sqlTrans, dataSet.Recordings, "StartUTC");

						// If we have changed the time for the start of the recording, we no longer
						// have certainty that pre-meta data is valid - so delete it...
						this.RemoveOldMetaData(sqlTrans, recs.RecID, newStartTime);
					}

					// Finally insert/refresh the "Source.string" param
					RecDbSet.RecordParamsRow sourceNameRow = dataSet.RecordParams.NewRecordParamsRow();
					sourceNameRow.RecID = recs.RecID;
					sourceNameRow.Name = "Source.string";
					sourceNameRow.Value = sourceTarget;
					dataSet.RecordParams.AddRecordParamsRow(sourceNameRow);

					// The param is inserted when absent and updated when its stored value
					// differs from sourceTarget.
					if( !oldSourceExists )
						this.InsertParams(sqlTrans.Connection, sqlTrans, dataSet.RecordParams);
					else if( sourceParamValue != sourceTarget )
						this.UpdateParams(sqlTrans.Connection, sqlTrans, dataSet.RecordParams, ValueAlias);

					sqlTrans.Commit();
				}
				catch(Exception)
				{
					if( sqlTrans != null )
						sqlTrans.Rollback();
					retVal = false;
				}
				finally
				{
					if( sqlTrans != null )
						sqlTrans.Dispose();
					sqlConn.Close();
				}
			}
			return retVal;
		}
		void IRecDbInternal.CompleteRecording(	string id,
												string meta,
												DateTime endTime,
												bool utc)
		{
			if( utc == false )
				endTime = endTime.ToUniversalTime();

			// See if we have en entry with this ID
			RecDbSet.RecordingsRow recs = this.GetRecording(id);
			if( recs == null )
			{
				LOG.ERROR("Don't have entry with id: " + id);
				throw new ArgumentException("Don't have entry with id: " + id);
			} 

			if( recs.Finished == true )
			{
				LOG.ERROR_SDK("Recording {0} has already been completed", id);
				throw new System.InvalidOperationException("Recording has already been completed");
			}

			// Create a new chunk of data
			RecDbSet dataSet = new RecDbSet();
			ArrayList cols = new ArrayList();

			// Update both the start and end times if need be...
			if( recs.IsStartUTCNull() )
			{
				recs.StartUTC = endTime;
				cols.Add("StartUTC");
			}
			recs.EndUTC = endTime;
			cols.Add("EndUTC");

			dataSet.Recordings.ImportRow(recs);

			if( meta != null )
            {
                dataSet.RecordMetaData.AddRecordMetaDataRow(recs, false,
                                             endTime,
                                             "internal:end",
                                             null,
                                             meta,
                                             null);
            }

			using( SqlConnection sqlConn = new SqlConnection( m_connectStr ) )
			{
				sqlConn.Open();
				SqlTransaction sqlTrans = sqlConn.BeginTransaction(IsolationLevel.ReadCommitted);
				try
				{
					this.UpdateRecordings(sqlConn, sqlTrans, dataSet.Recordings, (string[])cols.ToArray(typeof(string)));
					if( meta != null )
						this.InsertMetaData(sqlConn, sqlTrans, dataSet.RecordMetaData);
					sqlTrans.Commit();
				}
				catch( Exception ex )
				{
					if( sqlTrans != null )
						sqlTrans.Rollback();
					LOG.ERROR_EX("Unable to complete recording with ID {0}: {1}",id, ex.Message);
					throw;
				}
				finally
				{
					if( sqlTrans != null )
						sqlTrans.Dispose();
					dataSet.Dispose();
					sqlConn.Close();
				}
			}
		}
		void IRecDbInternal.CompleteSegment(string id,
											DateTime startTime,
											DateTime endTime,
											NmrRecSet metaAndExtData,
											string sourceName)
		{
			System.Guid recid = new Guid(id);
			startTime = startTime.ToUniversalTime();
			endTime = endTime.ToUniversalTime();

			// See if we have en entry with this ID
			RecDbSet.RecordingsRow recs = this.GetRecording(recid);
			if( recs == null )
			{
				LOG.ERROR("Don't have entry with id: " + id);
				throw new ArgumentException("Don't have entry with id: " + id);
			} 

			// Segments may only be completed after their recording has finished. The
			// recSegRecID.string param, checked next, marks the row as a segment.
			if( recs.Finished != true )
			{
				LOG.ERROR("Recording has not yet completed" + id);
				throw new System.InvalidOperationException(
					"Recording has not yet completed" + id);
			}

			// Must at least have a valid "Recording Segment" param...
			// See if this has the "Segment Parent" rec param - if not, it ain't a segment...
			string segment = "NotFound";
			bool segmentParamExists = this.GetParamValue( recid, "recSegRecID.string", ref segment );
			if( !segmentParamExists )
				throw new ArgumentException("Recording is not a segment: " + id);

			string oldSource = "NotFound";
			bool sourceParamExists = this.GetParamValue(recid, "Source.string", ref oldSource);

			// We have an existing Recording - we need to:
			// 1) Corrected the Locale Times to UTC Times - must have TZ adjusted
			// 2) Add new (transient) meta data to DB
			// 3) Add new recording params - if any
			RecDbSet dataSet = new RecDbSet();
			try
			{
				using( SqlConnection sqlConn = new SqlConnection( m_connectStr ) )
				{
					sqlConn.Open();
					SqlTransaction sqlTrans = sqlConn.BeginTransaction(IsolationLevel.ReadCommitted);
					try
					{
						// Update the state of the recording element
						recs.CreateUTC		=	startTime;
						recs.StartUTC		=	startTime;
						recs.EndUTC			=	endTime;

						// Update the recording table
						dataSet.Recordings.ImportRow(recs);
						UpdateRecordings(sqlConn, sqlTrans, dataSet.Recordings,
									"CreateUTC", "StartUTC", "EndUTC");

						// Add the new source
						if( sourceParamExists && oldSource != sourceName )
						{
							RecDbSet.RecordParamsRow sourceNameRow = dataSet.RecordParams.NewRecordParamsRow();
							sourceNameRow.RecID = recid;
							sourceNameRow.Name = "Source.string";
							sourceNameRow.Value = sourceName;
							dataSet.RecordParams.AddRecordParamsRow(sourceNameRow);
							UpdateParams(sqlConn, sqlTrans, dataSet.RecordParams, ValueAlias);
						}

						// Convert the supplied meta and et data...
						RecDbSet tempDataSet =
							RecDbConvert.ConvertRecSet(metaAndExtData,
														   System.TimeZone.CurrentTimeZone,
														   this.CreatorID);
						try
						{
							this.InsertMetaData(sqlConn, sqlTrans, tempDataSet.RecordMetaData );

							// This will always miss the recordings id param - add it here
							if( !sourceParamExists )
							{
								// Add the recording recordingID parameter - internal
								RecDbSet.RecordParamsRow recParam = tempDataSet.RecordParams.NewRecordParamsRow();
								recParam.RecID = recid;
								recParam.Name = "Source.string";
								recParam.Value = sourceName;
								tempDataSet.RecordParams.AddRecordParamsRow(recParam);
							}

							// ignoreErrors is true, so individual param inserts that fail (for
							// example, duplicates) are skipped without aborting the transaction.
							this.InsertParams(sqlConn, sqlTrans, tempDataSet.RecordParams, true);
						}
						finally
						{
							tempDataSet.Dispose();
						}
						sqlTrans.Commit();
					}
					catch(Exception ex)
					{
						LOG.ERROR_EX("DB update failure while Completing Segment\n{0}", ex.Message);
						if( sqlTrans != null )
							sqlTrans.Rollback();
                        // Using "throw ex" resets the stack trace, but the rollback has already
                        // happened by this point.
                        throw ex;   // Re-throw so users may see what the DB has choked on
					}
					finally
					{
						if( sqlTrans != null )
							sqlTrans.Dispose();
						sqlConn.Close();
					}
				}
			}
			finally
			{
				dataSet.Dispose();
			}
		}
		#endregion // Recording and Completion

		#region Remove Entry and Complete
		void IRecDbInternal.RemoveEntry(string id)
		{
			System.Guid recid = new Guid(id);
			// A missing id is a silent no-op. Only the recordings row is deleted here, so child
			// rows depend on database cascade rules.
			if( !this.ExistsRecording(recid))
				return;

			// Delete this from the DB
			SqlCommand sqlCommand = null;
			using( SqlConnection sqlConn = new SqlConnection( m_connectStr ) )
			{
				sqlConn.Open();
				try
				{
					sqlCommand =
						new SqlCommand(
							"DELETE FROM " + this.TableRecordings + " " +
							"WHERE RecID = @RecID ",
							sqlConn);
					sqlCommand.Parameters.AddWithValue("@RecID", recid);

					sqlCommand.ExecuteNonQuery();
				}
				catch(Exception)
				{
					throw;
				}
				finally
				{
					if( sqlCommand != null)
						sqlCommand.Dispose();
					sqlConn.Close();
				}
			}
		}
		#endregion // Remove Entry

		#region Meta Data and Query
		private void AddMetaData(	string id,
									string meta,
									NmrMetaFlags flags,
									System.DateTime ts,
									bool adjustFlags,
									SqlTransaction sqlTrans)
		{
			if( meta == null )
			{
				LOG.ERROR("Cannot add a null meta data string");
				throw new System.ArgumentException("Cannot add a null string");
			}

			// First see if we have en entry with this ID
			RecDbSet.RecordingsRow recs = this.GetRecording(id);
			if( recs == null )
				throw new ArgumentException(string.Format("No such recording {0}",id));

			// We may need to adjust the persistence flag if we have finished...
			if( adjustFlags && recs.Finished )
				flags |= NmrMetaFlags.PERSIST;

			// We try to convert the flags - which are lossy in both directions
			bool persistent;
			string category;
			string author;
			RecDbConvert.ConvertFromFlags(flags, out persistent, out category, out author);


			// Now create the data value
			RecDbSet dataSet = new RecDbSet();
			dataSet.Recordings.ImportRow(recs);
			dataSet.RecordMetaData.AddRecordMetaDataRow( recs,
										persistent,
										ts,
										category,
										author,
										meta,
										new byte[0] );

			// Do the insert - singular operation
			try
			{
                // Use the supplied transaction context when required...
				if( sqlTrans != null )
				{
					this.InsertMetaData(sqlTrans.Connection, sqlTrans, dataSet.RecordMetaData );
				}
				else
				{
					using( SqlConnection sqlConn = new SqlConnection( m_connectStr ) )
					{
						sqlConn.Open();
						try
						{
							this.InsertMetaData(sqlConn, null, dataSet.RecordMetaData );
						}
						catch(Exception)
						{
							throw;
						}
						finally
						{
							sqlConn.Close();
						}
					}
				}
			}
			finally
			{
				if( dataSet != null )
					dataSet.Dispose();
			}
		}
		void IRecDbInternal.AddMetaData(string id, string meta, NmrMetaFlags flags)
		{
			System.DateTime timestamp = System.DateTime.UtcNow;
			this.AddMetaData(id, meta, flags, timestamp, true, null);
		}
		string IRecDbInternal.ImportRecording( NmrRecSet recSet)
		{
			// We current only support a single import/export - conveniece developer work
			if( recSet.Recs.Count != 1 )
				throw new ArgumentException("Can only import a single recording at a time");
			NmrRecSet.RecsRow rec = recSet.Recs[0];

			bool alreadyExists = this.ExistsRecording(rec.RecID);

			// Convert the recording set into a database set...
			// we use the timezone to convert the recsets times to UTC (if req)
			RecDbSet dbSet = RecDbConvert.ConvertRecSet(recSet, System.TimeZone.CurrentTimeZone, this.CreatorID);

			try
			{
				// we write a whole chunk to the database...
				this.InsertDataset(dbSet);
			}
			finally
			{
				dbSet.Dispose();
			}
			return rec.RecID;
		}

		#endregion // Meta data and Query
		#endregion // IRecDbInternal Interface

		#region INamrDatabase Interface
		int INmrDatabase.GetSessionCount()
		{
			SqlCommand getCount =
				new SqlCommand("SELECT COUNT( rec.RecID ) AS CountRecs FROM " + this.TableRecordings + " rec ");

			DataSet dataSetTest = new DataSet();
			int result;
			try
			{
				result = this.ExecuteSQLQuery(getCount, dataSetTest, "TheCount");
				// COUNT always returns exactly one row. Fill's return value is the row count, not
				// the count itself.
				if( result != 1 )
					throw new System.InvalidOperationException("Expecting select count to return 1 row only");
			}
			finally
			{
				getCount.Dispose();
			}

			// Convert returned row into an int
			int count = 0;
			DataRow row = dataSetTest.Tables["TheCount"].Rows[0];
			// The cast assumes SQL Server's COUNT yields an int, which holds below 2^31 rows.
			count = (int)row["CountRecs"];

			dataSetTest.Dispose();

			return count;
		}
		NmrRecSet INmrDatabase.GetSessionInfo(string recid)
		{
            // Routing through m_iThis reaches the explicit interface implementation, which cannot
            // be called directly on this.
            return m_iThis.GetSessionMetaData(recid,
                                     System.DateTime.MinValue,
                                     System.DateTime.MaxValue,
                                     null,
                                     NmrMetaFlags.ALL);
        }
		bool INmrDatabase.HasRecording(string id)
		{
			return this.ExistsRecording(id);
		}

		NmrRecSet INmrDatabase.GetRecordingInfo(string recid, bool fIncludeMeta, bool fIncludeRecoredParams)
		{
			RecDbSet returnSet = new RecDbSet();
			try
			{
				// Add the main recording info...
				RecDbSet.RecordingsRow rec = this.AddRecToSet(returnSet, new Guid(recid ) );
				if( rec == null )
					throw new ArgumentException("Recording not found: " + recid, "recid");

				// Optionally include the recording params and all of the meta-data
				if( fIncludeRecoredParams )
					this.AddParamsToSet( returnSet, new Guid(recid ) );
				if( fIncludeMeta )
                    this.AddMetaDataToSet(returnSet, new Guid(recid), DateTime.MinValue, DateTime.MaxValue, null, NmrMetaFlags.ALL );	// All...

				// Convert and use the local tz
				NmrRecSet recSet = RecDbConvert.ConvertRecSet(returnSet, System.TimeZone.CurrentTimeZone);

				// The conversion can drop the recording, so an empty result is reported as "not
				// found".
				if( recSet.Recs.Count == 0 )
					throw new ArgumentException("Recording not found: " + recid, "recid");

				return recSet;
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				returnSet.Dispose();
			}
		}
		void INmrDatabase.AddMetaData( string recid, string metaData, bool persistent )
		{
			// Convert the params into metaflags and call the internal method; all things
			// into place by the API are set to Active:
            NmrMetaFlags flags = NmrMetaFlags.ACTIVE;
			if( persistent )
				flags |= NmrMetaFlags.PERSIST;

			m_iThis.AddMetaData(recid, metaData, flags);
		}

        NmrRecSet INmrDatabase.GetSessionMetaData(string recid, DateTime from, DateTime until, string metaRegex, NmrMetaFlags metaTypes)
		{
			// Ensure we only gets UTC if this is specified...
			from = from.ToUniversalTime();
			until = until.ToUniversalTime();

			// Get an empty nmr recordset - this is the currency forced upon us by the API
			RecDbSet returnSet = new RecDbSet();
			try
			{
				this.AddDataToSetById(returnSet, new Guid(recid), from, until, metaRegex, metaTypes);

				// Convert this to a NmrRecSet
				NmrRecSet nmrSet = RecDbConvert.ConvertRecSet(returnSet,
					System.TimeZone.CurrentTimeZone);

				return nmrSet;
			}
			finally
			{
				returnSet.Dispose();
			}
		}


		NmrRecSet INmrDatabase.GetAllSessions()
		{
			return m_iThis.GetSessionsByState(true, true, null, null, null,
									NmrMetaFlags.ALL);
		}

        NmrRecSet INmrDatabase.GetSessionsByState(bool active, bool inactive, string creatorID, string srcRgxStr, string metaRgx, NmrMetaFlags metaTypes)
		{
			RecDbSet recordingsTable = new RecDbSet();
			try
			{
				// We add to the nmrRecSet in situ as we are breaking up a single query into
				// many sub-queries - we want to associate meta and param data with each entry...
				AddDataToSetByState(recordingsTable, active, inactive, creatorID, srcRgxStr, metaRgx, metaTypes);

				// This is returned in LOCALE
				NmrRecSet nmrSet = RecDbConvert.ConvertRecSet(recordingsTable,
					System.TimeZone.CurrentTimeZone);

				return nmrSet;
			}
			finally
			{
				recordingsTable.Dispose();
			}
		}

		NmrRecSet INmrDatabase.GetSessionsByDateTime(System.DateTime from, System.DateTime until, bool fullSpanOnly, string srcRgxStr, string metaRgxStr, NmrMetaFlags metaTypes)
		{
			// Ensure we only gets UTC if this is specified...
			from = from.ToUniversalTime();
			until = until.ToUniversalTime();

			RecDbSet recSet = new RecDbSet();
			try
			{
				AddDataToSetByTime(recSet, from, until, fullSpanOnly, srcRgxStr, metaRgxStr, metaTypes);

				// This is returned in LOCALE
				NmrRecSet nmrSet = RecDbConvert.ConvertRecSet(recSet, System.TimeZone.CurrentTimeZone);

				return nmrSet;
			}
			finally
			{
				recSet.Dispose();
			}
		}
		#endregion // INmrDatabase Interface
	}
}
