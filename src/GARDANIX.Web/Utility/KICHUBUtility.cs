namespace GARDANIX.Web.Utility
{
    public static class KICHUBUtility
    {
        private static readonly global::GARDANIXErrorManager.KICHUBError errorManager = new GARDANIXErrorManager.KICHUBError();

        public static global::GARDANIXErrorManager.KICHUBError GARDANIXErrorManager { get { return errorManager; } }
    }
}
