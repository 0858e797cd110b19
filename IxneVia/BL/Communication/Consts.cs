namespace IxneVia.BL.Communication
{
    public static class Consts
    {
        /// <summary>
        /// The pipe the dock serves and the store connects to.
        /// </summary>
        public const string k_IxneviaPipeName = "IxneviaStorePipe";

        /// <summary>
        /// The dock's welcome text, sent once the store's connection is accepted.
        /// </summary>
        public const string k_StoreConnected = "StoreConnected";
    }
}
