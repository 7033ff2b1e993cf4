namespace Setup
{
    public static class Helper
    {
        /// <summary>
        /// The browsers whose extension entry a FileWatcher can watch.
        /// </summary>
        public enum BrowserApplication
        {
            Chrome,
            Edge,
            Firefox
        }
    }
}
