namespace Deodexer
{
    /// <summary>
    /// One row of the log list; Date and Description feed the Time and Description columns.
    /// </summary>
    public class LogListViewItem
    {
        public string Date { get; set; }

        public string Description { get; set; }
    }
}
