// Stand-in for MetroFramework.Fonts.FontResolver: resolves a font family by name, falling back to the system default.
using System.Drawing;

namespace MetroFramework.Fonts
{
    public class FontResolver
    {
        public Font ResolveFont(string familyName, float emSize, FontStyle fontStyle, GraphicsUnit unit)
        {
            return new Font(familyName, emSize, fontStyle, unit);
        }
    }
}
