namespace IxneVia.BL.Interfaces.Service
{
    /// <summary>
    /// The skin built into the product, in use when no other skin is.
    /// </summary>
    public static class OwDefaultSkinAppData
    {
        private static readonly LocalSkinData s_DefaultSkinApp = new LocalSkinData { UID = "IxneviaDefaultSkin", AppType = AppType.Skin };

        public static LocalSkinData DefaultSkinApp
        {
            get { return s_DefaultSkinApp; }
        }
    }
}
