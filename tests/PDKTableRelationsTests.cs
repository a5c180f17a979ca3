/*
 * Tests the PDK table helpers against a small in-memory catalog built by NewCatalog. They cover
 * table and column creation, named relations, deep copies of one release file or bundle, OS
 * cloning, system names, catalog base paths and primary keys. Most tests build a fresh catalog,
 * run one helper, then read rows back by relation or column and compare exact sequences, so row
 * order is part of what is checked. Positions such as Rows[1] rely on NewCatalog adding releases
 * R1, R2 and R3 before bundles B1 and B2.
 */
namespace Utilities.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Utilities.PDK;
    using Xunit;

    public class PDKTableRelationsTests
    {
        /// <summary>
        /// Bundle B1 holds R1.exe and R2.exe, bundle B2 holds R3.exe. Every release uses its own
        /// device and the shared device D0, and has one row for OS W10 in each related table. Each
        /// bundle has its own W11 OS rows and a system.
        /// </summary>
        private static DataSet NewCatalog()
        {
            DataSet ds = new DataSet();
            PDKTableRelations.AddDefaultComponentTablesToDataSet(ref ds);
            PDKTableRelations.AddDefaultBundleTablesToDataSet(ref ds);
            // D0 is added once, before any release, so it is the first ComponentInfo and PCIData
            // row; positional Rows.Add fills only the leading columns and leaves the rest DBNull.
            ds.Tables["ComponentInfo"].Rows.Add("D0", "0", "Shared device");
            ds.Tables["PCIData"].Rows.Add("D0", "P0");
            foreach (string[] pair in new[] { new[] { "B1", "R1" }, new[] { "B1", "R2" }, new[] { "B2", "R3" } })
            {
                string release = pair[1];
                ds.Tables["BundleContents"].Rows.Add(pair[0], release + ".exe");
                ds.Tables["ReleaseFileInfo"].Rows.Add(release + ".exe", release);
                // Each release lists its own device before D0, so reading a release's components
                // by relation yields DRn then D0, the order the later assertions expect.
                ds.Tables["ReleaseComponents"].Rows.Add(release, "D" + release);
                ds.Tables["ReleaseComponents"].Rows.Add(release, "D0");
                ds.Tables["ComponentInfo"].Rows.Add("D" + release, "0", "Device " + release);
                ds.Tables["PCIData"].Rows.Add("D" + release, "P" + release);
                ds.Tables["ReleaseDependencies"].Rows.Add(release, "PRE" + release);
                ds.Tables["ReleaseSystemDependencies"].Rows.Add(release, "BIOS" + release);
                ds.Tables["SubComponents"].Rows.Add(release, "D" + release, "Sub " + release);
                AddOSRows(ds, release, "W10");
                // Release-level ReleaseSystems rows fill only the first two columns; the full rows
                // with a model name belong to the bundles below.
                ds.Tables["ReleaseSystems"].Rows.Add(release, "BIOS" + release);
            }
            foreach (string bundle in new[] { "B1", "B2" })
            {
                ds.Tables["Bundles"].Rows.Add(bundle);
                AddOSRows(ds, bundle, "W11");
                // A bundle's system row carries the bundle ID in ReleaseID, which is how
                // GetSystemNameFromBundleRow finds "Model B1" for B1.
                ds.Tables["ReleaseSystems"].Rows.Add(bundle, "BIOS" + bundle, "BR", "1", "Brand", "Model " + bundle);
            }
            return ds;
        }

        /// <summary>
        /// Writes the same ReleaseID and OSCode into all three OS tables, so each OS entry has a
        /// matching language and service pack row; the ID may be a release or a bundle.
        /// </summary>
        private static void AddOSRows(DataSet ds, string releaseID, string osCode)
        {
            ds.Tables["ReleaseOSes"].Rows.Add(releaseID, osCode, "Vendor", "10", "0", "x64", "OS " + osCode);
            ds.Tables["ReleaseOSLanguages"].Rows.Add(releaseID, osCode, "EN", "English");
            ds.Tables["ReleaseServicePacks"].Rows.Add(releaseID, osCode, "SP1");
        }

        /// <summary>
        /// Reads one column as strings in row order; a DBNull cell becomes an empty string.
        /// </summary>
        private static string[] Column(DataTable dt, string columnName)
        {
            return dt.Rows.Cast<DataRow>().Select(dr => dr[columnName].ToString()).ToArray();
        }

        private static string[] ColumnNames(DataTable dt)
        {
            return dt.Columns.Cast<DataColumn>().Select(dc => dc.ColumnName).ToArray();
        }

        /// <summary>
        /// Together the four calls create the 15 tables the first test counts.
        /// </summary>
        private static void AddAllDefaultTables(ref DataSet ds)
        {
            PDKTableRelations.AddDefaultComponentTablesToDataSet(ref ds);
            PDKTableRelations.AddDefaultBundleTablesToDataSet(ref ds);
            PDKTableRelations.AddDefaultInvColTableToDataSet(ref ds);
            PDKTableRelations.AddReservedNodeTabletoDataSet(ref ds);
        }

        [Fact]
        public void DefaultTablesGetTheirColumnsAndKeepExtraOnes()
        {
            DataSet ds = new DataSet();
            AddAllDefaultTables(ref ds);

            Assert.Equal(15, ds.Tables.Count);
            Assert.Equal(21, ds.Tables["ReleaseFileInfo"].Columns.Count);
            Assert.Equal(10, ds.Tables["Bundles"].Columns.Count);
            Assert.Equal(new[] { "BundleID", "FileName" }, ColumnNames(ds.Tables["BundleContents"]));
            Assert.Equal(PDKTableRelations.strArrReleaseOSesColumnNames, ColumnNames(ds.Tables["ReleaseOSes"]));
            Assert.Equal(new[] { "DeviceGenID", "PCIDeviceID", "PCIVendorID", "PCISubsystemID", "PCISubsystemVendorID" }, ColumnNames(ds.Tables["PCIData"]));
            Assert.Equal(new[] { "ReleaseID", "MD5Hash", "Path", "DateTime", "ReleaseDate", "VendorVersion", "TorritixVersion", "OSCode" }, ColumnNames(ds.Tables["InventoryCollector"]));
            Assert.Equal(PDKTableRelations.strArrReservedNodeColumnNames, ColumnNames(ds.Tables["ReservedNode"]));

            foreach (string name in new[] { "ReleaseOSes", "InventoryCollector", "ReservedNode", "Bundles" })
            {
                ds.Tables[name].Columns.Add("Extra");
            }
            // The second pass must add no tables and no duplicate default columns, and must keep
            // each Extra column after the defaults: InventoryCollector grows from 8 to 9 columns,
            // Bundles from 10 to 11.
            AddAllDefaultTables(ref ds);

            Assert.Equal(15, ds.Tables.Count);
            Assert.Equal(PDKTableRelations.strArrReleaseOSesColumnNames.Append("Extra"), ColumnNames(ds.Tables["ReleaseOSes"]));
            Assert.Equal(9, ds.Tables["InventoryCollector"].Columns.Count);
            Assert.Equal(3, ds.Tables["ReservedNode"].Columns.Count);
            Assert.Equal(11, ds.Tables["Bundles"].Columns.Count);
        }

        [Fact]
        public void RelatePDKDataTablesLinksAReleaseFileToItsPCIData()
        {
            DataSet ds = NewCatalog();
            PDKTableRelations.RelatePDKDataTables(PDKTableRelations.FileInfoTableName, ref ds);
            // Relating twice still leaves 10 relations, so existing relations are not added again;
            // each relation is named after its child table.
            PDKTableRelations.RelatePDKDataTables(PDKTableRelations.FileInfoTableName, ref ds);

            Assert.Equal(10, ds.Relations.Count);
            Assert.All(ds.Relations.Cast<DataRelation>(), dr => Assert.Equal(dr.ChildTable.TableName, dr.RelationName));
            // Row 1 is R2.exe; its components are DR2 then D0, whose PCIData rows give PR2 then
            // P0.
            DataRow file = ds.Tables["ReleaseFileInfo"].Rows[1];
            IEnumerable<string> pciDevices = file.GetChildRows("ReleaseComponents")
                .SelectMany(dr => dr.GetChildRows("ComponentInfo"))
                .SelectMany(dr => dr.GetChildRows("PCIData"))
                .Select(dr => dr["PCIDeviceID"].ToString());
            Assert.Equal(new[] { "PR2", "P0" }, pciDevices);
            // Row 1 of ReleaseOSes is R2's W10 row, and its service pack children come only from
            // R2, though R1 and R3 share W10.
            DataRow os = ds.Tables["ReleaseOSes"].Rows[1];
            Assert.Equal(new[] { "R2" }, os.GetChildRows("ReleaseServicePacks").Select(dr => dr["ReleaseID"].ToString()));

            DataSet other = NewCatalog();
            // A start table the DataSet lacks yields no relations at all.
            PDKTableRelations.RelatePDKDataTables("Missing", ref other);
            Assert.Empty(other.Relations);
        }

        [Fact]
        public void BundlesRelateToTheirFilesAndFileInfo()
        {
            DataSet ds = NewCatalog();
            PDKTableRelations.RelateBundlesToContents(ref ds, "Bundles", "BundleContents");
            PDKTableRelations.RelateBundleFilesToComponentInfo(ref ds, "BundleContents", "ReleaseFileInfo");

            // Bundle B1 reaches R1.exe and R2.exe through BundleContents, then each file's
            // ReleaseFileInfo row, giving R1 then R2; B2's R3 is not reached.
            DataRow bundle = ds.Tables["Bundles"].Rows[0];
            IEnumerable<string> releases = bundle.GetChildRows(PDKTableRelations.BundleContentsRelationName)
                .SelectMany(dr => dr.GetChildRows(PDKTableRelations.FileInfoRelationName))
                .Select(dr => dr["ReleaseID"].ToString());
            Assert.Equal(new[] { "R1", "R2" }, releases);
        }

        [Fact]
        public void DeepComponentCopyHoldsOnlyThatFilesRows()
        {
            DataSet copy = PDKTableRelations.GenerateDeepComponentCopy("R2.exe", NewCatalog());

            // Every table with a ReleaseID column holds only R2, so the bundle-keyed W11 and
            // system rows are left out of the component copy.
            Assert.Equal(11, copy.Tables.Count);
            foreach (DataTable dt in copy.Tables.Cast<DataTable>().Where(dt => dt.Columns.Contains("ReleaseID")))
            {
                Assert.Equal(new[] { "R2" }, Column(dt, "ReleaseID").Distinct());
            }
            // The shared device D0 comes along because R2 references it, after R2's own device.
            Assert.Equal(new[] { "DR2", "D0" }, Column(copy.Tables["ComponentInfo"], "DeviceGenID"));
            Assert.Equal(new[] { "PR2", "P0" }, Column(copy.Tables["PCIData"], "PCIDeviceID"));
        }

        [Fact]
        public void CloneOSReferenceCopiesOneOSCodeUnderTheNewReleaseID()
        {
            DataSet source = NewCatalog();
            // R1 now has both W10 and W11 rows in each OS table, so the clone must pick only W11.
            AddOSRows(source, "R1", "W11");
            DataSet target = new DataSet();

            DataSet sameIDTarget = new DataSet();

            // Both targets start with no tables, so the clone must create the three OS tables; the
            // second call keeps the source's release ID.
            PDKTableRelations.CloneOSReference("R9", target, "R1", source, "W11");
            PDKTableRelations.CloneOSReference("R1", sameIDTarget, "R1", source, "W11");

            foreach (string name in new[] { "ReleaseOSes", "ReleaseOSLanguages", "ReleaseServicePacks" })
            {
                DataRow row = Assert.Single(target.Tables[name].Rows.Cast<DataRow>());
                Assert.Equal("R9", row["ReleaseID"]);
                Assert.Equal("W11", row["OSCode"]);
                Assert.Equal("W11", Assert.Single(sameIDTarget.Tables[name].Rows.Cast<DataRow>())["OSCode"]);
                // The source still holds two R1 rows per table, so cloning writes renamed copies
                // and leaves the source rows alone.
                Assert.Equal(2, source.Tables[name].Select("ReleaseID='R1'").Length);
            }
        }

        [Fact]
        public void SystemNameComesFromTheBundlesReleaseSystemsRow()
        {
            DataSet ds = NewCatalog();

            Assert.Equal("Model B2", PDKTableRelations.GetSystemNameFromBundleRow(ds.Tables["Bundles"].Rows[1]));
            // B3 has no ReleaseSystems row, and the lookup gives an empty string; Rows.Add returns
            // the new row it passes in.
            Assert.Equal(string.Empty, PDKTableRelations.GetSystemNameFromBundleRow(ds.Tables["Bundles"].Rows.Add("B3")));
        }

        [Fact]
        public void DeepBundleCopyHoldsTheBundleItsFilesAndNoRowTwice()
        {
            DataSet ds = NewCatalog();
            DataSet copy = PDKTableRelations.GenerateDeepBundleCopy("B1", ds);

            Assert.Equal(new[] { "B1" }, Column(copy.Tables["Bundles"], "BundleID"));
            Assert.Equal(new[] { "R1.exe", "R2.exe" }, Column(copy.Tables["BundleContents"], "FileName"));
            foreach (string name in new[] { "ReleaseFileInfo", "ReleaseDependencies", "ReleaseSystemDependencies", "SubComponents" })
            {
                Assert.Equal(new[] { "R1", "R2" }, Column(copy.Tables[name], "ReleaseID"));
            }
            // R1 and R2 each have two component rows, DRn and D0, so each ReleaseID appears twice.
            Assert.Equal(new[] { "R1", "R1", "R2", "R2" }, Column(copy.Tables["ReleaseComponents"], "ReleaseID"));
            foreach (string name in new[] { "ReleaseSystems", "ReleaseOSes", "ReleaseOSLanguages", "ReleaseServicePacks" })
            {
                // OS and system tables list the releases' rows first and the bundle's own B1 row
                // last.
                Assert.Equal(new[] { "R1", "R2", "B1" }, Column(copy.Tables[name], "ReleaseID"));
            }
            // D0 is referenced by both R1 and R2 but appears once, after DR1, so no row is copied
            // twice.
            Assert.Equal(new[] { "DR1", "D0", "DR2" }, Column(copy.Tables["ComponentInfo"], "DeviceGenID"));
            Assert.Equal(new[] { "PR1", "P0", "PR2" }, Column(copy.Tables["PCIData"], "PCIDeviceID"));
            Assert.Equal("Model B1", PDKTableRelations.GetSystemNameFromBundleRow(copy.Tables["Bundles"].Rows[0]));

            // An unknown bundle ID gives null, not an empty DataSet.
            Assert.Null(PDKTableRelations.GenerateDeepBundleCopy("B9", ds));
        }

        [Fact]
        public void CatalogInfoGivesEachFileTheRepositoryBasePath()
        {
            DataSet ds = NewCatalog();
            // With full path /repo/cat/Catalog.xml and base location files, FileName becomes
            // Catalog.xml, DirtyFlag starts at "0", and each of the three file rows gets
            // /repo/cat/files, the catalog's folder combined with the base location.
            PDKTableRelations.AddCatalogInfoToDataSet("Catalog", "/repo/cat/Catalog.xml", null, null, "C1", "files", "2026-12-13", "Drivers", ref ds);

            DataRow info = ds.Tables["CatalogInfo"].Rows[0];
            Assert.Equal("Catalog.xml", info["FileName"]);
            Assert.Equal("0", info["DirtyFlag"]);
            Assert.Equal(new[] { "/repo/cat/files", "/repo/cat/files", "/repo/cat/files" }, Column(ds.Tables["ReleaseFileInfo"], "BaseLocation"));

            ds = NewCatalog();
            // With an empty full path, FileName stays DBNull and every file row gets the bare base
            // location.
            PDKTableRelations.AddCatalogInfoToDataSet("Catalog", "", null, null, "C1", "files", "2026-12-13", "Drivers", ref ds);

            Assert.Equal(DBNull.Value, ds.Tables["CatalogInfo"].Rows[0]["FileName"]);
            Assert.Equal(new[] { "files", "files", "files" }, Column(ds.Tables["ReleaseFileInfo"], "BaseLocation"));
        }

        [Fact]
        public void DefaultPrimaryKeysDropExactRepeatsAndSetEachKey()
        {
            DataSet ds = new DataSet();
            AddAllDefaultTables(ref ds);
            DataTable servicePacks = ds.Tables["ReleaseServicePacks"];
            // The fifth row repeats the first exactly; every other pair differs in at least one
            // value.
            foreach (string[] row in new[] { new[] { "R10", "W10", "SP1" }, new[] { "R10", "W10", "SP2" }, new[] { "R10", "W11", "SP1" }, new[] { "B1", "W10", "SP1" }, new[] { "R10", "W10", "SP1" } })
            {
                servicePacks.Rows.Add(row);
            }
            DataTable systems = ds.Tables["ReleaseSystems"];
            systems.Rows.Add("R10", "BIOS1", "BR", "1", "Brand", "Model A");
            systems.Rows.Add("R10", "BIOS2", "BR", "1", "Brand", "Model A");
            systems.Rows.Add("R10", "BIOS1", "BR", "1", "Brand", "Model A");

            PDKTableRelations.AddDefaultPrimaryKeysToDataSet(ref ds);

            // The exact repeat R10W10SP1 is kept once, in the later copy's place at the end; in
            // systems the repeated BIOS1 likewise ends up after BIOS2.
            Assert.Equal(new[] { "R10W10SP2", "R10W11SP1", "B1W10SP1", "R10W10SP1" },
                servicePacks.Rows.Cast<DataRow>().Select(dr => string.Concat(dr.ItemArray)));
            Assert.Equal(new[] { "BIOS2", "BIOS1" }, Column(systems, "BIOSID"));
            // ReleaseServicePacks gets no primary key, while each table in the map below gets
            // exactly the listed key columns, in that order.
            Assert.Empty(servicePacks.PrimaryKey);
            Dictionary<string, string[]> keys = new Dictionary<string, string[]>
            {
                { "ComponentInfo", PDKTableRelations.strArrComponentInfoPrimaryKeyColumnNames },
                { "Bundles", new[] { "BundleID" } },
                { "InventoryCollector", new[] { "OSCode" } },
                { "ReleaseSystems", PDKTableRelations.strArrReleaseSystemsPrimaryKeyColumnNames },
                { "ReleaseFileInfo", new[] { "FileName" } },
                { "ReleaseOSes", PDKTableRelations.strArrReleaseOSesPrimaryKeyColumnNames },
                { "BundleContents", new[] { "BundleID", "FileName" } },
            };
            foreach (KeyValuePair<string, string[]> key in keys)
            {
                Assert.Equal(key.Value, ds.Tables[key.Key].PrimaryKey.Select(dc => dc.ColumnName));
            }

            PDKTableRelations.RemoveAllPrimaryKeys(ref ds);
            Assert.All(ds.Tables.Cast<DataTable>(), dt => Assert.Empty(dt.PrimaryKey));

            DataSet clash = new DataSet();
            AddAllDefaultTables(ref clash);
            // These rows differ only in a value outside the ReleaseOSes key, so both survive
            // repeat removal and the key clash makes setting the key throw ArgumentException.
            clash.Tables["ReleaseOSes"].Rows.Add("R1", "W10", "Vendor", "10", "0", "x64", "OS");
            clash.Tables["ReleaseOSes"].Rows.Add("R1", "W10", "Vendor", "10", "1", "x64", "OS");
            Assert.Throws<ArgumentException>(() => PDKTableRelations.AddDefaultPrimaryKeysToDataSet(ref clash));
        }
    }
}
