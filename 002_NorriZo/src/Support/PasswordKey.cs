namespace Support
{
    internal partial class PasswordKey
    {
        private int seed;

        public PasswordKey(int seed)
        {
            this.seed = seed;
        }
    }
}
