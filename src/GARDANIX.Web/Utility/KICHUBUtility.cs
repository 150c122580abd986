namespace GARDANIX.Web.Utility
{
    public static class KICHUBUtility
    {
        private static readonly global::GARDANIXErrorManager.KICHUBError errorManager = new GARDANIXErrorManager.KICHUBError();

        public static global::GARDANIXErrorManager.KICHUBError GARDANIXErrorManager { get { return errorManager; } }

        /// <summary>The number of pages of total records, pageSize a page.</summary>
        public static int CalculateTotalPage(int total, int pageSize = 50)
        {
            return (int)(((long)total + pageSize - 1) / pageSize);
        }

        /// <summary>The requested page (from 1), kept within the pages there are.</summary>
        public static int CalculatePageIndex(int pageIndex, int totalPage)
        {
            return System.Math.Max(1, System.Math.Min(pageIndex, totalPage));
        }

        public static object CreatePagination(int pageIndex, int totalPage, int countInPage, int total)
        {
            return new { pageIndex, totalPage, countInPage, total };
        }
    }
}
