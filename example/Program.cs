/*
 * Fills a catalog DataSet by hand, links its tables with relations and sets the default primary
 * keys. It then extracts a deep copy of bundle B100 and prints each copied table's row count and
 * the bundle's system name.
 */
using System;
using System.Data;
using Utilities.PDK;

// One bundle of two release files, with their components, OSes and the bundle's system.
DataSet dsCatalog = new DataSet("Catalog");
// Both calls create the tables and their columns before any row is added, since each positional
// Rows.Add fills the leading columns in their defined order.
PDKTableRelations.AddDefaultComponentTablesToDataSet(ref dsCatalog);
PDKTableRelations.AddDefaultBundleTablesToDataSet(ref dsCatalog);

dsCatalog.Tables[PDKTableRelations.BundlesTableName].Rows.Add("B100", "1.0", "Example bundle");
foreach (string strReleaseID in new[] { "R1", "R2" })
{
    dsCatalog.Tables[PDKTableRelations.FileInfoTableName].Rows.Add(strReleaseID + ".exe", strReleaseID);
    dsCatalog.Tables[PDKTableRelations.BundleContentsTableName].Rows.Add("B100", strReleaseID + ".exe");
    dsCatalog.Tables[PDKTableRelations.ReleaseComponentsTableName].Rows.Add(strReleaseID, "DEV-" + strReleaseID);
    dsCatalog.Tables[PDKTableRelations.ComponentInfoTableName].Rows.Add("DEV-" + strReleaseID, "0", "Device " + strReleaseID);
    dsCatalog.Tables[PDKTableRelations.PCIDataTableName].Rows.Add("DEV-" + strReleaseID, "1234", "8086");
    dsCatalog.Tables[PDKTableRelations.ReleaseOSesTableName].Rows.Add(strReleaseID, "W11", "Microsoft", "10", "0", "x64", "Windows 11");
}
// The system row is keyed by the bundle ID rather than a release ID, so the last line prints
// "System: Model 100".
dsCatalog.Tables[PDKTableRelations.ReleaseSystemTableName].Rows.Add("B100", "0A1B", "EX", "1", "Example", "Model 100");

PDKTableRelations.RelatePDKDataTables(PDKTableRelations.FileInfoTableName, ref dsCatalog);
PDKTableRelations.RelateBundlesToContents(ref dsCatalog, PDKTableRelations.BundlesTableName, PDKTableRelations.BundleContentsTableName);
PDKTableRelations.AddDefaultPrimaryKeysToDataSet(ref dsCatalog);

// An unknown bundle ID would give null here; B100 exists, so Rows[0] below is its bundle row.
DataSet dsBundle = PDKTableRelations.GenerateDeepBundleCopy("B100", dsCatalog);
foreach (DataTable dtTable in dsBundle.Tables)
{
    Console.WriteLine(dtTable.TableName + ": " + dtTable.Rows.Count + " rows");
}
Console.WriteLine("System: " + PDKTableRelations.GetSystemNameFromBundleRow(dsBundle.Tables[PDKTableRelations.BundlesTableName].Rows[0]));
