/*
 * Keeps name/value settings as strings in a single SETTINGS DataTable with SETTING and VALUE
 * columns, backed by one XML file. The constructor loads the file, throws away any other table,
 * makes sure both columns exist and writes the file back. Each Set overload replaces the rows for
 * a name with one new row at the top and rewrites the whole file. Getters without a default throw
 * when the name is missing or the text will not convert. Getters with a default catch any such
 * failure and return the default.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace DALVIREX
{
    internal class xmlset
    {
        private DataSet ds;
        /// <summary>
        /// Assigned only after loading, then used by every getter, setter and Exists; the foreach
        /// in the constructor declares its own local with this name.
        /// </summary>
        private DataTable dt;
        private string filePath;
        /// <summary>
        /// The Select filters spell SETTING literally, so this constant and those strings must
        /// change together.
        /// </summary>
        private const string colName = "SETTING";
        private const string colValue = "VALUE";
        private const string tableName = "SETTINGS";

        public xmlset(string xmlFileName)
        {
            filePath = xmlFileName;

            ds = new DataSet(Path.GetFileName(filePath));
            if (File.Exists(filePath))
            {
                try
                {
                    // ReadXml infers tables and columns from the file, so its shape is checked and
                    // repaired below rather than trusted.
                    ds.ReadXml(filePath);    //offline file exists, load it.
                    // ToList takes a copy so tables can be removed from ds.Tables while looping
                    // without breaking the enumeration.
                    foreach (DataTable dt in ds.Tables.Cast<DataTable>().ToList())
                    {
                        //remove any sets that aren't "SETTINGS"
                        if (dt.TableName != tableName)
                        {
                            ds.Tables.Remove(dt);
                        }
                    }
                    if (!ds.Tables.Contains(tableName))
                    {
                        ds.Tables.Add(tableName);
                    }
                }
                catch (Exception)
                {
                    // Any read failure, such as malformed XML, discards whatever was loaded and
                    // starts from an empty table. The save at the end then overwrites the file
                    // with that empty table.
                    MessageBox.Show("Preferences settings missing or have not been set. Defaults have been used.", "Warning");
                    ds.Tables.Clear();
                    ds.Tables.Add(tableName);
                }
            }
            else
            {
                ds.Tables.Clear();
                ds.Tables.Add(tableName);
            }

            dt = ds.Tables[tableName];
            // Adds each missing column as string, so a file with no rows or with one column still
            // yields both columns before any filter runs.
            if (ds.Tables[tableName].Columns.Count == 0 || !ds.Tables[tableName].Columns.Contains(colName))
            {
                ds.Tables[tableName].Columns.Add(colName, typeof(string));
            }
            if (!ds.Tables[tableName].Columns.Contains(colValue))
            {
                ds.Tables[tableName].Columns.Add(colValue, typeof(string));
            }
            // Writes even when nothing changed, so after construction the file and its directory
            // exist in the normalised shape.
            save_xml();
        }

        /// <summary>
        /// Doubles single quotes so the name stays inside the quoted filter literal: a'b becomes
        /// a''b, giving SETTING= 'a''b'. A null name passes through as null.
        /// </summary>
        private static string EscapeFilter(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public void Set(string Name, DateTime Value)
        {
            // Any number of rows may match a name; all of them are removed, so after a Set exactly
            // one row holds it.
            DataRow[] rows = dt.Select("SETTING= '" + EscapeFilter(Name) + "'");

            foreach (DataRow r in rows)
            {
                r.Delete();
            }

            // Commits the deletions so the old rows leave Rows before the new row is added and
            // before the XML is written.
            dt.AcceptChanges();

            DataRow n = dt.NewRow();
            n[colName] = Name;
            // Stored as a tick count so GetDateTime can rebuild the exact value with new
            // DateTime(long).
            n[colValue] = Value.Ticks.ToString();
            // Index 0 puts the latest setting first in the file.
            dt.Rows.InsertAt(n, 0);
            dt.AcceptChanges();
            // Every Set rewrites the whole file, so a batch of n settings costs n full writes.
            save_xml();
        }

        public DateTime GetDateTime(string Name)
        {
            // First throws InvalidOperationException when no row matches, and Convert.ToInt64
            // throws on non-numeric text, so callers need the name to exist. A stored "0" gives
            // DateTime.MinValue.
            return new DateTime(Convert.ToInt64(dt.Select("SETTING= '" + EscapeFilter(Name) + "'").First()[colValue].ToString()));
        }

        public DateTime GetDateTime(string Name, long DefaultTicks)
        {
            // The catch covers a missing row, bad text and an out-of-range tick count alike, each
            // returning DefaultTicks as a DateTime.
            try
            {
                DataRow row = dt.Select("SETTING= '" + EscapeFilter(Name) + "'").First();
                if (row != null)
                {
                    return new DateTime(Convert.ToInt64(row[colValue].ToString()));
                }
                else
                {
                    return new DateTime(DefaultTicks);
                }
            }
            catch
            {
                // Uninitialised file returns the default date.
                return new DateTime(DefaultTicks);
            }
        }

        public void Set(string Name, string Value)
        {
            DataRow[] rows = dt.Select("SETTING= '" + EscapeFilter(Name) + "'");

            foreach (DataRow r in rows)
            {
                r.Delete();
            }

            dt.AcceptChanges();

            DataRow n = dt.NewRow();
            n[colName] = Name;
            n[colValue] = Value;
            dt.Rows.InsertAt(n, 0);
            dt.AcceptChanges();
            save_xml();
        }

        public string GetString(string Name)
        {
            // Throws InvalidOperationException when the name is missing; use the overload with a
            // default or check Exists first.
            return dt.Select("SETTING= '" + EscapeFilter(Name) + "'").First()[colValue].ToString();
        }

        public string GetString(string Name, string Default)
        {
            try
            {
                DataRow row = dt.Select("SETTING= '" + EscapeFilter(Name) + "'").First();
                if (row != null)
                {
                    return row[colValue].ToString();
                }
                else
                {
                    return Default;
                }
            }
            catch
            {
                // Uninitialised file returns the default value.
                return Default;
            }
        }

        public void Set(string Name, Int16 Value)
        {
            DataRow[] rows = dt.Select("SETTING= '" + EscapeFilter(Name) + "'");

            foreach (DataRow r in rows)
            {
                r.Delete();
            }

            dt.AcceptChanges();

            DataRow n = dt.NewRow();
            n[colName] = Name;
            n[colValue] = Value.ToString();
            dt.Rows.InsertAt(n, 0);
            dt.AcceptChanges();
            save_xml();
        }

        public Int16 GetInt16(string Name)
        {
            // Convert.ToInt16 throws OverflowException for text such as 40000, which is above
            // 32767.
            return Convert.ToInt16(dt.Select("SETTING= '" + EscapeFilter(Name) + "'").First()[colValue].ToString());
        }

        public Int16 GetInt16(string Name, Int16 Default)
        {
            try
            {
                DataRow row = dt.Select("SETTING= '" + EscapeFilter(Name) + "'").First();
                if (row != null)
                {
                    // A stored 40000 or abc fails here and the catch returns Default instead.
                    return Convert.ToInt16(row[colValue].ToString());
                }
                else
                {
                    return Default;
                }
            }
            catch
            {
                // Uninitialised file returns the default value.
                return Default;
            }
        }

        public void Set(string Name, UInt32 Value)
        {
            DataRow[] rows = dt.Select("SETTING= '" + EscapeFilter(Name) + "'");

            foreach (DataRow r in rows)
            {
                r.Delete();
            }

            dt.AcceptChanges();

            DataRow n = dt.NewRow();
            n[colName] = Name;
            n[colValue] = Value.ToString();
            dt.Rows.InsertAt(n, 0);
            dt.AcceptChanges();
            save_xml();
        }

        public UInt32 GetUInt32(string Name)
        {
            // Negative text such as -1 throws OverflowException, because UInt32 starts at 0.
            return Convert.ToUInt32(dt.Select("SETTING= '" + EscapeFilter(Name) + "'").First()[colValue].ToString());
        }

        public UInt32 GetUInt32(string Name, UInt32 Default)
        {
            try
            {
                DataRow row = dt.Select("SETTING= '" + EscapeFilter(Name) + "'").First();
                if (row != null)
                {
                    return Convert.ToUInt32(row[colValue].ToString());
                }
                else
                {
                    return Default;
                }
            }
            catch
            {
                // Uninitialised file returns the default value.
                return Default;
            }
        }

        public void Set(string Name, UInt64 Value)
        {
            DataRow[] rows = dt.Select("SETTING= '" + EscapeFilter(Name) + "'");

            foreach (DataRow r in rows)
            {
                r.Delete();
            }

            dt.AcceptChanges();

            DataRow n = dt.NewRow();
            n[colName] = Name;
            n[colValue] = Value.ToString();
            dt.Rows.InsertAt(n, 0);
            dt.AcceptChanges();
            save_xml();
        }

        public UInt64 GetUInt64(string Name)
        {
            return Convert.ToUInt64(dt.Select("SETTING= '" + EscapeFilter(Name) + "'").First()[colValue].ToString());
        }

        public UInt64 GetUInt64(string Name, UInt64 Default)
        {
            try
            {
                DataRow row = dt.Select("SETTING= '" + EscapeFilter(Name) + "'").First();
                if (row != null)
                {
                    return Convert.ToUInt64(row[colValue].ToString());
                }
                else
                {
                    return Default;
                }
            }
            catch
            {
                // Uninitialised file returns the default value.
                return Default;
            }
        }

        public void Set(string Name, bool Value)
        {
            DataRow[] rows = dt.Select("SETTING= '" + EscapeFilter(Name) + "'");

            foreach (DataRow r in rows)
            {
                r.Delete();
            }

            dt.AcceptChanges();

            DataRow n = dt.NewRow();
            n[colName] = Name;
            // bool.ToString writes True or False, which Convert.ToBoolean reads back.
            n[colValue] = Value.ToString();
            dt.Rows.InsertAt(n, 0);
            dt.AcceptChanges();
            save_xml();
        }

        public bool GetBool(string Name)
        {
            return Convert.ToBoolean(dt.Select("SETTING= '" + EscapeFilter(Name) + "'").First()[colValue].ToString());
        }

        public bool GetBool(string Name, bool Default)
        {
            try
            {
                DataRow row = dt.Select("SETTING= '" + EscapeFilter(Name) + "'").First();
                if (row != null)
                {
                    // Parsing ignores case and surrounding spaces, but text such as 1 or yes
                    // throws FormatException, so Default is returned.
                    return Convert.ToBoolean(row[colValue].ToString());
                }
                else
                {
                    return Default;
                }
            }
            catch
            {
                // Uninitialised file returns the default value.
                return Default;
            }
        }

        /// <summary>
        /// Returns true if a row for the given setting name is in the file, otherwise false
        /// </summary>
        public bool Exists(string Name)
        {
            // Only the presence of a row is tested; the text is not checked, so a later typed
            // getter can still fail for an existing name.
            if (dt.Select("SETTING= '" + EscapeFilter(Name) + "'").Count() > 0)
            {
                return true;
            }
            return false;
        }

        private void save_xml()
        {
            // GetFullPath resolves a relative name against the current directory, so the folder
            // created depends on where the process runs.
            if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(filePath))))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            }

            // Overwrites the file with every row currently in the DataSet.
            ds.WriteXml(filePath);
        }
    }
}
