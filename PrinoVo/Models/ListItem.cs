using Xamarin.Forms;

namespace PrinoVo.Models
{
    /// <summary>
    /// One row of a settings list: a caption, a text under it and the command a tap runs. In the
    /// displayed data list the text is "1" for a switched-on panel.
    /// </summary>
    public class ListItem
    {
        public string Caption { get; set; }
        public string Text { get; set; }
        public Command OnClicked { get; set; }

        public bool IsChecked => Text == "1";

        public ListItem(string caption, string text, Command onClicked)
        {
            Caption = caption;
            Text = text;
            OnClicked = onClicked;
        }
    }
}
