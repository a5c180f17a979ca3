/*
 * Defines the table and column layout of a PDK release catalog held in an ADO.NET DataSet, and the
 * static helpers that create, link, key and copy those tables. Callers usually first make sure the
 * tables exist through the AddDefault...ToDataSet methods, which add only the tables and columns
 * still missing via AddNewTable. They may then link the tables with navigation-only DataRelations,
 * remove duplicates and set primary keys, or pull a self-contained subset into a new DataSet. The
 * deep-copy methods gather every row tied to one bundle or one component file through ReleaseID,
 * DeviceGenID or BundleID, and the bundle copy ends by adding any default tables that are still
 * missing. Every DataTable.Select filter here is built with single quotes doubled by
 * EscapeFilterValue. The only shared state is the readonly name and key-column fields and the
 * lookup map that the static constructor fills once.
 */
namespace Utilities.PDK
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Has no instance state: every member is static, so the key lookup map and the column arrays
    /// are shared by all callers in the process.
    /// </summary>
    public static class PDKTableRelations
    {
        /// <summary>
        /// Backing names for the table-name properties below; RelatePDKDataTables also looks some
        /// of these tables up by literal strings such as "ReleaseComponents", so a rename here must
        /// be matched in those literals.
        /// </summary>
        private static readonly string m_strReleaseComponentsTableName = "ReleaseComponents";
        private static readonly string m_strPCIDataTableName = "PCIData";
        private static readonly string m_strReleaseDependenciesTableName = "ReleaseDependencies";
        private static readonly string m_strReleaseSystemDependenciesTableName = "ReleaseSystemDependencies";
        private static readonly string m_strComponentInfoTableName = "ComponentInfo";
        private static readonly string m_strReleaseOSesTableName = "ReleaseOSes";
        private static readonly string m_strReleaseOSLanguagesTableName = "ReleaseOSLanguages";
        private static readonly string m_strReleaseServicePacksTableName = "ReleaseServicePacks";
        private static readonly string m_strSubComponentsTableName = "SubComponents";
        private static readonly string m_strReleaseSystemsTableName = "ReleaseSystems";
        private static readonly string m_strReservedNodeTableName = "ReservedNode";

        /// <summary>
        /// Key columns that AddDefaultPrimaryKeysToDataSet applies to the InventoryCollector table,
        /// which allows one row per OSCode value.
        /// </summary>
        public static readonly string[] strArrInventoryCollectorPrimaryKeyColumnNames = new[] { "OSCode" };
        /// <summary>
        /// ReleaseFileInfo is keyed by FileName alone, so the same file name cannot appear under
        /// two ReleaseIDs once the key is set.
        /// </summary>
        public static readonly string[] strArrFileInfoPrimaryKeyColumnNames = new[] { "FileName" };
        public static readonly string[] strArrBundlePrimaryKeyColumnNames = new[] { "BundleID" };
        /// <summary>
        /// An empty key list; AddPrimaryKeysToTable does nothing when it is handed zero names, so
        /// passing this array leaves the table's current key unchanged.
        /// </summary>
        public static readonly string[] strArrReleaseOSLanguagePrimaryKeyColumnNames = new string[0];
        /// <summary>
        /// Column list that AddDefaultBundleTablesToDataSet uses for ReleaseOSLanguages;
        /// AddDefaultComponentTablesToDataSet writes the same four names inline, so the two lists
        /// have to be kept in step.
        /// </summary>
        public static readonly string[] strArrReleaseOSLanguageColumnNames = new[] { "ReleaseID", "OSCode", "LanguageCode", "LanguageName" };
        /// <summary>
        /// Five of the seven ReleaseOSes columns form its key; MinorVersion and OSArch are left
        /// out, so two rows that differ only in those columns collide when the key is set.
        /// </summary>
        public static readonly string[] strArrReleaseOSesPrimaryKeyColumnNames = new[] { "ReleaseID", "OSCode", "OSVendor", "OSDescription", "MajorVersion" };
        public static readonly string[] strArrReleaseOSesColumnNames = new[] { "ReleaseID", "OSCode", "OSVendor", "MajorVersion", "MinorVersion", "OSArch", "OSDescription" };
        /// <summary>
        /// The key and the column list hold the same three names, so every ComponentInfo column is
        /// part of its primary key.
        /// </summary>
        public static readonly string[] strArrComponentInfoPrimaryKeyColumnNames = new[] { "DeviceGenID", "Embedded", "DeviceName" };
        public static readonly string[] strArrComponentInfoColumnNames = new[] { "DeviceGenID", "Embedded", "DeviceName" };
        /// <summary>
        /// Every ReleaseSystems column is also a key column, so only rows that match in all six
        /// values count as duplicates; this array is also registered in s_PrimaryKeyLookupTable, so
        /// such duplicates are removed before the key is set.
        /// </summary>
        public static readonly string[] strArrReleaseSystemsPrimaryKeyColumnNames = new[] { "ReleaseID", "BIOSID", "BrandAbbrev", "BrandID", "BrandName", "ModelName" };
        public static readonly string[] strArrReleaseSystemsColumnNames = new[] { "ReleaseID", "BIOSID", "BrandAbbrev", "BrandID", "BrandName", "ModelName" };
        /// <summary>
        /// ReservedNode has columns but an empty key list, so no primary key is ever applied to it
        /// through this array.
        /// </summary>
        public static readonly string[] strArrReservedNodePrimaryKeyColumnNames = new string[0];
        public static readonly string[] strArrReservedNodeColumnNames = new[] { "ReleaseID", "SystemGenID" };
        /// <summary>
        /// ReleaseServicePacks uses all three of its columns as the key and is one of the two
        /// tables deduplicated by EnsureUniqueRowsInAllTables.
        /// </summary>
        public static readonly string[] strArrReleaseServicePackPrimaryKeyColumnNames = new[] { "ReleaseID", "OSCode", "SPCode" };
        public static readonly string[] strArrReleaseServicePackColumnNames = new[] { "ReleaseID", "OSCode", "SPCode" };
        /// <summary>
        /// Maps a table name to its key columns for EnsureUniqueRowsInAllTables; filled once by the
        /// static constructor and only read elsewhere in this class.
        /// </summary>
        private static Dictionary<string, string[]> s_PrimaryKeyLookupTable;

        /// <summary>
        /// Registers only ReleaseServicePacks and ReleaseSystems, so those two are the only tables
        /// that AddDefaultPrimaryKeysToDataSet cleans of duplicates before setting keys;
        /// Dictionary.Add throws if the same name is registered twice.
        /// </summary>
        static PDKTableRelations()
        {
            s_PrimaryKeyLookupTable = new Dictionary<string, string[]>();
            s_PrimaryKeyLookupTable.Add(PDKTableRelations.m_strReleaseServicePacksTableName, PDKTableRelations.strArrReleaseServicePackPrimaryKeyColumnNames);
            s_PrimaryKeyLookupTable.Add(PDKTableRelations.m_strReleaseSystemsTableName, PDKTableRelations.strArrReleaseSystemsPrimaryKeyColumnNames);
        }

        public static string ReleaseComponentsTableName
        {
            get
            {
                return PDKTableRelations.m_strReleaseComponentsTableName;
            }
        }

        public static string PCIDataTableName
        {
            get
            {
                return PDKTableRelations.m_strPCIDataTableName;
            }
        }

        public static string ReleaseDependenciesTableName
        {
            get
            {
                return PDKTableRelations.m_strReleaseDependenciesTableName;
            }
        }

        public static string ReleaseSystemDependenciesTableName
        {
            get
            {
                return PDKTableRelations.m_strReleaseSystemDependenciesTableName;
            }
        }

        public static string ComponentInfoTableName
        {
            get
            {
                return PDKTableRelations.m_strComponentInfoTableName;
            }
        }

        public static string ReleaseOSesTableName
        {
            get
            {
                return PDKTableRelations.m_strReleaseOSesTableName;
            }
        }

        public static string ReleaseOSLanguagesTableName
        {
            get
            {
                return PDKTableRelations.m_strReleaseOSLanguagesTableName;
            }
        }

        public static string ReleaseServicePacksTableName
        {
            get
            {
                return PDKTableRelations.m_strReleaseServicePacksTableName;
            }
        }

        public static string SubComponentsTableName
        {
            get
            {
                return PDKTableRelations.m_strSubComponentsTableName;
            }
        }

        public static string ReleaseSystemTableName
        {
            get
            {
                return PDKTableRelations.m_strReleaseSystemsTableName;
            }
        }

        public static string ReservedNodeTableName
        {
            get
            {
                return PDKTableRelations.m_strReservedNodeTableName;
            }
        }

        /// <summary>
        /// Iterate through the DataTables of this DataSet and for any DataTable that has a PrimaryKey, it will get 
        /// removed.  Note that removing the PrimaryKey is not the same as removing the column that, if there was 
        /// a primary key, would exist as part of that primary key.
        /// </summary>
        /// <param name="dsData">The DataSet for which we will remove any primary keys that may exist</param>
        public static void RemoveAllPrimaryKeys(ref DataSet dsData)
        {
            // A null DataSet is accepted and leaves the method without doing anything.
            if (dsData != null)
            {
                // The array has a single slot that is left null, and this one array instance is
                // assigned to the PrimaryKey of every table in the loop below.
                DataColumn[] dataColumnArray = new DataColumn[1];
                foreach (DataTable dataTable in dsData.Tables)
                {
                    dataTable.PrimaryKey = dataColumnArray;
                }
            }
        }

        /// <summary>
        /// Links the release-level table named strTableName to its child tables by ReleaseID, and
        /// chains ReleaseComponents to ComponentInfo to PCIData by DeviceGenID. Each relation is
        /// named after its child table, and the Contains check on that name means a repeated call
        /// leaves existing relations alone. Passing false for createConstraints adds no unique or
        /// foreign-key constraints, so parent values need not be unique and child rows without a
        /// parent are allowed.
        /// </summary>
        public static void RelatePDKDataTables(string strTableName, ref DataSet dsData)
        {
            // If the parent table is missing, the method logs and returns before adding any
            // relation.
            if (!dsData.Tables.Contains(strTableName))
            {
                Logger.WriteLine("Error, dataset doesn't contain specified PDK Data Table: " + strTableName);
                return;
            }
            // Each relation is attempted in its own try block, so an ArgumentNullException raised
            // while building one relation does not stop the ones after it.
            try
            {
                if (!dsData.Relations.Contains(PDKTableRelations.ReleaseComponentsTableName))
                {
                    // Parent is the caller's table and child is ReleaseComponents; the relation
                    // name comes from the property while the child table is looked up by the
                    // literal string, and both have to name the same table.
                    DataRelation relation = new DataRelation(PDKTableRelations.ReleaseComponentsTableName, dsData.Tables[strTableName].Columns["ReleaseID"], dsData.Tables["ReleaseComponents"].Columns["ReleaseID"], false);
                    dsData.Relations.Add(relation);
                }
            }
            catch (ArgumentNullException) { }

            try
            {
                if (!dsData.Relations.Contains(PDKTableRelations.ComponentInfoTableName))
                {
                    // The second hop starts from ReleaseComponents, itself a child of the release
                    // table, so a release row reaches its ComponentInfo rows through GetChildRows
                    // on two relations.
                    DataRelation relation = new DataRelation(PDKTableRelations.ComponentInfoTableName, dsData.Tables["ReleaseComponents"].Columns["DeviceGenID"], dsData.Tables["ComponentInfo"].Columns["DeviceGenID"], false);
                    dsData.Relations.Add(relation);
                }
            }
            catch (ArgumentNullException) { }

            try
            {
                if (!dsData.Relations.Contains(PDKTableRelations.SubComponentsTableName))
                {
                    // SubComponents hangs directly off the release table by ReleaseID, not off
                    // ComponentInfo.
                    DataRelation relation = new DataRelation(PDKTableRelations.SubComponentsTableName, dsData.Tables[strTableName].Columns["ReleaseID"], dsData.Tables["SubComponents"].Columns["ReleaseID"], false);
                    dsData.Relations.Add(relation);
                }
            }
            catch (ArgumentNullException) { }

            try
            {
                if (!dsData.Relations.Contains(PDKTableRelations.PCIDataTableName))
                {
                    // The third hop, from ComponentInfo to PCIData, also goes by DeviceGenID, so
                    // PCIData rows are reached through the ComponentInfo rows of a release.
                    DataRelation relation = new DataRelation(PDKTableRelations.PCIDataTableName, dsData.Tables["ComponentInfo"].Columns["DeviceGenID"], dsData.Tables["PCIData"].Columns["DeviceGenID"], false);
                    dsData.Relations.Add(relation);
                }
            }
            catch (ArgumentNullException) { }

            try
            {
                if (!dsData.Relations.Contains(PDKTableRelations.ReleaseSystemTableName))
                {
                    // ReleaseSystems, ReleaseOSes, ReleaseOSLanguages and both dependency tables
                    // below are each a direct ReleaseID child of the release table.
                    DataRelation relation = new DataRelation(PDKTableRelations.ReleaseSystemTableName, dsData.Tables[strTableName].Columns["ReleaseID"], dsData.Tables["ReleaseSystems"].Columns["ReleaseID"], false);
                    dsData.Relations.Add(relation);
                }
            }
            catch (ArgumentNullException) { }

            try
            {
                if (!dsData.Relations.Contains(PDKTableRelations.ReleaseOSesTableName))
                {
                    DataRelation relation = new DataRelation(PDKTableRelations.ReleaseOSesTableName, dsData.Tables[strTableName].Columns["ReleaseID"], dsData.Tables["ReleaseOSes"].Columns["ReleaseID"], false);
                    dsData.Relations.Add(relation);
                }
            }
            catch (ArgumentNullException) { }

            try
            {
                if (!dsData.Relations.Contains(PDKTableRelations.ReleaseServicePacksTableName))
                {
                    // DataRelation pairs parent and child columns by position, so both arrays list
                    // OSCode first and ReleaseID second; a ReleaseOSes row with ReleaseID "R1" and
                    // OSCode "W7" relates to the service-pack rows that carry both of those
                    // values.
                    DataColumn[] parentColumns = new DataColumn[] { dsData.Tables["ReleaseOSes"].Columns["OSCode"], dsData.Tables["ReleaseOSes"].Columns["ReleaseID"] };
                    DataColumn[] childColumns = new DataColumn[] { dsData.Tables["ReleaseServicePacks"].Columns["OSCode"], dsData.Tables["ReleaseServicePacks"].Columns["ReleaseID"] };
                    DataRelation relation = new DataRelation(PDKTableRelations.ReleaseServicePacksTableName, parentColumns, childColumns, false);
                    dsData.Relations.Add(relation);
                }
            }
            catch (ArgumentNullException) { }

            try
            {
                if (!dsData.Relations.Contains(PDKTableRelations.ReleaseOSLanguagesTableName))
                {
                    DataRelation relation = new DataRelation(PDKTableRelations.ReleaseOSLanguagesTableName, dsData.Tables[strTableName].Columns["ReleaseID"], dsData.Tables["ReleaseOSLanguages"].Columns["ReleaseID"], false);
                    dsData.Relations.Add(relation);
                }
            }
            catch (ArgumentNullException) { }

            try
            {
                if (!dsData.Relations.Contains(PDKTableRelations.ReleaseDependenciesTableName))
                {
                    DataRelation relation = new DataRelation(PDKTableRelations.ReleaseDependenciesTableName, dsData.Tables[strTableName].Columns["ReleaseID"], dsData.Tables["ReleaseDependencies"].Columns["ReleaseID"], false);
                    dsData.Relations.Add(relation);
                }
            }
            catch (ArgumentNullException) { }

            try
            {
                if (!dsData.Relations.Contains(PDKTableRelations.ReleaseSystemDependenciesTableName))
                {
                    DataRelation relation = new DataRelation(PDKTableRelations.ReleaseSystemDependenciesTableName, dsData.Tables[strTableName].Columns["ReleaseID"], dsData.Tables["ReleaseSystemDependencies"].Columns["ReleaseID"], false);
                    dsData.Relations.Add(relation);
                }
            }
            catch (ArgumentNullException) { }
        }

        /// <summary>
        /// The relation takes the same name as the bundle contents table; tables and relations live
        /// in separate collections of the DataSet, so the two names do not clash.
        /// </summary>
        public static string BundleContentsRelationName
        {
            get { return PDKTableRelations.BundleContentsTableName; }
        }

        public static string BundleContentsTableName
        {
            get { return "BundleContents"; }
        }

        /// <summary>
        /// Adds a one-to-many link from bundle rows to their contents rows by BundleID unless a
        /// relation with that name already exists. Unlike RelatePDKDataTables there is no check
        /// that the tables exist: the Tables indexer returns null for a missing name, so both
        /// tables have to be present before this is called.
        /// </summary>
        public static void RelateBundlesToContents(ref DataSet dsData, string strBundleTable, string strContentsTable)
        {
            DataTable dtBundles = dsData.Tables[strBundleTable];
            DataTable dtContents = dsData.Tables[strContentsTable];
            if (!dsData.Relations.Contains(PDKTableRelations.BundleContentsRelationName))
            {
                DataRelation relation = new DataRelation(PDKTableRelations.BundleContentsRelationName, dtBundles.Columns["BundleID"], dtContents.Columns["BundleID"], false);
                dsData.Relations.Add(relation);
            }
        }

        /// <summary>
        /// Links file rows to component rows by FileName under the name "ReleaseFileInfo". Both
        /// tables are checked first, but an existing relation is not; DataRelationCollection.Add
        /// rejects a second relation with the same name, so this can run only once per DataSet.
        /// </summary>
        public static void RelateBundleFilesToComponentInfo(ref DataSet dsData, string strBundleFilesTableName, string strComponentInfoTableName)
        {
            if (!dsData.Tables.Contains(strBundleFilesTableName) || !dsData.Tables.Contains(strComponentInfoTableName))
            {
                Logger.WriteLine("Missing either BundleFiles table or components table, cannot relate them");
                return;
            }
            DataTable bundleFilesTable = dsData.Tables[strBundleFilesTableName];
            DataTable componentInfoTable = dsData.Tables[strComponentInfoTableName];
            DataRelation relation = new DataRelation(PDKTableRelations.FileInfoRelationName, bundleFilesTable.Columns["FileName"], componentInfoTable.Columns["FileName"], false);
            dsData.Relations.Add(relation);
        }

        /// <summary>
        /// The relation name equals the file-info table name, "ReleaseFileInfo".
        /// </summary>
        public static string FileInfoRelationName
        {
            get { return FileInfoTableName; }
        }

        public static string FileInfoTableName
        {
            get { return "ReleaseFileInfo"; }
        }

        public static string BundlesTableName
        {
            get
            {
                return "Bundles";
            }
        }

        public static string InvColTableName
        {
            get
            {
                return "InventoryCollector";
            }
        }

        public static string CatalogInfoTableName
        {
            get
            {
                return "CatalogInfo";
            }
        }

        /// <summary>
        /// Returns a detached table, so the caller has to add it to a DataSet; Columns.Add with
        /// just a name creates string-typed columns, so every bundle field, including dateTime, is
        /// held as text.
        /// </summary>
        public static DataTable CreateBundleDataTable()
        {
            DataTable bundleTable = new DataTable();
            bundleTable.TableName = BundlesTableName;
            bundleTable.Columns.Add("BundleID");
            bundleTable.Columns.Add("BundleVersion");
            bundleTable.Columns.Add("Display");
            bundleTable.Columns.Add("BIOSID");
            bundleTable.Columns.Add("OS");
            bundleTable.Columns.Add("dateTime");
            bundleTable.Columns.Add("path");
            bundleTable.Columns.Add("Description");
            bundleTable.Columns.Add("RevisionHistory");
            bundleTable.Columns.Add("CategoryDisplay");
            return bundleTable;
        }

        /// <summary>
        /// Each contents row ties one FileName to one BundleID; AddDefaultPrimaryKeysToDataSet
        /// later keys this table on the pair, which allows the same file in several bundles but
        /// only once per bundle.
        /// </summary>
        public static DataTable CreateBundleContentsTable()
        {
            DataTable bundleContentsTable = new DataTable();
            bundleContentsTable.TableName = BundleContentsTableName;
            bundleContentsTable.Columns.Add("BundleID");
            bundleContentsTable.Columns.Add("FileName");
            return bundleContentsTable;
        }

        /// <summary>
        /// Finds the model name for a bundle by using the row's BundleID as a ReleaseID in the
        /// ReleaseSystems table of the same DataSet. It returns an empty string when the row has no
        /// table, the table has no DataSet, ReleaseSystems is missing or no row matches; when
        /// several rows match, the first one returned by Select wins.
        /// </summary>
        public static string GetSystemNameFromBundleRow(DataRow drBundle)
        {
            if (drBundle.Table == null) return string.Empty;
            if (drBundle.Table.DataSet == null) return string.Empty;
            if (!drBundle.Table.DataSet.Tables.Contains(ReleaseSystemTableName)) return string.Empty;

            string strReleaseID = drBundle["BundleID"].ToString();
            //find the systemname in the release systems table
            DataSet ds = drBundle.Table.DataSet;
            // With a BundleID of A'1 the filter becomes ReleaseID='A''1', which Select reads as
            // the literal value A'1.
            DataRow[] drFound = ds.Tables[PDKTableRelations.ReleaseSystemTableName].Select("ReleaseID='" + EscapeFilterValue(strReleaseID) + "'");
            if (drFound.Length == 0) return string.Empty;
            return drFound[0]["ModelName"].ToString();
        }

        /// <summary>
        /// Adds a default bundles and bundle contents table to the DataSet
        /// </summary>
        /// <param name="dsData">The data set with a table that will have the bundle column</param>
        /// <remarks>The bundles table will be created if it does not already exist</remarks>
        public static void AddDefaultBundleTablesToDataSet(ref DataSet dsData)
        {
            // Overload that passes the default bundles table name to the method below.
            AddDefaultBundleTablesToDataSet(PDKTableRelations.BundlesTableName, ref dsData);
        }

        /// <summary>
        /// Bundles and BundleContents are created with their full column sets only when missing; an
        /// existing table of either name is kept exactly as it is. The four release tables go
        /// through AddNewTable instead, which also adds missing columns to tables that already
        /// exist.
        /// </summary>
        public static void AddDefaultBundleTablesToDataSet(string strBundlesTableName, ref DataSet dsData)
        {
            if (!dsData.Tables.Contains(BundlesTableName))
            {
                dsData.Tables.Add(CreateBundleDataTable());
            }
            //also need to add filenames
            if (!dsData.Tables.Contains(BundleContentsTableName))
            {
                dsData.Tables.Add(CreateBundleContentsTable());
            }

            // AddNewTable returns the DataSet it was handed, possibly swapped by its inner ref
            // call, so the result is assigned back to the ref parameter each time.
            dsData = AddNewTable(dsData, PDKTableRelations.ReleaseOSesTableName, strArrReleaseOSesColumnNames);
            dsData = AddNewTable(dsData, PDKTableRelations.ReleaseOSLanguagesTableName, strArrReleaseOSLanguageColumnNames);
            dsData = AddNewTable(dsData, PDKTableRelations.ReleaseServicePacksTableName, strArrReleaseServicePackColumnNames);
            AddNewTable(dsData, PDKTableRelations.ReleaseSystemTableName, strArrReleaseSystemsColumnNames);
        }

        /// <summary>
        /// Detached table with the same eight string columns that AddDefaultInvColTableToDataSet
        /// ensures; the two lists have to stay in step.
        /// </summary>
        public static DataTable CreateInvColDataTable()
        {
            DataTable invColTable = new DataTable();
            invColTable.TableName = InvColTableName;
            invColTable.Columns.Add("ReleaseID");
            invColTable.Columns.Add("MD5Hash");
            invColTable.Columns.Add("Path");
            invColTable.Columns.Add("DateTime");
            invColTable.Columns.Add("ReleaseDate");
            invColTable.Columns.Add("VendorVersion");
            invColTable.Columns.Add("TorritixVersion");
            invColTable.Columns.Add("OSCode");
            return invColTable;
        }

        /// <summary>
        /// Adds a default table for the inv col table to the DataSet
        /// </summary>
        /// <param name="dsData">The data set that will hold the inv col table</param>
        /// <remarks>An InvCol DataTable will be created if it does not already exist</remarks>
        public static void AddDefaultInvColTableToDataSet(ref DataSet dsData)
        {
            // Overload that passes the default InventoryCollector name to the method below.
            PDKTableRelations.AddDefaultInvColTableToDataSet(PDKTableRelations.InvColTableName, ref dsData);
        }

        public static void AddDefaultInvColTableToDataSet(string strInvColTableName, ref DataSet dsData)
        {
            // Goes through AddNewTable, so an existing table with this name is kept and only the
            // columns it lacks are added, instead of a new table being created.
            PDKTableRelations.AddNewTable(dsData, strInvColTableName, new string[] { "ReleaseID", "MD5Hash", "Path", "DateTime", "ReleaseDate", "VendorVersion", "TorritixVersion", "OSCode" });
        }

        public static void AddDefaultComponentTablesToDataSet(ref DataSet dsData)
        {
            // Overload that uses ReleaseFileInfo as the name of the component table.
            AddDefaultComponentTablesToDataSet(PDKTableRelations.FileInfoTableName, ref dsData);
        }

        /// <summary>
        /// Builds the detached file-info table; FileName is the column later used as its key and by
        /// RelateBundleFilesToComponentInfo, while ReleaseID is the value every release child table
        /// is joined on.
        /// </summary>
        public static DataTable CreateFileInfoTable()
        {
            DataTable fileInfoTable = new DataTable();
            fileInfoTable.TableName = FileInfoTableName;
            fileInfoTable.Columns.Add("FileName");
            fileInfoTable.Columns.Add("ReleaseID");
            fileInfoTable.Columns.Add("SubFilelibDir");
            fileInfoTable.Columns.Add("FileTypeCode");
            fileInfoTable.Columns.Add("MD5Hash");
            fileInfoTable.Columns.Add("VendorVersion");
            fileInfoTable.Columns.Add("TorritixVersion");
            fileInfoTable.Columns.Add("TypeCode");
            fileInfoTable.Columns.Add("ProjectTypeDescription");
            fileInfoTable.Columns.Add("Urgency");
            fileInfoTable.Columns.Add("UrgencyDescription");
            fileInfoTable.Columns.Add("UrgencyDefinition");
            fileInfoTable.Columns.Add("BriefDescription");
            fileInfoTable.Columns.Add("CategoryName");
            fileInfoTable.Columns.Add("PluginDescription");
            fileInfoTable.Columns.Add("SubCode");
            fileInfoTable.Columns.Add("LibraryName");
            fileInfoTable.Columns.Add("ExternalPromoDate");
            fileInfoTable.Columns.Add("ShortName");
            fileInfoTable.Columns.Add("HasSystems");
            fileInfoTable.Columns.Add("HasOSes");
            return fileInfoTable;
        }

        /// <summary>
        /// The file-info table is created under the caller's name only when no table of that name
        /// exists; an existing one keeps its own columns. The ten supporting tables after it are
        /// ensured through AddNewTable, which creates each missing table and fills in missing
        /// columns on existing ones.
        /// </summary>
        public static void AddDefaultComponentTablesToDataSet(string strComponentTableName, ref DataSet dsData)
        {
            // Only the given name is checked here, so a call with a custom name does not also
            // create a ReleaseFileInfo table.
            if  (!dsData.Tables.Contains(strComponentTableName))
            {
                DataTable dt = CreateFileInfoTable();
                dt.TableName = strComponentTableName;
                dsData.Tables.Add(dt);
            }

            dsData = AddNewTable(dsData, ReleaseComponentsTableName, new string[] { "ReleaseID", "DeviceGenID" });
            dsData = AddNewTable(dsData, PCIDataTableName, new string[] { "DeviceGenID", "PCIDeviceID", "PCIVendorID", "PCISubsystemID", "PCISubsystemVendorID" });
            dsData = AddNewTable(dsData, ReleaseDependenciesTableName, new string[] { "ReleaseID", "PrereqDeviceID", "PrereqTypeCode", "PrereqVersion", "PrereqSubComponentName", "DeviceName", "ProjectTypeDescription" });
            dsData = AddNewTable(dsData, ReleaseSystemDependenciesTableName, new string[] { "ReleaseID", "BIOSID", "DeviceID", "TypeCode", "Version", "ProjectTypeDescription" });
            // ComponentInfo and ReleaseOSes use the shared column arrays, while the other tables
            // list their columns inline in this method.
            dsData = PDKTableRelations.AddNewTable(dsData, PDKTableRelations.ComponentInfoTableName, PDKTableRelations.strArrComponentInfoColumnNames);
            dsData = PDKTableRelations.AddNewTable(dsData, PDKTableRelations.ReleaseOSesTableName, PDKTableRelations.strArrReleaseOSesColumnNames);
            dsData = AddNewTable(dsData, PDKTableRelations.ReleaseOSLanguagesTableName, new string[] { "ReleaseID", "OSCode", "LanguageCode", "LanguageName" });
            dsData = AddNewTable(dsData, PDKTableRelations.ReleaseServicePacksTableName, new string[] { "ReleaseID", "OSCode", "SPCode" });
            dsData = AddNewTable(dsData, PDKTableRelations.SubComponentsTableName, new string[] { "ReleaseID", "DeviceID", "SubComponentName", "SubComponentVersion", "FirmwareDesc" });
            dsData = AddNewTable(dsData, PDKTableRelations.ReleaseSystemTableName, PDKTableRelations.strArrReleaseSystemsColumnNames);
        }

        /// <summary>
        /// Adds a new CatalogInfo table with one row describing the catalog, then gives
        /// ReleaseFileInfo a BaseLocation column if it lacks one. The DataSet must not already hold
        /// a CatalogInfo table, because DataTableCollection.Add rejects a duplicate table name.
        /// </summary>
        public static void AddCatalogInfoToDataSet(string strCatalogName,
                                                   string strFullFilePath,
                                                   string strBundlesTableName,
                                                   string strComponentsTableName,
                                                   string strReleaseID,
                                                   string strBaseLocation,
                                                   string strDate,
                                                   string strDescription,
                                                   ref DataSet dsData)
            {

            DataTable dtCatalogInfo = new DataTable();
            dtCatalogInfo.TableName = PDKTableRelations.CatalogInfoTableName;
            dtCatalogInfo.Columns.Add("FileName");
            dtCatalogInfo.Columns.Add("FullPath");
            dtCatalogInfo.Columns.Add("ReleaseID");
            dtCatalogInfo.Columns.Add("BaseLocation");
            dtCatalogInfo.Columns.Add("DateTime");
            dtCatalogInfo.Columns.Add("DirtyFlag");
            dtCatalogInfo.Columns.Add("name");
            dtCatalogInfo.Columns.Add("Description");
            DataRow ndr = dtCatalogInfo.NewRow();
            // FileName is the last path segment, so a full path ending in cat\x.xml gives x.xml;
            // with a null or empty path the cell stays DBNull while FullPath still receives the
            // raw value.
            if (!string.IsNullOrEmpty(strFullFilePath))
            {
                ndr["FileName"] = Path.GetFileName(strFullFilePath);
            }
            ndr["FullPath"] = strFullFilePath;
            ndr["ReleaseID"] = strReleaseID;
            ndr["BaseLocation"] = strBaseLocation;
            ndr["DateTime"] = strDate;
            ndr["DirtyFlag"] = 0;
            ndr["name"] = strCatalogName;
            ndr["Description"] = strDescription;
            dtCatalogInfo.Rows.Add(ndr);
            // The catalog table is attached before the base path is computed, so
            // CalculateRepositoryFilesBasePath already receives a DataSet that contains this row.
            dsData.Tables.Add(dtCatalogInfo);

            // The column is added only when the file table exists and has no BaseLocation yet, so
            // a later call keeps the default value computed the first time.
            if (dsData.Tables.Contains(PDKTableRelations.FileInfoTableName)
                && !dsData.Tables[PDKTableRelations.FileInfoTableName].Columns.Contains("BaseLocation"))
            {
                DataColumn dcBaseLocation = new DataColumn("BaseLocation", typeof(string));
                dcBaseLocation.DefaultValue = PDKUtilities.CalculateRepositoryFilesBasePath(dsData);
                dsData.Tables[PDKTableRelations.FileInfoTableName].Columns.Add(dcBaseLocation);
            }
        }

        /// <summary>
        /// Makes sure the named table exists through TableOperations.AddTableToDataSet, then adds
        /// each listed column it lacks as a string column, leaving existing columns and their types
        /// untouched. The ref argument lets that call replace the DataSet instance, so the possibly
        /// new reference is returned and callers assign it back.
        /// </summary>
        private static DataSet AddNewTable(DataSet dsData, string strTableName, params string[] strArrColumns)
        {
            TableOperations.AddTableToDataSet(ref dsData, strTableName);
            // The lookup assumes AddTableToDataSet left a table with exactly this name in the
            // DataSet; a null result would fail on the Columns access below.
            DataTable dataTable = dsData.Tables[strTableName];
            foreach (string strColumnName in strArrColumns)
            {
                if (!dataTable.Columns.Contains(strColumnName))
                {
                    dataTable.Columns.Add(strColumnName);
                }
            }
            return dsData;
        }

        /// <summary>
        /// Removes duplicates and then sets primary keys on up to seven known tables, skipping any
        /// that are missing. An exception from one table stops the tables after it, since
        /// AddPrimaryKeysToTable rethrows.
        /// </summary>
        public static void AddDefaultPrimaryKeysToDataSet(ref DataSet dsData)
        {
            // Setting PrimaryKey creates a unique constraint, which cannot be added while rows
            // share key values, so the registered tables are deduplicated first; the other tables
            // are not cleaned and must already be unique on their key columns.
            PDKTableRelations.EnsureUniqueRowsInAllTables(ref dsData);

            string[] strArrPrimaryKeyColumnNames = PDKTableRelations.strArrComponentInfoPrimaryKeyColumnNames;
            DataTable dataTable = dsData.Tables[PDKTableRelations.ComponentInfoTableName];
            // The DataTableCollection indexer returns null for an unknown name, so each null check
            // simply skips a table that is not present.
            if (dataTable != null)
            {
                PDKTableRelations.AddPrimaryKeysToTable(ref dsData, strArrPrimaryKeyColumnNames, dataTable.TableName);
            }
            dataTable = dsData.Tables[PDKTableRelations.BundlesTableName];
            if (dataTable != null)
            {
                strArrPrimaryKeyColumnNames = PDKTableRelations.strArrBundlePrimaryKeyColumnNames;
                PDKTableRelations.AddPrimaryKeysToTable(ref dsData, strArrPrimaryKeyColumnNames, dataTable.TableName);
            }
            dataTable = dsData.Tables[PDKTableRelations.InvColTableName];
            if (dataTable != null)
            {
                strArrPrimaryKeyColumnNames = PDKTableRelations.strArrInventoryCollectorPrimaryKeyColumnNames;
                PDKTableRelations.AddPrimaryKeysToTable(ref dsData, strArrPrimaryKeyColumnNames, dataTable.TableName);
            }
            dataTable = dsData.Tables[PDKTableRelations.ReleaseSystemTableName];
            if (dataTable != null)
            {
                strArrPrimaryKeyColumnNames = PDKTableRelations.strArrReleaseSystemsPrimaryKeyColumnNames;
                PDKTableRelations.AddPrimaryKeysToTable(ref dsData, strArrPrimaryKeyColumnNames, dataTable.TableName);
            }
            dataTable = dsData.Tables[PDKTableRelations.FileInfoTableName];
            if (dataTable != null)
            {
                strArrPrimaryKeyColumnNames = PDKTableRelations.strArrFileInfoPrimaryKeyColumnNames;
                PDKTableRelations.AddPrimaryKeysToTable(ref dsData, strArrPrimaryKeyColumnNames, dataTable.TableName);
            }
            dataTable = dsData.Tables[PDKTableRelations.ReleaseOSesTableName];
            if (dataTable != null)
            {
                strArrPrimaryKeyColumnNames = PDKTableRelations.strArrReleaseOSesPrimaryKeyColumnNames;
                PDKTableRelations.AddPrimaryKeysToTable(ref dsData, strArrPrimaryKeyColumnNames, dataTable.TableName);
            }
            // BundleContents gets a two-column key built inline, so a BundleID and FileName pair
            // can appear only once.
            dataTable = dsData.Tables[PDKTableRelations.BundleContentsTableName];
            if (dataTable != null)
            {
                strArrPrimaryKeyColumnNames = new string[] { "BundleID", "FileName" };
                PDKTableRelations.AddPrimaryKeysToTable(ref dsData, strArrPrimaryKeyColumnNames, dataTable.TableName);
            }
        }

        /// <summary>
        /// Generates a key that uniquely identifies this row of data by taking the primary key columns for
        /// a specific table and adding their field values to the keystring.
        /// </summary>
        /// <param name="strArrPrimaryKeys">The names of the primary key columns for this table.</param>
        /// <param name="drRow">The DataRow which contains the field values.</param>
        /// <returns>The string that uniquely identifies this row in the table.</returns>
        private static string BuildDictionaryKeyFromPrimaryKeys(string[] strArrPrimaryKeys, DataRow drRow)
        {
            // Joins each key value followed by an underscore, so ReleaseID R1, OSCode W7 and
            // SPCode SP1 give R1_W7_SP1_; a null row yields an empty string.
            string retVal = string.Empty;
            if (drRow != null)
            {
                try
                {
                    StringBuilder sbKey = new StringBuilder();
                    string sep = "_";
                    foreach (string primaryCol in strArrPrimaryKeys)
                    {
                        sbKey.Append(drRow[primaryCol].ToString());
                        sbKey.Append(sep);
                    }
                    retVal = sbKey.ToString();
                }
                catch (RowNotInTableException)
                {
                }
            }
            return retVal;
        }

        /// <summary>
        /// Scans through all the tables in the passed DataSet, identifying if a PrimaryKey array is expected for 
        /// data sets of that particular type, and if it is, it calls the EnsureUniqueRows(DataTable, string[])
        /// method to ensure there are no duplicates in the data under that Primary Key array.  Each table is processed
        /// one at a time.
        /// </summary>
        /// <param name="dsData">The DataSet we're attempting to remove duplicates from.</param>
        private static void EnsureUniqueRowsInAllTables(ref DataSet dsData)
        {
            // Only tables whose names are found in s_PrimaryKeyLookupTable are processed; every
            // other table is left exactly as it is.
            foreach (DataTable theTable in dsData.Tables)
            {
                // C# does not allow a foreach iteration variable to be passed by ref, so the table
                // is first copied into an ordinary local.
                DataTable theTableRef = theTable; //Need this as a reference for the call method
                string[] primaryKeyColumnNames = null;
                if (PDKTableRelations.s_PrimaryKeyLookupTable.TryGetValue(theTable.TableName, out primaryKeyColumnNames))
                {
                    EnsureUniqueRows(ref theTableRef, primaryKeyColumnNames);
                }
            }
        }

        /// <summary>
        /// Checks the primary key values of all rows in the table to see if there are duplicated (not unique) values
        /// and if so, it deletes them, but only leaves the last instantiation of the row in the table.
        /// </summary>
        /// <param name="dtTable">The data table which we need to check for duplicated, non-unique data.</param>
        /// <param name="primaryKeyColumnNames">The string array of names of those columns which, when combined, 
        /// comprise the primary key for that data table.</param>
        private static void EnsureUniqueRows(ref DataTable dtTable, string[] primaryKeyColumnNames)
        {
            // Walks the rows from last to first and records each key the first time it is seen, so
            // the last row with a given key survives and earlier copies are deleted. With rows
            // A(key1), B(key2), C(key1), C is kept at index 2, B is kept at index 1, and A is
            // deleted at index 0 because key1 is already recorded.
            Dictionary<string, DataRow> dictUniqueRows = new Dictionary<string, DataRow>();
            int intLastRowIndex = dtTable.Rows.Count - 1;

            for (int i = intLastRowIndex; i >= 0; --i)
            {
                DataRow drCurrent = dtTable.Rows[i];
                string key = BuildDictionaryKeyFromPrimaryKeys(primaryKeyColumnNames, drCurrent);
                DataRow drDuplicate = null;
                dictUniqueRows.TryGetValue(key, out drDuplicate);
                if (drDuplicate != null)
                {
                    // Delete marks an existing row as Deleted or removes a newly added row
                    // outright; going from the end keeps the lower indices still to be visited
                    // valid in both cases.
                    dtTable.Rows[i].Delete();
                }
                else
                {
                    dictUniqueRows.Add(key, drCurrent); 
                }
            }
            // AcceptChanges physically removes the deleted rows and also marks every remaining row
            // Unchanged, so any pending change state in this table is lost.
            dtTable.AcceptChanges();
        }

        /// <summary>
        /// Sets the table's primary key to the named columns in the given order, creating any
        /// missing column as a string column first. Nothing happens when the table is missing or
        /// the name list is null or empty; otherwise the new key replaces whatever key the table
        /// had before.
        /// </summary>
        public static void AddPrimaryKeysToTable(ref DataSet dsData, string[] primaryKeyColumnNames, string strTableName)
        {
            try
            {
                DataColumn[] dataColumnArray = null;
                DataTable dataTable = dsData.Tables[strTableName];
                if (dataTable != null && primaryKeyColumnNames != null && primaryKeyColumnNames.Length > 0)
                {
                    dataColumnArray = new DataColumn[primaryKeyColumnNames.Length];
                    for (int i = 0; i < primaryKeyColumnNames.Length; ++i)
                    {
                        string strColumnName = primaryKeyColumnNames[i];
                        System.Data.DataColumn myDataColumn = null;
                        int intFoundColumnIndex = dataTable.Columns.IndexOf(strColumnName);
                        if (intFoundColumnIndex >= 0)
                        {
                            myDataColumn = dataTable.Columns[intFoundColumnIndex];
                        }
                        else
                        {
                            myDataColumn = new System.Data.DataColumn();
                            //Set its Data Type
                            myDataColumn.DataType = System.Type.GetType("System.String");
                            //Set Its Name
                            myDataColumn.ColumnName = strColumnName;
                            //Add that column to the table
                            dataTable.Columns.Add(myDataColumn);
                        }
                        dataColumnArray[i] = myDataColumn;
                    }
                    dataTable.PrimaryKey = dataColumnArray;
                }    
            }
            catch (Exception ex)
            {
                string constructed = "";
                foreach (string prkey in primaryKeyColumnNames)
                {
                    constructed += prkey + " ";
                }
                Logger.WriteLine("Duplicate entries found with same " + constructed + " in " + strTableName);
                throw ex;
            }
        }

        /// <summary>
        /// Copies every source row whose column equals the value into dtTo. ImportRow keeps the
        /// row's values and state and matches columns by name, so dtTo needs a compatible schema,
        /// usually a Clone of the source table.
        /// </summary>
        public static void ImportRelatedRows(DataTable dtSourceTable, string strColumnName, string strColumnValue, ref DataTable dtTo)
        {
            DataRow[] dataRowArray = dtSourceTable.Select(strColumnName + "='" + EscapeFilterValue(strColumnValue) + "'");
            foreach (DataRow drRow in dataRowArray)
            {
                dtTo.ImportRow(drRow);
            }
        }

        /// <summary>
        /// Doubles each single quote so the value stays one literal inside a quoted Select filter;
        /// null comes back unchanged, and string concatenation then turns it into an empty value,
        /// giving a filter such as Col=''.
        /// </summary>
        private static string EscapeFilterValue(string strValue)
        {
            if (strValue == null) return strValue;
            return strValue.Replace("'", "''");
        }

        /// <summary>
        /// Builds a new DataSet holding one component file row and every row linked to it by
        /// ReleaseID, plus its ComponentInfo and PCIData rows reached by DeviceGenID. Every table
        /// used here has to exist in dsData, since each is cloned to make the copy's schema;
        /// AddDefaultComponentTablesToDataSet creates the full set.
        /// </summary>
        public static DataSet GenerateDeepComponentCopy(string strFileName, DataSet dsData)
        {
            DataSet newDataSet = new DataSet();
            DataTable fileInfoTable = dsData.Tables[PDKTableRelations.FileInfoTableName];
            //We can assume 1 row, if there are more, we just won't get them all
            DataRow componentRow = fileInfoTable.Select("FileName='" + EscapeFilterValue(strFileName) + "'")[0];
            DataTable dtFileInfo = fileInfoTable.Clone();
            dtFileInfo.ImportRow(componentRow);
            newDataSet.Tables.Add(dtFileInfo);

            DataTable dtReleaseComponents = dsData.Tables[PDKTableRelations.ReleaseComponentsTableName];
            DataTable dtReleaseComponentsNew = dtReleaseComponents.Clone();
            // The ReleaseID of the chosen file row is the single link value used for every release
            // child table in this method.
            PDKTableRelations.ImportRelatedRows(dtReleaseComponents, "ReleaseID", componentRow["ReleaseID"].ToString(), ref dtReleaseComponentsNew);
            newDataSet.Tables.Add(dtReleaseComponentsNew);

            DataTable dtReleaseDependencies = dsData.Tables[PDKTableRelations.ReleaseDependenciesTableName];
            DataTable dtReleaseDependenciesNew = dtReleaseDependencies.Clone();
            PDKTableRelations.ImportRelatedRows(dtReleaseDependencies, "ReleaseID", componentRow["ReleaseID"].ToString(), ref dtReleaseDependenciesNew);
            newDataSet.Tables.Add(dtReleaseDependenciesNew);

            DataTable dtReleaseSystemDependencies = dsData.Tables[PDKTableRelations.ReleaseSystemDependenciesTableName];
            DataTable dtReleaseSystemDependenciesNew = dtReleaseSystemDependencies.Clone();
            PDKTableRelations.ImportRelatedRows(dtReleaseSystemDependencies, "ReleaseID", componentRow["ReleaseID"].ToString(), ref dtReleaseSystemDependenciesNew);
            newDataSet.Tables.Add(dtReleaseSystemDependenciesNew);

            DataTable dtReleaseOses = dsData.Tables[PDKTableRelations.ReleaseOSesTableName];
            DataTable dtReleaseOsesNew = dtReleaseOses.Clone();
            PDKTableRelations.ImportRelatedRows(dtReleaseOses, "ReleaseID", componentRow["ReleaseID"].ToString(), ref dtReleaseOsesNew);
            newDataSet.Tables.Add(dtReleaseOsesNew);

            DataTable dtReleaseOSLanguages = dsData.Tables[PDKTableRelations.ReleaseOSLanguagesTableName];
            DataTable dtReleaseOSLanguagesNew = dtReleaseOSLanguages.Clone();
            PDKTableRelations.ImportRelatedRows(dtReleaseOSLanguages, "ReleaseID", componentRow["ReleaseID"].ToString(), ref dtReleaseOSLanguagesNew);
            newDataSet.Tables.Add(dtReleaseOSLanguagesNew);

            DataTable dtReleaseServicePacks = dsData.Tables[PDKTableRelations.ReleaseServicePacksTableName];
            DataTable dtReleaseServicePacksNew = dtReleaseServicePacks.Clone();
            PDKTableRelations.ImportRelatedRows(dtReleaseServicePacks, "ReleaseID", componentRow["ReleaseID"].ToString(), ref dtReleaseServicePacksNew);
            newDataSet.Tables.Add(dtReleaseServicePacksNew);

            DataTable dtReleaseSystems = dsData.Tables[PDKTableRelations.ReleaseSystemTableName];
            DataTable dtReleaseSystemsNew = dtReleaseSystems.Clone();
            PDKTableRelations.ImportRelatedRows(dtReleaseSystems, "ReleaseID", componentRow["ReleaseID"].ToString(), ref dtReleaseSystemsNew);
            newDataSet.Tables.Add(dtReleaseSystemsNew);
            //Add the child component
            //Set the data for the ComponnetInfo table first
            DataTable dtComponentInfo = dsData.Tables[PDKTableRelations.ComponentInfoTableName];
            DataTable dtComponentInfoNew = dtComponentInfo.Clone();
            DataTable dtPCIData = dsData.Tables[PDKTableRelations.PCIDataTableName];
            DataTable dtPCIDataNew = dtPCIData.Clone();

            // ComponentInfo is not keyed by ReleaseID, so it is reached by first finding the
            // ReleaseComponents rows for the release and then following each row's DeviceGenID.
            DataRow[] drReleaseComponents = dsData.Tables[PDKTableRelations.ReleaseComponentsTableName].Select("ReleaseID='" + EscapeFilterValue(componentRow["ReleaseID"].ToString()) + "'");
            foreach (DataRow drFound in drReleaseComponents)
            {
                // These rows are fetched only to drive the PCIData loop; the same ComponentInfo
                // rows are imported by the next line. If several ReleaseComponents rows share a
                // DeviceGenID, their ComponentInfo and PCIData rows are imported once per row, and
                // this method does not collapse those repeats.
                DataRow[] drComponentInfo = dsData.Tables[PDKTableRelations.ComponentInfoTableName].Select("DeviceGenID='" + EscapeFilterValue(drFound["DeviceGenID"].ToString()) + "'");
                PDKTableRelations.ImportRelatedRows(dsData.Tables[PDKTableRelations.ComponentInfoTableName], "DeviceGenID", drFound["DeviceGenID"].ToString(), ref dtComponentInfoNew);
                //Now use the device gen id to get the rows from the PCI Info table
                foreach (DataRow drComponentFound in drComponentInfo)
                {
                    PDKTableRelations.ImportRelatedRows(dsData.Tables[PDKTableRelations.PCIDataTableName], "DeviceGenID", drComponentFound["DeviceGenID"].ToString(), ref dtPCIDataNew);
                }
            }
            newDataSet.Tables.Add(dtComponentInfoNew);
            newDataSet.Tables.Add(dtPCIDataNew);

            DataTable dtSubComponents = dsData.Tables[PDKTableRelations.SubComponentsTableName];
            DataTable dtSubComponentsNew = dtSubComponents.Clone();
            PDKTableRelations.ImportRelatedRows(dtSubComponents, "ReleaseID", componentRow["ReleaseID"].ToString(), ref dtSubComponentsNew);
            newDataSet.Tables.Add(dtSubComponentsNew);

            return newDataSet;
        }

        /// <summary>
        /// Builds a standalone DataSet for one bundle: the bundle row, its contents rows, a deep
        /// component copy for each contained file, then release rows keyed by the bundle's own ID.
        /// Each table then goes through TableOperations.SelectDistinct, and the default bundle and
        /// component tables are added so that the copy carries the full schema.
        /// </summary>
        public static DataSet GenerateDeepBundleCopy(DataRow drOriginalBundle, DataSet dsData)
        {
            DataSet deepCopy = new DataSet();
            DataTable originalBundles = dsData.Tables[PDKTableRelations.BundlesTableName];
            // The bundle ID also serves as a ReleaseID below, where it is matched against
            // ReleaseSystems, ReleaseOSes, ReleaseOSLanguages and ReleaseServicePacks.
            string bundleID = drOriginalBundle["BundleID"].ToString();
            DataTable bundleTable = originalBundles.Clone();
            bundleTable.ImportRow(drOriginalBundle);
            deepCopy.Tables.Add(bundleTable);

            // Without a BundleContents table no component copies are made, and the copy holds only
            // the bundle row and its direct release rows.
            if (dsData.Tables.Contains(PDKTableRelations.BundleContentsTableName))
            {
                DataTable bundleFilesTable = TableOperations.CopyMatchingRows(bundleID,
                    "BundleID", dsData.Tables[PDKTableRelations.BundleContentsTableName]);
                deepCopy.Tables.Add(bundleFilesTable);

                //The bundle files table holds all the information we need to generate a deep component copy.
                foreach (DataRow drFileInfoRow in bundleFilesTable.Rows)
                {
                    string strFileName = drFileInfoRow["FileName"].ToString();
                    // Each contained file name has to exist in ReleaseFileInfo, because
                    // GenerateDeepComponentCopy throws when it finds no matching row.
                    DataSet dsComponent = GenerateDeepComponentCopy(strFileName, dsData);
                    //Need to merge in all the other datasets

                    deepCopy = TableOperations.MergeDataSet(deepCopy, dsComponent, true);
                }
            }
            // ReleaseSystems rows whose ReleaseID equals the bundle ID are added on top of the
            // rows the component copies brought in.
            if (dsData.Tables.Contains(PDKTableRelations.ReleaseSystemTableName))
            {
                DataTable releaseSystemTableSpecific = TableOperations.CopyMatchingRows(bundleID,
                    "ReleaseID", dsData.Tables[PDKTableRelations.ReleaseSystemTableName]);

                //Because this data set has already been created during the component copy, we want to merge in rows, not just
                //assume the ReleaseSystem table hasn't been added to the dataset yet!
                if (deepCopy.Tables.Contains(PDKTableRelations.ReleaseSystemTableName) == true)
                {
                    foreach (DataRow drReleaseTable in releaseSystemTableSpecific.Rows)
                    {
                        deepCopy.Tables[PDKTableRelations.ReleaseSystemTableName].ImportRow(drReleaseTable);
                    }
                }
                else
                {
                    deepCopy.Tables.Add(releaseSystemTableSpecific);
                }
            }

            // ReleaseOSes, ReleaseOSLanguages and ReleaseServicePacks have to exist in dsData,
            // because their rows are selected from them whether or not the copy already holds
            // those tables.
            DataTable dtReleaseOses = dsData.Tables[PDKTableRelations.ReleaseOSesTableName];
            //Data table has already been copied, so we don't want to dump then import, we want to import the rows, not the whole table
            DataTable dtReleaseOsesNew = null;
            if (deepCopy.Tables.Contains(PDKTableRelations.ReleaseOSesTableName) == false)
            {
                dtReleaseOsesNew = dtReleaseOses.Clone();
                deepCopy.Tables.Add(dtReleaseOsesNew);
            }
            else
            {
                dtReleaseOsesNew = deepCopy.Tables[PDKTableRelations.ReleaseOSesTableName];
            }

            // Rows for the bundle ID are appended to any rows the component copies have already
            // placed in this table.
            PDKTableRelations.ImportRelatedRows(dtReleaseOses, "ReleaseID", bundleID, ref dtReleaseOsesNew);

            DataTable dtReleaseOSLanguages = dsData.Tables[PDKTableRelations.ReleaseOSLanguagesTableName];
            DataTable dtReleaseOSLanguagesNew = null;
            //Data table has already been copied, so we don't want to dump then import, we want to import the rows, not the whole table
            if (deepCopy.Tables.Contains(PDKTableRelations.ReleaseOSLanguagesTableName) == false)
            {
                dtReleaseOSLanguagesNew = dtReleaseOSLanguages.Clone();
                deepCopy.Tables.Add(dtReleaseOSLanguagesNew);
            }
            else
            {
                dtReleaseOSLanguagesNew = deepCopy.Tables[PDKTableRelations.ReleaseOSLanguagesTableName];
            }
            PDKTableRelations.ImportRelatedRows(dtReleaseOSLanguages, "ReleaseID", bundleID, ref dtReleaseOSLanguagesNew);

            DataTable dtReleaseServicePacks = dsData.Tables[PDKTableRelations.ReleaseServicePacksTableName];
            DataTable dtReleaseServicePacksNew = null;
            if (deepCopy.Tables.Contains(PDKTableRelations.ReleaseServicePacksTableName) == false)
            {
                dtReleaseServicePacksNew = dtReleaseServicePacks.Clone();
                deepCopy.Tables.Add(dtReleaseServicePacksNew);
            }
            else
            {
                dtReleaseServicePacksNew = deepCopy.Tables[PDKTableRelations.ReleaseServicePacksTableName];
            }
            PDKTableRelations.ImportRelatedRows(dtReleaseServicePacks, "ReleaseID", bundleID, ref dtReleaseServicePacksNew);

            //Eliminate duplicates in all tables
            foreach (DataTable tb in deepCopy.Tables)
            {
                // Each table is replaced in place with its distinct rows across all of its
                // columns, which removes the repeats created by merging component copies and by
                // the appends above.
                DataTable dtNoDupes = TableOperations.SelectDistinct(tb, tb.Columns);
                TableOperations.CopyTable(dtNoDupes, tb);
            }

            //We need to make sure all the default tables exist.
            PDKTableRelations.AddDefaultBundleTablesToDataSet(ref deepCopy);
            PDKTableRelations.AddDefaultComponentTablesToDataSet(ref deepCopy);

            return deepCopy;
        }

        /// <summary>
        /// This method clones (deep copies) rows which indicate the operating systems that a release supports.  This has the side effect
        /// of creating new rows for the OS and OS Language tables if those tables do not already exist in the table being
        /// copied to in dsDataTarget.
        /// </summary>
        /// <param name="strNewReferenceReleaseID">The string version of the ReleaseID which we're going to be utilizing to generate a deep copy.</param>
        /// <param name="dsDataSource">The dataset that contains the original OS rows that we're copying.</param>
        /// <param name="dsDataTarget">The dataset that we're copying the OS rows to.</param>
        /// <param name="strCopyReferenceReleaseID">The string version of the ReleaseID that we're copying, will typically be the same as strNewReferenceReleaseID.</param>
        /// <param name="strOSCode">The string version of the OSCode that we're copying, will be used to limit the copy process to these particular OSCodes.</param>
        public static void CloneOSReference(string strNewReferenceReleaseID, DataSet dsDataTarget, string strCopyReferenceReleaseID, DataSet dsDataSource, string strOSCode)
        {
            if (dsDataSource.Tables.Contains(PDKTableRelations.ReleaseOSesTableName))
            {
                DataTable dtReleaseOsesSource = dsDataSource.Tables[PDKTableRelations.ReleaseOSesTableName];
                DataTable dtReleaseOsesTarget = null;
                if (dsDataTarget.Tables.Contains(PDKTableRelations.ReleaseOSesTableName) == false)
                {
                    dtReleaseOsesTarget = dtReleaseOsesSource.Clone();
                    dsDataTarget.Tables.Add(dtReleaseOsesTarget);
                }
                else
                {
                    dtReleaseOsesTarget = dsDataTarget.Tables[PDKTableRelations.ReleaseOSesTableName];
                }
                // The temporary table uses the source schema and holds only the rows with the
                // copy-from ReleaseID; the filter below then narrows them to the requested OSCode.
                DataTable tmpNewDataTable = dtReleaseOsesSource.Clone();
                PDKTableRelations.ImportRelatedRows(dtReleaseOsesSource, "ReleaseID", strCopyReferenceReleaseID, ref tmpNewDataTable);

                DataRow[] foundRow = tmpNewDataTable.Select("ReleaseID='" + EscapeFilterValue(strCopyReferenceReleaseID) + "' AND OSCode='" + EscapeFilterValue(strOSCode) + "'");
                foreach (DataRow drFound in foundRow)
                {
                    //need to set the release ID to the other reference ID
                    drFound["ReleaseID"] = strNewReferenceReleaseID;
                    //Import new row to target table
                    dtReleaseOsesTarget.ImportRow(drFound);
                }
                {
                    DataTable dtReleaseOSLanguagesSource = dsDataSource.Tables[PDKTableRelations.ReleaseOSLanguagesTableName];
                    DataTable dtReleaseOSLanguagesTarget = null;
                    if (dsDataTarget.Tables.Contains(PDKTableRelations.ReleaseOSLanguagesTableName) == false)
                    {
                        dtReleaseOSLanguagesTarget = dtReleaseOSLanguagesSource.Clone();
                        dsDataTarget.Tables.Add(dtReleaseOSLanguagesTarget);
                    }
                    else
                    {
                        dtReleaseOSLanguagesTarget = dsDataTarget.Tables[PDKTableRelations.ReleaseOSLanguagesTableName];
                    }

                    // Here the temporary table is cloned from the target's schema, so ImportRow
                    // brings in only the columns that share names with the target, and source-only
                    // columns are dropped.
                    tmpNewDataTable = dtReleaseOSLanguagesTarget.Clone();
                    PDKTableRelations.ImportRelatedRows(dtReleaseOSLanguagesSource, "ReleaseID", strCopyReferenceReleaseID, ref tmpNewDataTable);
                    foundRow = tmpNewDataTable.Select("ReleaseID='" + EscapeFilterValue(strCopyReferenceReleaseID) + "' AND OSCode='" + EscapeFilterValue(strOSCode) + "'");
                    foreach (DataRow drFound in foundRow)
                    {
                        //need to set the release ID to the other reference ID
                        drFound["ReleaseID"] = strNewReferenceReleaseID;
                        //Import new row to target table
                        dtReleaseOSLanguagesTarget.ImportRow(drFound);
                    }

                    {
                        DataTable dtReleaseServicePacksSource = dsDataSource.Tables[PDKTableRelations.ReleaseServicePacksTableName];
                        DataTable dtReleaseServicePacksTarget = null;
                        if (dsDataTarget.Tables.Contains(PDKTableRelations.ReleaseServicePacksTableName) == false)
                        {
                            dtReleaseServicePacksTarget = dtReleaseServicePacksSource.Clone();
                            dsDataTarget.Tables.Add(dtReleaseServicePacksTarget);
                        }
                        else
                        {
                            dtReleaseServicePacksTarget = dsDataTarget.Tables[PDKTableRelations.ReleaseServicePacksTableName];
                        }

                        // Service packs follow the same steps, matched on the copy-from ReleaseID
                        // and the OSCode and then moved to the new ReleaseID.
                        tmpNewDataTable = dtReleaseServicePacksTarget.Clone();
                        PDKTableRelations.ImportRelatedRows(dtReleaseServicePacksSource, "ReleaseID", strCopyReferenceReleaseID, ref tmpNewDataTable);
                        foundRow = tmpNewDataTable.Select("ReleaseID='" + EscapeFilterValue(strCopyReferenceReleaseID) + "' AND OSCode='" + EscapeFilterValue(strOSCode) + "'");
                        foreach (DataRow drFound in foundRow)
                        {
                            //need to set the release ID to the other reference ID
                            drFound["ReleaseID"] = strNewReferenceReleaseID;
                            //Import new row to target table
                            dtReleaseServicePacksTarget.ImportRow(drFound);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds a bundle by ID and delegates to the DataRow overload; returns null when no bundle
        /// row matches, and uses the first row when several share the ID.
        /// </summary>
        public static DataSet GenerateDeepBundleCopy(string strBundleID, DataSet dsData)
        {
            DataTable dtBundles = dsData.Tables[PDKTableRelations.BundlesTableName];
            DataRow[] drBundles = dtBundles.Select("BundleID='" + EscapeFilterValue(strBundleID) + "'");
            if (drBundles.Length == 0) return null;
            DataRow drBundle = drBundles[0];
            return GenerateDeepBundleCopy(drBundle, dsData);
        }

        /// <summary>
        /// Makes sure a ReservedNode table with ReleaseID and SystemGenID columns exists; its key
        /// array is empty, so no primary key is set on it.
        /// </summary>
        public static void AddReservedNodeTabletoDataSet(ref DataSet dsData)
        {
            dsData = PDKTableRelations.AddNewTable(dsData, PDKTableRelations.ReservedNodeTableName, PDKTableRelations.strArrReservedNodeColumnNames);
        }
    }
}
