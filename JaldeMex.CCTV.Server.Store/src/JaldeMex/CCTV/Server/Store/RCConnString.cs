/*
 * Reads and edits connection strings made of semicolon-separated name=value pairs. ParseTokenValue
 * splits on both '=' and ';' and returns the piece right after the first name that matches the
 * token, ignoring case. RemoveToken splits on ';' alone, keeps each segment in which
 * ParseTokenValue finds no match, and rejoins the kept segments with ';'. CreateToken builds one
 * "name=value;" segment in the same format. On an exception, each parser logs a warning and
 * returns null or the unchanged input.
 */
using System;

namespace JaldeMex.CCTV.Server.Store
{
    public static class RCConnString
    {
        //! Constants

        public const string SeparatorNameValue = "=";
        /// <summary>
        /// Only the first character of each separator is used by the parsers, so multi-character
        /// separators would be cut short.
        /// </summary>
        public const string SeparatorToken = ";";

        public const string TokenDataSource       = "Data Source";
        public const string TokenFileName         = "File Name";
        public const string TokenDatabaseName     = "Database";
        public const string TokenProvider         = "Provider";
        public const string TokenIntegratedSec    = "Integrated Security";
        public const string TokenPersistSec       = "Persist Security Info";

        /**************************************************************************
        ** Method:   ParseTokenValue
        **
        ** @brief    A convenient parser for the DB connection strings, handles remainders.
        **
        ** @return   The value of the token, or null if not found
        **************************************************************************/
        public static string ParseTokenValue(string dbConn, string token)
        {
            try
            {
                // For example, "Data Source=x;Database=db" splits to ["Data
                // Source","x","Database","db"], so token "database" matches at index 2 and returns
                // "db". Spaces are kept, so "Database = db" does not match.
                String[] parts = dbConn.Split(new char[] { SeparatorNameValue[0], SeparatorToken[0] });

                // The loop stops one short of the end so that parts[i + 1] is always in range, and
                // a trailing name with no value yields null.
                for (int i = 0; i < parts.Length - 1; i++)
                {
                    if (parts[i].ToLower() == token.ToLower())
                    {
                        return parts[i + 1];
                    }
                }
            }
            catch
            {
                // We should handle all exceptions here.
                LOG.WARN(false, "Unable to parse {0} from DB conn: {1}", token, dbConn);
            }

            // Null means either no match or a caught exception, such as a null dbConn or token.
            return null;
        }

        /**************************************************************************
        ** Method:   RemoveToken
        **
        ** @brief    Remove the token from the string
        **************************************************************************/
        public static string RemoveToken(string dbConn, string token)
        {
            try
            {
                String[] parts = dbConn.Split(new char[] { SeparatorToken[0] });
                string retVal = string.Empty;
                for (int i = 0; i < parts.Length; i++)
                {
                    // Each segment is parsed on its own, so any segment whose name matches is
                    // dropped. An empty segment splits to [""], finds nothing and is kept. For
                    // example, removing "B" from "A=1;B=2;" gives "A=1;;".
                    if (ParseTokenValue(parts[i], token) == null)
                    {
                        retVal += parts[i] + ";";
                    }                                        
                }

                return retVal;
            }
            catch
            {
                LOG.WARN(false, "Unable to remove {0} from DB conn: {1}", token, dbConn);
            }

            // This is reached only after an exception, such as a null dbConn.
            return dbConn;      
        }

        //=======================================================================
        /// <summary>
        /// Helper Function to Create.
        /// </summary>
        /// <param name="tokenName">The token name.</param>
        /// <param name="value">The value.</param>
        /// <returns> the new value</returns>
        public static string CreateToken(string tokenName, string value)
        {
            // CreateToken("Database", "db") gives "Database=db;". The value is not escaped, so a
            // value containing '=' or ';' will split wrongly when parsed.
            return string.Format("{0}{1}{2}{3}", tokenName, SeparatorNameValue, value, SeparatorToken);
        }
    }
}
