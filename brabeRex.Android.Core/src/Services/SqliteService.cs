/*
 * Runs SQLite work for nano apps through tokens. Connect works out a database file and its
 * connection string, hashes the string into a hex token and records the token-to-string pair in
 * ActiveConnections. ExecuteQuery and ExecuteSelectQuery look the token up and answer with text
 * such as "OK", an error message or "Token is invalid". DeleteVignette, GetVignettes and
 * GetInvoiceDocuments take no token: they use the first stored connection string and do nothing
 * before Connect has run. Each operation opens its own connection and closes it again; only
 * connection strings are kept between calls.
 */
namespace brabeRex.Android.Core.Services
{
    #region Using namespace

    using Java.Lang;

    using brabeRex.Core.Interfaces;
    using brabeRex.Core.Models;

    using Exception = System.Exception;
    using global::Android.Text;

    using System.Linq;

    #endregion

    public class SqLiteService : IDbService
    {
        #region Constructor

        public SqLiteService(IApplicationSettingsService settings)
        {
            // Maps the MD5 hex token to its connection string. Entries are added by Connect and no
            // method here removes one, so a token stays valid for the life of the service.
            this.ActiveConnections = new System.Collections.Generic.Dictionary<string, string>();
            this.Settings = settings;
        }
        #endregion

        #region Properties

        #region Private properties

        /// <summary>
        /// Gets the active connections.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> ActiveConnections { get; set; }

        /// <summary>
        /// Gets the settings.
        /// </summary>
        private IApplicationSettingsService Settings { get; set; }

        #endregion Private properties
        #endregion

        /// <summary>
        /// Deletes the rows whose VignetteId and LicensePlateNumber both match, passing both values
        /// as parameters. There is no try block here, so errors from opening or executing reach the
        /// caller.
        /// </summary>
        public void DeleteVignette(int vignetteId, string licensePlateNumber)
        {
            // With no connection yet, or an empty stored string, the call does nothing.
            if (this.ActiveConnections.Values.Count > 0 && !string.IsNullOrEmpty(this.ActiveConnections.Values.First()))
            {
                using (var dbConnection = new Mono.Data.Sqlite.SqliteConnection(this.ActiveConnections.Values.First()))
                {
                    dbConnection.Open();

                    using (var dbCommand = dbConnection.CreateCommand())
                    {
                        dbCommand.CommandText = "delete from braberexDB where VignetteId = @vignetteId AND LicensePlateNumber = @licensePlateNumber";
                        dbCommand.Parameters.AddWithValue("@vignetteId", vignetteId);
                        dbCommand.Parameters.AddWithValue("@licensePlateNumber", licensePlateNumber);
                        // The reader is opened only to run the statement and is disposed at once;
                        // nothing is read back.
                        using (var reader = dbCommand.ExecuteReader())
                        {
                        }
                    }

                    dbConnection.Close();
                }
            }
        }

        /// <summary>
        /// Reads every row of braberexDB into VignetteItem objects by column name, so column order
        /// does not matter and unknown columns are ignored. NULL cells are skipped and leave the
        /// item's default value.
        /// </summary>
        public System.Collections.Generic.List<VignetteItem> GetVignettes()
        {
            var vignettes = new System.Collections.Generic.List<VignetteItem>();

            if (this.ActiveConnections.Values.Count > 0 && !string.IsNullOrEmpty(this.ActiveConnections.Values.First()))
            {
                using (var dbConnection = new Mono.Data.Sqlite.SqliteConnection(this.ActiveConnections.Values.First()))
                {
                    // Any exception ends reading quietly: rows added before it are still returned,
                    // and the partly filled row is dropped.
                    try
                    {
                        dbConnection.Open();
                        using (var dbCommand = dbConnection.CreateCommand())
                        {
                            dbCommand.CommandText = "select * from braberexDB";
                            using (var reader = dbCommand.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    var item = new VignetteItem();
                                    for (int i = 0; i < reader.FieldCount; i++)
                                    {
                                        // Checking for NULL first keeps GetInt32 and GetString
                                        // from being called on a DBNull value.
                                        if (reader.IsDBNull(i)) continue;
                                        switch (reader.GetName(i))
                                        {
                                            // LocalID and Validity are matched but not copied to
                                            // the item.
                                            case "LocalID":
                                                break;
                                            case "Validity":
                                                break;
                                            case "VignetteId":
                                                item.VignetteId = reader.GetInt32(i);
                                                break;
                                            case "VignetteType":
                                                item.VignetteType = reader.GetInt32(i);
                                                break;
                                            case "LicensePlateNumber":
                                                item.LicensePlate = reader.GetString(i);
                                                break;
                                            case "Price":
                                                // Html.FromHtml turns stored markup into plain text,
                                                // so "A &amp; B" becomes "A & B". The three name
                                                // columns below are handled the same way.
                                                item.Price = Html.FromHtml(reader.GetString(i)).ToString();
                                                break;
                                            case "ValidityStart":
                                                item.ValidFrom = reader.GetString(i);
                                                break;
                                            case "ValidityStop":
                                                item.ValidTo = reader.GetString(i);
                                                break;
                                            case "Image":
                                                item.ImageBase64 = reader.GetString(i);
                                                break;
                                            case "VignetteNames":
                                                item.VignetteNames = Html.FromHtml(reader.GetString(i)).ToString();
                                                break;
                                            case "VignetteShortNames":
                                                item.VignetteShortNames = Html.FromHtml(reader.GetString(i)).ToString();
                                                break;
                                            case "CountryNames":
                                                item.CountryNames = Html.FromHtml(reader.GetString(i)).ToString();
                                                break;
                                            case "CountryCode":
                                                // GetValue followed by ToString accepts CountryCode
                                                // stored as text or as a number, whereas GetString
                                                // would require text.
                                                item.CountryCode = reader.GetValue(i).ToString();
                                                break;
                                            case "InvoiceDocumentGuid":
                                                item.InvoiceDocumentGuid = reader.GetString(i);
                                                break;
                                            case "InvoiceDocumentId":
                                                item.InvoiceDocumentId = reader.GetInt32(i);
                                                break;
                                        }
                                    }
                                    vignettes.Add(item);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        dbConnection.Close();
                    }
                }
            }

            return vignettes;
        }

        /// <summary>
        /// Follows the same pattern as GetVignettes, for braberexDocument. The switch compares
        /// case-sensitively, so these lowercase names must match the table's columns exactly.
        /// </summary>
        public System.Collections.Generic.List<InvoiceDocument> GetInvoiceDocuments()
        {
            var documents = new System.Collections.Generic.List<InvoiceDocument>();

            if (this.ActiveConnections.Values.Count > 0 && !string.IsNullOrEmpty(this.ActiveConnections.Values.First()))
            {
                using (var dbConnection = new Mono.Data.Sqlite.SqliteConnection(this.ActiveConnections.Values.First()))
                {
                    try
                    {
                        dbConnection.Open();
                        using (var dbCommand = dbConnection.CreateCommand())
                        {
                            dbCommand.CommandText = "select * from braberexDocument";
                            using (var reader = dbCommand.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    var item = new InvoiceDocument();
                                    for (int i = 0; i < reader.FieldCount; i++)
                                    {
                                        if (reader.IsDBNull(i)) continue;
                                        switch (reader.GetName(i))
                                        {
                                            case "localID":
                                                break;
                                            case "invoiceDocumentId":
                                                item.InvoiceDocumentId = reader.GetInt32(i);
                                                break;
                                            case "invoiceDocumentGuid":
                                                item.InvoiceDocumentGuid = reader.GetString(i);
                                                break;
                                            case "fileName":
                                                item.FileName = reader.GetString(i);
                                                break;
                                        }
                                    }
                                    documents.Add(item);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        dbConnection.Close();
                    }
                }
            }

            return documents;
        }

        /// <summary>
        /// Returns the token for a nano app's database and registers it on first use. Example: with
        /// the extension off and nanoAppName "Foo", the file is &lt;Personal&gt;/Foo/DB/Foo.db3 and
        /// the connection string is "Data Source=" plus that path. The token is the 32-character
        /// MD5 hex of that string, and a second call with the same name hits ContainsKey and
        /// returns it without touching the disk.
        /// </summary>
        public string Connect(string nanoAppName)
        {
            using (var md5Hash = System.Security.Cryptography.MD5.Create())
            {
                // When ExtensionEnabled is set, nanoAppName is ignored and every caller shares the
                // ExtensionNanoApp folder and file.
                var nanoAppPath = System.IO.Path.Combine(this.Settings.NanoAppsPath, Settings.ExtensionEnabled ? "ExtensionNanoApp" : nanoAppName);

                var connectionString = $"Data Source={System.IO.Path.Combine(nanoAppPath, "DB", $"{(Settings.ExtensionEnabled ? "ExtensionNanoApp" : nanoAppName)}.db3")}";

                var genKey = this.GetMd5Hash(md5Hash, connectionString);

                if (this.ActiveConnections.ContainsKey(genKey))
                {
                    return genKey;
                }

                // The DB folder must exist before SQLite can create the database file inside it.
                if (!System.IO.Directory.Exists(System.IO.Path.Combine(nanoAppPath, "DB")))
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.Combine(nanoAppPath, "DB"));
                }

                var oldPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Library", "NanoApps", "ExtensionNanoApp", "DB", "ExtensionNanoApp.db3");

                // A database found under Library/NanoApps/ExtensionNanoApp is moved to the current
                // file name, whichever nano app is selected. File.Move throws if the target
                // already exists, and that exception leaves the token unregistered.
                if (System.IO.File.Exists(oldPath))
                {
                    System.IO.File.Move(oldPath, System.IO.Path.Combine(nanoAppPath, "DB", $"{(Settings.ExtensionEnabled ? "ExtensionNanoApp" : nanoAppName)}.db3"));
                }

                // The token is registered only after folder and file handling succeed. Add cannot
                // collide here because ContainsKey returned false above.
                this.ActiveConnections.Add(genKey, connectionString);

                return genKey;
            }
        }

        private string GetMd5Hash(System.Security.Cryptography.MD5 md5Hash, string input)
        {
            // Convert the input string to a byte array and compute the hash.
            var data = md5Hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            var sBuilder = new System.Text.StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // Each hash byte becomes two lowercase hex digits, so 10 becomes "0a" and the
                // 16-byte MD5 yields a 32-character token.
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        /// <summary>
        /// Runs a statement that returns no rows and answers "OK", the SQLite error message, or
        /// "Token is invalid" for an unknown token. Only SqliteException is caught, and only around
        /// execution, so failures while opening propagate.
        /// </summary>
        public string ExecuteQuery(string token, string query)
        {
            string returnData;
            if (this.ActiveConnections.ContainsKey(token))
            {
                using (var dbConnection = new Mono.Data.Sqlite.SqliteConnection(this.ActiveConnections[token]))
                {
                    dbConnection.Open();
                    using (var cmd = dbConnection.CreateCommand())
                    {
                        cmd.CommandText = query;
                        cmd.CommandType = System.Data.CommandType.Text;
                        try
                        {
                            cmd.ExecuteNonQuery();
                            returnData = "OK";
                        }
                        catch (Mono.Data.Sqlite.SqliteException e)
                        {
                            returnData = e.Message;
                        }
                    }

                    dbConnection.Close();
                }
            }
            else
            {
                returnData = "Token is invalid";
            }

            return returnData;
        }

        /// <summary>
        /// Answers "OK" followed by a JSON array with one object per row, "Token is invalid" when
        /// the token has no connection string, or "Query is invalid" on any exception. Example:
        /// columns id,name with rows (1,"A") and (2,NULL) give OK[{"id": "1","name": "A"},{"id":
        /// "2","name": ""}]. Every value passes through ToString and is quoted, so numbers arrive
        /// as strings and NULL arrives as an empty string.
        /// </summary>
        public string ExecuteSelectQuery(string token, string query)
        {
            var connectionString = string.Empty;
            // TryGetValue leaves connectionString null on a miss, and the IsNullOrEmpty check
            // below treats that like an empty entry.
            this.ActiveConnections.TryGetValue(token, out connectionString);
            try
            {
                var jSonFormatedObject = "[";
                if (!string.IsNullOrEmpty(connectionString))
                {
                    using (var dbConnection = new Mono.Data.Sqlite.SqliteConnection(connectionString))
                    {
                        dbConnection.Open();
                        using (var cmd = dbConnection.CreateCommand())
                        {
                            cmd.CommandText = query;
                            using (var reader = cmd.ExecuteReader())
                            {
                                // firstField tracks the first row, so this check puts commas
                                // between row objects; the inner check puts commas between fields.
                                var firstField = true;
                                while (reader.Read())
                                {
                                    if (!firstField)
                                    {
                                        jSonFormatedObject += ",";
                                    }

                                    jSonFormatedObject += "{";

                                    for (var i = 0; i < reader.FieldCount; i++)
                                    {
                                        jSonFormatedObject += "\"" + reader.GetName(i) + "\": " + Newtonsoft.Json.JsonConvert.ToString(reader[i].ToString());
                                        if (i != (reader.FieldCount - 1))
                                        {
                                            jSonFormatedObject += ",";
                                        }
                                    }

                                    jSonFormatedObject += "}";

                                    firstField = false;
                                }
                            }
                        }

                        // The closing bracket is added even when no row was read, giving "OK[]".
                        jSonFormatedObject += "]";
                        dbConnection.Close();
                        return "OK" + jSonFormatedObject;
                    }
                }

                return "Token is invalid";
            }
            catch
            {
                return "Query is invalid";
            }
        }
    }
}
