namespace Support
{
    internal partial class PasswordKey
    {
        private int seed;

        public PasswordKey(int seed)
        {
            this.seed = seed;
        }

        /// <summary>
        /// The next number from 0 to maxValue - 1; the same seed gives the same sequence.
        /// </summary>
        public int Next(int maxValue)
        {
            seed = (int)((seed * 1103515245L + 12345L) & 0x7FFFFFFF);
            return (seed >> 8) % maxValue;
        }
    }
}
