namespace Briveren.Web
{
    public static class MoneyExtensions
    {
        /// <summary>
        /// Money is stored as a long in units of 1/10000. For example, 12.5 becomes 125000.
        /// </summary>
        public const double BZINGMONEYMULTIPLIER = 10000;
        public static double ToDoubleMoney(this long briverenMoneyValue)
        {
            return briverenMoneyValue / BZINGMONEYMULTIPLIER; //$CodeCoverage$
        }

        public static long ToBriverenMoney(this double doubleMoneyValue)
        {
            // The product is rounded to the nearest unit of 1/10000 before the cast.
            return (long)System.Math.Round(doubleMoneyValue * BZINGMONEYMULTIPLIER, System.MidpointRounding.AwayFromZero); //$CodeCoverage$
        }
    }
}
