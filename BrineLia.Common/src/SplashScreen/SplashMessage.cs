namespace BrineLia.Common.SplashScreen
{
    /// <summary>
    /// One text on the splash window, keyed by Id. With a TimeSpan (milliseconds) the message
    /// hides itself after that time; with null it stays until HideMessage is called with its Id.
    /// </summary>
    public class SplashMessage
    {
        public SplashMessage(string id, string text, int? timeSpan)
        {
            Id = id;
            Text = text;
            TimeSpan = timeSpan;
        }

        public string Id { get; private set; }
        public string Text { get; private set; }
        public int? TimeSpan { get; private set; }
    }
}
