namespace TT
{
    /// <summary>
    /// Represents a recent file to list in the recent list of a Windows application
    /// </summary>
    public class RecentFile
    {
        /// <summary>
        /// Gets or sets the content as it will appear in the list
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Gets or sets a descriptive value of what happens when the recent item is opened
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the file name to launch
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Parameterless constructor leaves all three properties null.
        /// </summary>
        public RecentFile()
        {
        }

        /// <summary>
        /// Values are stored as given, with no checks for null or empty.
        /// </summary>
        public RecentFile(string content, string description, string fileName)
        {
            Content = content;
            Description = description;
            FileName = fileName;
        }
    }
}
