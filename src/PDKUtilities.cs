namespace Utilities.PDK
{
    using System.Data;
    using System.IO;

    public static class PDKUtilities
    {
        /// <summary>
        /// The catalog's BaseLocation is taken relative to the folder of the catalog file, so
        /// "files" for "/repo/cat/Catalog.xml" gives "/repo/cat/files". A rooted BaseLocation stands
        /// as it is, and without a FullPath the BaseLocation alone is returned.
        /// </summary>
        public static string CalculateRepositoryFilesBasePath(DataSet dsData)
        {
            DataRow drCatalogInfo = dsData.Tables[PDKTableRelations.CatalogInfoTableName].Rows[0];
            string strBaseLocation = drCatalogInfo["BaseLocation"].ToString();
            string strFullPath = drCatalogInfo["FullPath"].ToString();
            if (string.IsNullOrEmpty(strFullPath)) return strBaseLocation;
            return Path.Combine(Path.GetDirectoryName(strFullPath), strBaseLocation);
        }
    }
}
