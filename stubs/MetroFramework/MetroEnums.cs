// Stand-in for MetroFramework's style enums (MetroColorStyle, MetroThemeStyle, control sizes and weights).
namespace MetroFramework
{
    public enum MetroColorStyle { Default, Blue }

    public enum MetroThemeStyle { Default, Light }

    public enum MetroTextBoxSize { Small, Medium }

    public enum MetroCheckBoxSize { Small, Medium }

    public enum MetroLabelWeight { Light, Regular }

    public enum MetroTabControlWeight { Light, Regular }
}
