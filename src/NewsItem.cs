namespace Metin2Patcher
{
    /// <summary>
    /// One entry of the server's news list. Date stays text; the views parse it when they show it.
    /// </summary>
    public class NewsItem
    {
        public string Title { get; set; }
        public string Date { get; set; }
        public string Content { get; set; }
        public string Type { get; set; }
    }
}
