namespace GARDANIXUtility
{
    public static class GARDANIXDataUtility
    {
        /// <summary>The highest PWI that is shown; a PWI beyond it is shown as this.</summary>
        public const double MAX_DISPLAY_PWI = 999;

        /// <summary>The PWI, at most MAX_DISPLAY_PWI.</summary>
        public static double LimitTheMaxPWI(this double pwi)
        {
            return System.Math.Min(pwi, MAX_DISPLAY_PWI);
        }

        public static double LimitTheMaxPWI(this float pwi)
        {
            return LimitTheMaxPWI((double)pwi);
        }
    }
}
