namespace CoreLibrary.Orm
{
    /// <summary>
    /// The ORM site's address: the OrmSiteUrl setting, or the real site when it is not set.
    /// </summary>
    public static class OrmSite
    {
        public const string DefaultUrl = "https://claims.iag.co.nz";

        public static string Url
        {
            get
            {
                // With no config loaded, or an empty setting, the default is used. A trailing '/'
                // is trimmed because every caller appends a path that starts with '/'.
                var url = GlobalInst.Config == null ? "" : GlobalInst.Config.ReadSetting("OrmSiteUrl");
                return (url == "" ? DefaultUrl : url).TrimEnd('/');
            }
        }
    }
}
