/*
 * Holds three nested data classes with auto-properties only; none of them checks or fills its own
 * values.
 */
namespace S36A
{
    class ClassEBM
    {
        public ClassEBM()
        {

        }

        public class ColName
        {
            public int CNo { get; set; }

            public string CName { get; set; }

            public int CUse { get; set; }
        }

        /// <summary>
        /// Pairs two integer values with no check on their range.
        /// </summary>
        public class ColCopy
        {
            public int ColM { get; set; }

            public int ColT { get; set; }
        }

        public class MastKeyRow
        {
            public string Keys { get; set; }

            public int MRow { get; set; }
        }
    }
}
