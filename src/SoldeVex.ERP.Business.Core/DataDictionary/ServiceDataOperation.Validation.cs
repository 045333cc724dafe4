/*
 * Validates rows of field/value entries against a table's field dictionary before they are
 * created, updated or deleted, and returns every problem as an error message instead of throwing.
 * Init must run first: it loads the structure, the field definitions and the field references for
 * one package, table and status, and sets up the plugin folder and the cryptography helper.
 * ValidateRecords checks the first row as the column header, then runs ValidateRecord on each row,
 * or hands delete requests to ValidateRecordsDelete. ValidateRecord checks each value and also
 * rewrites it in place by filling defaults, changing case and encrypting. It may also pass the row
 * to a conversion plugin loaded by ConversionFunction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using SoldeVex.ERP.Business.ICore.DataDictionary;
using SoldeVex.ERP.Data.Contract.Core;
using SoldeVex.ERP.Data.Contract.Core.DataDictionary;
using SoldeVex.ERP.Business.Core.DataDictionary;
using SoldeVex.ERP.Data.Access;
using SoldeVex.Core.Utility;

namespace SoldeVex.ERP.Business.Core.DataDictionary
{
    public partial class ServiceDataOperation :
        Authentication,
        IDisposable,
        IServiceDataOperation,
        IMessageDictionary
    {
        /// <summary>
        /// Creates its own DbAccess, which the finalizer later closes through CloseTransaction.
        /// </summary>
        public ServiceDataOperation()
        {
            dbaccess = new DbAccess();           
        } 

        /// <summary>
        /// Runs only for instances built with the parameterless constructor, because the other
        /// constructor suppresses finalization.
        /// </summary>
        ~ServiceDataOperation()
        {
            dbaccess.CloseTransaction();
            GC.Collect();
        }

        /// <summary>
        /// Uses the caller's DbAccess and suppresses finalization, so garbage collection never
        /// closes the caller's transaction.
        /// </summary>
        public ServiceDataOperation(DbAccess _dbaccess)
            :base(_dbaccess)
        {
            dbaccess = _dbaccess;
            GC.SuppressFinalize(this);
        }
   
        /// <summary>
        /// Must be called before any validation method, since StructurFields, FieldRefs, crypto,
        /// FolderPlugin, UserLogin and Langguage are all set only here.
        /// </summary>
        public void Init(string userlogin, string folderPluginValidation, string instanceid, string packagename, string tablename,string status, string language)
        {
            dateTimeConverter = new DateTimeConverter();
            // A blank folder falls back to the application base directory plus "Plugins" and a
            // trailing separator, because ConversionFunction appends the library name directly to
            // this path.
            folderPluginValidation = String.IsNullOrWhiteSpace(folderPluginValidation) ? AppDomain.CurrentDomain.BaseDirectory + "Plugins" + Path.DirectorySeparatorChar : folderPluginValidation;             
            InstanceID = instanceid;
            TableName = tablename;
            _Status = status;
            PackageName = packagename;
            // All three lookups use the same package, table and status, so the structure, fields
            // and references describe one table version.
            structurField = new StructureField(InstanceID);
            Structure = structurField.GetStructure(PackageName,TableName, _Status);
            StructurFields = structurField.GetStructureFields(PackageName,TableName, _Status);
            fieldRef = new FieldRefDictionary(InstanceID);
            FieldRefs = fieldRef.GetFieldRefs(PackageName,TableName, _Status);
            crypto = new SoldeVex.Core.Security.Cryptography.SolreraCryptography();
            FolderPlugin = folderPluginValidation;
            UserLogin = userlogin;
            this.Langguage = language;
        }

        /// <summary>
        /// Adds nothing of its own and passes the key straight to the base Authentication check.
        /// </summary>
        public override void ValidateToken(string hasKey) 
        {
            base.ValidateToken(hasKey);
        }
   
        
        
        /// <summary>
        /// Checks that a delete request has records and that the first row supplies every key
        /// field, and returns the messages without touching the values.
        /// </summary>
        public List<SolreraMessage> ValidateRecordsDelete(List<List<V_DataCollection>> data)
        {
            List<SolreraMessage> r = new List<SolreraMessage>();

            string Type = string.Empty;
            string Id = string.Empty;
            string frontMessage = string.Empty;
            string abstractMessage = string.Empty;

            // With no rows, the only result is the localized "rec_notfound" message; Type,
            // frontMessage and abstractMessage are passed by ref as the values GetMessage starts
            // from.
            if (data == null || data.Count == 0)
            {
                Id = "rec_notfound";
                abstractMessage = "Record not found";
                Type = "E";
                frontMessage = "S";
                r.Add(new MessageDictionary(UserLogin, PackageName, Id, Langguage,0)
                         .GetMessage(ref Type, ref frontMessage, ref abstractMessage));
                return r;
            }

            // Unlike ValidateRecords, this branch does not return; the guard further down then
            // skips the key check, so the result holds only this message.
            if (data[0] == null || data[0].Count == 0)
            {
                Id = "fieldname_notfound";
                abstractMessage = "Field Name not found";
                Type = "E";
                frontMessage = "S";
                r.Add(new MessageDictionary(UserLogin, PackageName, Id, Langguage,1)
                         .GetMessage(ref Type, ref frontMessage, ref abstractMessage));
            }

            var columns = data[0];

            // Key fields are those whose is_key is "Y", taken in seq order.
            var keyFields = from x in this.StructurFields
                            where x.is_key == "Y"
                            orderby x.seq
                            select x.field_name;

            // True only when the first row has entries, so the key check runs just for a usable
            // header row.
            if (data != null && data.Count > 0 && data[0] != null && data[0].Count > 0)
            {
                var matchPKFields = from man in keyFields
                                    from dtkey in data[0]
                                    where man == dtkey.Key
                                    select dtkey.Key;

                // Lists every key field that has no entry in the first row. For example, with keys
                // id and code and a header holding only id, missing is [code].
                var missing = keyFields.Where(x => !matchPKFields.Contains(x));

                // All missing keys together give a single "Key not Found" message with sequence 2,
                // and the message does not name the fields.
                if (missing.Count() > 0)
                {
                    r.Add(new SolreraMessage() { type = "E", package = PackageName, sequence = 2, text = "Key not Found" });
                }
            }

            return r;
        }

        /// <summary>
        /// Entry point that sends the rows through the checks for the given action, treating the
        /// first row as the column list. Actions other than Create, Delete and Update return an
        /// empty list.
        /// </summary>
        public List<SolreraMessage> ValidateRecords(ActionType actionType, List<List<V_DataCollection>> data)
        {
            List<SolreraMessage> r = new List<SolreraMessage>();

            string Type = string.Empty;
            string Id = string.Empty;
            string frontMessage = string.Empty;
            string abstractMessage = string.Empty;

            // An absent or empty list gives the "rec_notfound" message and stops here.
            if (data == null || data.Count == 0)
            {
                Id = "rec_notfound";
                abstractMessage = "Record not found";
                Type = "E";
                frontMessage = "S";
                r.Add(new MessageDictionary(UserLogin, PackageName, Id, Langguage, 0)
                         .GetMessage(ref Type, ref frontMessage, ref abstractMessage));
                return r;
            }

            // An empty header row stops validation here, because every later step reads column
            // names from it.
            if (data[0] == null || data[0].Count == 0)
            {
                Id = "fieldname_notfound";
                abstractMessage = "Field Name not found";
                Type = "E";
                frontMessage = "S";
                r.Add(new MessageDictionary(UserLogin, PackageName, Id, Langguage, 1)
                         .GetMessage(ref Type, ref frontMessage, ref abstractMessage));
                return r;
            }

            var columns = data[0];

            // Create alone checks for missing key and mandatory fields, because Update rows may
            // hold only the columns being changed.
            if (actionType == ActionType.Create)
            {
                var keyFields = from x in this.StructurFields
                                where x.is_key == "Y"
                                orderby x.seq
                                select x.field_name;

                if (data != null && data.Count > 0 && data[0] != null && data[0].Count > 0)
                {
                    var matchPKFields = from man in keyFields
                                        from dtkey in data[0]
                                        where man == dtkey.Key
                                        select dtkey.Key;

                    var missing = keyFields.Where(x => !matchPKFields.Contains(x));

                    // Joins the missing key names with commas and no spaces. For example, missing
                    // id and code gives "Fields PrimaryKey : id,code".
                    StringBuilder sb = new StringBuilder("Fields PrimaryKey : ");

                    int i = 0;
                    foreach (var key in missing)
                    {
                        i++;
                        sb.Append(key);
                        if (i < missing.Count())
                        {
                            sb.Append(",");
                        }
                    }

                    if (missing.Count() > 0)
                    {
                        r.Add(new SolreraMessage() { type = "E", package = PackageName, sequence = 2, text = sb.ToString() });
                    }
                }

                // Same as the key check but for is_mandatory "Y" fields, reported with sequence 3.
                // ValidateRecord also reports mandatory fields that are present but empty.
                var mandatoryFields = from x in this.StructurFields
                                      where x.is_mandatory == "Y"
                                      orderby x.seq
                                      select x.field_name;

                if (data != null && data.Count > 0 && data[0] != null && data[0].Count > 0)
                {
                    var matchMandatoryFields = from man in mandatoryFields
                                        from dtkey in data[0]
                                        where man == dtkey.Key
                                        select dtkey.Key;

                    var missing = mandatoryFields.Where(x => !matchMandatoryFields.Contains(x));

                    StringBuilder sb = new StringBuilder("Fields mandatory : ");

                    int i = 0;
                    foreach (var key in missing)
                    {
                        i++;
                        sb.Append(key);
                        if (i < missing.Count())
                        {
                            sb.Append(",");
                        }
                    }

                    if (missing.Count() > 0)
                    {
                        r.Add(new SolreraMessage() { type = "E", package = PackageName, sequence = 3, text = sb.ToString() });
                    }
                }

                // sequence is the one-based row number, and ValidateRecord puts it on its
                // messages.
                var sequence = 0;
                foreach (var lv_data in data)
                {
                    var currentcolumName = string.Empty;

                    sequence++;
                    {
                        var i = 0;
                        // Picks which entry's column name to check against the header: index
                        // sequence-1 while the row has more than sequence entries, or else index
                        // 0. For example, three-entry rows check index 0, 1 and then 0 again for
                        // rows 1 to 3.
                        if(lv_data.Count > sequence)
                        {
                            i = sequence -1;
                        }
                        currentcolumName = lv_data[i].Key;
                    }

                    var cols = from x in columns
                               where x.Key == currentcolumName
                               select x.Key;

                    // An unknown column adds one message and ends the loop, so later rows are not
                    // validated at all.
                    if (cols.Count() == 0)
                    {
                        r.Add(new SolreraMessage() { type = "E", package = PackageName, sequence = sequence, text = "Invalid Column '" + currentcolumName + "' doesn't exist " });
                        break;
                    }

                    var s = ValidateRecord(actionType, sequence, lv_data);
                    if (s.Count > 0)
                    {
                        r.AddRange(s);
                    }
                }
            }
            else if (actionType == ActionType.Delete)
            {
                // Replaces any messages collected so far with the delete check result.
                r = ValidateRecordsDelete(data);
            }
            else if (actionType == ActionType.Update)
            {
                // Same per-row loop as Create but without the key and mandatory checks on the
                // header.
                var sequence = 0;
                foreach (var lv_data in data)
                {
                    var currentcolumName = string.Empty;

                    sequence++;
                    {
                        var i = 0;
                        if(lv_data.Count > sequence)
                        {
                            i = sequence -1;
                        }
                        currentcolumName = lv_data[i].Key;
                    }

                    var cols = from x in columns
                               where x.Key == currentcolumName
                               select x.Key;

                    if (cols.Count() == 0)
                    {
                        r.Add(new SolreraMessage() { type = "E", package = PackageName, sequence = sequence, text = "Invalid Column '" + currentcolumName + "' doesn't exist " });
                        break;
                    }

                    var s = ValidateRecord(actionType, sequence, lv_data);
                    if (s.Count > 0)
                    {
                        r.AddRange(s);
                    }
                }
            }

            return r;
        }
        
        /// <summary>
        /// Validates one row field by field and writes normalized values back into the entries. The
        /// order matters: the mandatory check, then defaults, type, lengths, range or lookup table,
        /// regex, case, encryption and finally conversion. So the checks see plaintext, and the
        /// mandatory check sees the value before any default is applied.
        /// </summary>
        protected List<SolreraMessage> ValidateRecord(ActionType actionType, long sequence, List<V_DataCollection> data)
        {
            string development_message = string.Empty;
            var r = new List<SolreraMessage>();

            // The type checker is built from the same field definitions used for the lookups
            // below.
            DataType _DataType = new DataType(this.StructurFields);

            var currentKeycolumn = "";
            try
            {
                foreach (var dc in data)
                {
                    var columName = dc.Key;
                    currentKeycolumn = columName;

                    var value = dc.Value;
                    string strTypeError = string.Empty;

                    // SingleOrDefault throws when two definitions share a name; the catch block
                    // then turns that into a "could not be validated" message.
                    var field = this.StructurFields.SingleOrDefault(x => x.field_name == columName);

                    var lenValue = value != null ? value.ToString().Length : 0;
                    
                    // Entries marked SkipValidation bypass every step, including defaults, case,
                    // encryption and conversion.
                    if (dc.SkipValidation)
                        continue;
                  
                    if (field == null)
                    {
                        r.Add(new SolreraMessage() { type = "E", package = PackageName, sequence = sequence, text = "field '" + dc.Key + "' not exist" });
                        continue;
                    }

                    // Both null and whitespace-only values fail here, even when the field has a
                    // default filled in just below.
                    if (field.is_mandatory == "Y")
                    {
                        if (value == null)
                        {
                            r.Add(new SolreraMessage() { type = "E", package = PackageName, sequence = sequence, text = "field '" + dc.Key + " is mandatory" });
                        }
                        else if (String.IsNullOrWhiteSpace(value.ToString()))
                        {
                            r.Add(new SolreraMessage() { type = "E", package = PackageName, sequence = sequence, text = "field '" + dc.Key + "' is mandatory" });
                        }
                    }

                    #region Setting default value
                     // A null value, or a string that is only whitespace, takes the field's
                     // default. Non-string values are left as they are.
                     if (value == null)
                        {
                            if (!String.IsNullOrWhiteSpace(field.default_value))
                            {
                                var defvalue = field.default_value;
                                dc.Value = defvalue;
                            }
                        }
                   else
                      {
                         // The type is tested by its short name, so only System.String values get
                         // the blank-to-default replacement.
                         if (value.GetType().Name.ToLower() == "string")
                             {
                                   if (!String.IsNullOrWhiteSpace(field.default_value))
                                      {
                                       if (String.IsNullOrWhiteSpace(value.ToString()))
                              {

                                        var defvalue = field.default_value;
                                        dc.Value = defvalue;
                                       }
                                      }
                              }                  
                        }
                      #endregion 

                      #region Casting Data Type
                      // Reads the value again so the type and length checks see any default just
                      // applied.
                      value = dc.Value;
                      if (!_DataType.CheckDataType(dc.Key, value, ref strTypeError))
                      {
                                r.Add(new SolreraMessage() { type = "E", package = PackageName, sequence = sequence, text = "field '" + dc.Key + "' invalid type " + strTypeError });
                        }
                        #endregion
                        
                        // Length is measured on the string form, so a number such as 12345 counts
                        // as 5 characters.
                        var lenValueInput = value != null ? value.ToString().Length : 0;
                        if (field.data_length > 0)
                        {
                            if(lenValueInput > field.data_length)                                
                            {
                                r.Add(new SolreraMessage() { type = "E", package = PackageName, sequence = sequence, text = "field '" + dc.Key + "' invalid data length is " + field.data_length });
                        }
                        }                    

                        if (field.val_min_length > 0)
                        {
                            // When the value is null, the lifted comparison with a null length is
                            // false, so null values never fail the minimum length check.
                            if (field.val_min_length > ((object)dc.Value)?.ToString().Length)
                            {
                                r.Add(new SolreraMessage() { type = "E", package = PackageName, sequence = sequence, text = "field '" + dc.Key + "' minimum length " + field.val_min_length });
                        }
                        }

                        if (field.val_max_length > 0)
                        {
                            if (((object)dc.Value)?.ToString().Length > field.val_max_length)
                            {
                                r.Add(new SolreraMessage() { type = "E", package = PackageName, sequence = sequence, text = "field '" + dc.Key + "' max length " + field.val_max_length });
                        }
                        }

                        #region Validation DateTime
                        // Fields without a lookup table get a numeric range check; fields with one
                        // are checked by lookup instead, and only when the value is not null.
                        if (String.IsNullOrWhiteSpace(field.val_table))
                        {
                            if (field.data_type != DataTypeName.String && field.data_type != DataTypeName.Email && field.data_type != DataTypeName.AlphaNumeric)
                            {
                                // DateTime values and Decimal fields skip the range check, so only
                                // other non-text types are compared as integers.
                                if (((object)dc.Value)?.GetType().Name.ToLower() == "datetime")    
                                {
                                }
                                else
                                {

                              if (field.data_type == DataTypeName.Decimal)
                              {
                              }
                              else 
                              {
                              // A null value counts as 0, and a value that cannot convert to Int32
                              // throws into the catch block. For example, value "7" with
                              // val_min_value "10" adds "value min 10".
                              var intval = dc.Value != null ? Convert.ToInt32(dc.Value) : 0;

                                if (field.val_min_value != null)
                                {
                                    if (intval < Convert.ToInt32(field.val_min_value))
                                    {
                                        r.Add(new SolreraMessage() { type = "E", package = PackageName, sequence = sequence, text = "field '" + dc.Key + "' value min " + field.val_min_value });
                                    }
                                }

                                if (field.val_max_value != null)
                                {
                                    if (intval > Convert.ToInt32(field.val_max_value))
                                    {
                                        r.Add(new SolreraMessage() { type = "E", package = PackageName, sequence = sequence, text = "field '" + dc.Key + "' value max " + field.val_max_value });
                                    }
                                }
                            }
                        }
                                
                            }                            
                        }
                        else if (dc.Value != null)
                        {
                            var val_table = field.val_table;
                            var val_field = field.val_field;
                            var val_filter = field.val_filter;

                            // Looks up the value's string form in val_table by val_field with
                            // val_filter; a null result means the value is not there.
                            var validationTable = new ValidationTable(val_table, val_field, val_filter, new string[] { dc.Value.ToString() });
                            var result = validationTable.Execute();

                            if (result == null)
                            {
                                r.Add(new SolreraMessage() { type = "E", package = PackageName, sequence = sequence, text = " Value '" + dc.Value.ToString() + "' not exist in validation table  " + val_table });
                        }
                        }
                        #endregion
                        
                                                                                
                        // The pattern is compiled on every call and matched against the value's
                        // string form; IsMatch succeeds on a match anywhere in the text unless the
                        // pattern is anchored.
                        if (field.val_regex != null && dc.Value != null)
                        {
                            Regex rx1 = new Regex(field.val_regex);
                            if(!rx1.IsMatch(dc.Value.ToString()))
                            {
                                r.Add(new SolreraMessage() { type = "E", package = PackageName, sequence = sequence, text = "field '" + dc.Key + "' invalid regex expression "  });
                            }
                        }

                        // "U" and "L" turn non-blank string values to upper or lower case, and any
                        // other code leaves them unchanged.
                        if (!String.IsNullOrWhiteSpace(field.char_case))
                        {
                            if (value != null && value.GetType().Name.ToLower() == "string")
                            {
                                if (!String.IsNullOrWhiteSpace(value.ToString()))
                                {
                                    var valCase = !String.IsNullOrWhiteSpace(value.ToString()) ? value.ToString() : field.default_value;
                                    switch (field.char_case)
                                    {
                                        case "U": valCase = valCase.ToUpper(); break;
                                        case "L": valCase = valCase.ToLower(); break;
                                    }
                                    dc.Value = valCase;
                                }
                            }
                        }

                        // Encryption runs after every check, so the lengths, range and regex were
                        // all tested on the plain value, and it replaces the entry's value with
                        // the encrypted text.
                        if (!String.IsNullOrWhiteSpace(field.is_encrypted))
                        {
                            if (field.is_encrypted == "Y")
                            {
                                if (dc.Value != null)
                                {
                                    dc.Value = crypto.Encrypt(((object)dc.Value ).ToString());
                                }
                            }
                        }

                        // The plugin receives the whole row by reference, with InstanceID as its
                        // first argument, and the returned result is not checked here.
                        if (!String.IsNullOrWhiteSpace(field.conversion_function))
                        {
                            var dllName = field.conversion_libraryname;
                            var className = field.conversion_classname;
                            var methodName = field.conversion_function;
                            var result = this.ConversionFunction(actionType, dllName, className, methodName, InstanceID, ref data);
                        }
                    }

            }
            catch (Exception ex)
            {
                // The exception ends validation of the rest of this row and gives one message
                // naming the field being processed; the exception text is kept only in this local.
                development_message = ex.Message;
                r.Add(new SolreraMessage() { type = "E", package = PackageName, sequence = sequence, text = "field '" + currentKeycolumn + "' could not be validated" });
            }

            return r;
        }

        /// <summary>
        /// Loads a plugin assembly from the plugin folder and calls one method on a new instance of
        /// a named class. Each call loads the assembly, creates the instance and looks up the
        /// method again.
        /// </summary>
        public SolreraResult ConversionFunction(ActionType actionType, string dllName, string className, string methodName, object param, ref List<V_DataCollection> data)
        {
            // Plain concatenation, so FolderPlugin must end with a separator, which the default
            // from Init does.
            string path = FolderPlugin + dllName;
            Assembly assembly = Assembly.LoadFrom(path);
            Type type = assembly.GetType(className);
            // The class needs a public parameterless constructor, and className must be the full
            // type name that GetType expects.
            object obj = Activator.CreateInstance(type);
            MethodInfo method = type.GetMethod(methodName);
            // The plugin method must accept these three arguments in this order: the param object,
            // the action name as text such as "Create", and the row list.
            object[] paramReflection = { param, actionType.ToString(), data };
            var result = (SolreraResult)method.Invoke(obj, paramReflection);
            return result;
        }

    }
}
