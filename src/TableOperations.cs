namespace Utilities
{
    using System.Data;
    using System.Linq;
    using Utilities.PDK;

    public static class TableOperations
    {
        /// <summary>
        /// Adds an empty table of this name when the DataSet has none. An existing table is left
        /// as it is.
        /// </summary>
        public static void AddTableToDataSet(ref DataSet dsData, string strTableName)
        {
            if (!dsData.Tables.Contains(strTableName))
            {
                dsData.Tables.Add(strTableName);
            }
        }

        /// <summary>
        /// The result is a new table with the source's schema and name that belongs to no DataSet,
        /// holding copies of the source rows whose column equals the value.
        /// </summary>
        public static DataTable CopyMatchingRows(string strValue, string strColumnName, DataTable dtSource)
        {
            DataTable dtCopy = dtSource.Clone();
            PDKTableRelations.ImportRelatedRows(dtSource, strColumnName, strValue, ref dtCopy);
            return dtCopy;
        }

        /// <summary>
        /// Tables the target lacks are added, and rows of tables without a primary key are
        /// appended, so duplicates may follow. The target itself is returned.
        /// </summary>
        public static DataSet MergeDataSet(DataSet dsTarget, DataSet dsSource, bool bPreserveChanges)
        {
            dsTarget.Merge(dsSource, bPreserveChanges);
            return dsTarget;
        }

        /// <summary>
        /// Returns a table of the same name with only these columns, holding each distinct row
        /// once, in the order first seen.
        /// </summary>
        public static DataTable SelectDistinct(DataTable dtSource, DataColumnCollection dcColumns)
        {
            string[] strArrColumnNames = dcColumns.Cast<DataColumn>().Select(dc => dc.ColumnName).ToArray();
            return new DataView(dtSource).ToTable(dtSource.TableName, true, strArrColumnNames);
        }

        /// <summary>
        /// Replaces the target's rows with copies of the source's rows. The target keeps its
        /// schema, its name and its place in its DataSet.
        /// </summary>
        public static void CopyTable(DataTable dtSource, DataTable dtTarget)
        {
            dtTarget.Rows.Clear();
            foreach (DataRow drRow in dtSource.Rows)
            {
                dtTarget.ImportRow(drRow);
            }
        }
    }
}
