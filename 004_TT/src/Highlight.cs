/*
 * Holds a piece of highlight content with an optional URL; it counts as a link only when the URL
 * is non-empty.
 */
namespace TT
{
    public class Highlight
    {
        public string Content { get; set; }
        public string URL { get; set; }

        public bool isEdit { get; set; }

        public bool IsLink { get { return !string.IsNullOrEmpty(URL); } }
        public bool IsNotLink { get { return !IsLink; } }


        public Highlight(string content, string url)
        {
            Content = content;
            URL = url;
            isEdit = false;
        }
    }
}
