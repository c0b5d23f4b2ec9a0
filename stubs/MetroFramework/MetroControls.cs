// Stand-in for MetroFramework.Controls (MetroButton, MetroTextBox, MetroLabel, ... MetroGrid): WinForms controls with Metro's extra properties.
using System.Drawing;
using System.Windows.Forms;

namespace MetroFramework.Controls
{
    public class MetroButton : Button
    {
        public bool UseSelectable { get; set; } = true;
        public bool UseCustomBackColor { get; set; }
    }

    public class MetroLabel : Label
    {
        public MetroLabelWeight FontWeight { get; set; } = MetroLabelWeight.Light;
    }

    public class MetroTextBox : TextBox
    {
        private MetroTextBoxSize _fontSize = MetroTextBoxSize.Small;

        public MetroTextBox()
        {
            CustomButton = new MetroTextButton();
        }

        /// <summary>The optional button Metro shows at the right edge of the text box.</summary>
        public MetroTextButton CustomButton { get; }

        public MetroTextBoxSize FontSize
        {
            get { return _fontSize; }
            set
            {
                _fontSize = value;
                Font = new Font(Font.FontFamily, value == MetroTextBoxSize.Medium ? 14f : 12f, Font.Style, GraphicsUnit.Pixel);
            }
        }

        public bool UseSelectable { get; set; } = true;
        /// <summary>
        /// These watermark settings are only stored. MetroFramework's text box draws a prompt with
        /// them, while this box shows no watermark.
        /// </summary>
        public Color WaterMarkColor { get; set; }
        public Font WaterMarkFont { get; set; }

        public class MetroTextButton : Button
        {
            public MetroColorStyle Style { get; set; }
            public MetroThemeStyle Theme { get; set; }
            public bool UseSelectable { get; set; } = true;
        }
    }

    public class MetroCheckBox : CheckBox
    {
        public MetroCheckBoxSize FontSize { get; set; }
        public bool UseSelectable { get; set; } = true;
    }

    public class MetroRadioButton : RadioButton
    {
        public MetroCheckBoxSize FontSize { get; set; }
        public bool UseSelectable { get; set; } = true;
    }

    public class MetroComboBox : ComboBox
    {
        public MetroComboBox()
        {
            // Metro combo boxes pick from their list only
            DropDownStyle = ComboBoxStyle.DropDownList;
        }

        public bool UseSelectable { get; set; } = true;
    }

    /// <summary>
    /// The scrollbar settings are kept but change nothing. MetroFramework's panel applies them to
    /// its own scroll bars, while this one shows the standard WinForms bars.
    /// </summary>
    public class MetroPanel : Panel
    {
        public bool HorizontalScrollbarBarColor { get; set; } = true;
        public bool HorizontalScrollbarHighlightOnWheel { get; set; }
        public int HorizontalScrollbarSize { get; set; } = 10;
        public bool VerticalScrollbarBarColor { get; set; } = true;
        public bool VerticalScrollbarHighlightOnWheel { get; set; }
        public int VerticalScrollbarSize { get; set; } = 10;
    }

    public class MetroTabControl : TabControl
    {
        public MetroTabControlWeight FontWeight { get; set; } = MetroTabControlWeight.Light;
        public bool UseSelectable { get; set; } = true;
    }

    public class MetroTabPage : TabPage
    {
        public bool HorizontalScrollbarBarColor { get; set; } = true;
        public bool HorizontalScrollbarHighlightOnWheel { get; set; }
        public int HorizontalScrollbarSize { get; set; } = 10;
        public bool VerticalScrollbarBarColor { get; set; } = true;
        public bool VerticalScrollbarHighlightOnWheel { get; set; }
        public int VerticalScrollbarSize { get; set; } = 10;
    }

    public class MetroGrid : DataGridView
    {
    }
}
