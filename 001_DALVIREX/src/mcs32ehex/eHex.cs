namespace mcs32ehex
{
    /// <summary>
    /// A controller firmware file in the eHex format that the downloader reads.
    /// </summary>
    public class eHex
    {
        public class firmHistItem
        {
        }
    }
}
