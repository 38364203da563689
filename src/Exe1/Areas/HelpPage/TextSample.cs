namespace Exe1.Areas.HelpPage
{
    /// <summary>
    /// A sample shown as plain text on the help pages.
    /// </summary>
    public class TextSample
    {
        public TextSample(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }
}
