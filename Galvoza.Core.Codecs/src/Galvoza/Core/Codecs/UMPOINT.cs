namespace Galvoza.Core.Codecs
{
    /// <summary>
    /// A mutable value type, so assigning one makes an independent copy.
    /// </summary>
    public struct UMPOINT
    {
        public int x;
        public int y;

        public UMPOINT(int x, int y)
        {
            this.x=x;
            this.y=y;
        }
    }
}
