// Stand-in for the DevExpress reporting library (not served here): fonts, with registered TrueType files served to the PDF writer.
using PdfSharpCore.Fonts;
using SixLabors.Fonts;

namespace DevExpress.Drawing
{
    public class DXFont
    {
        public DXFont(string familyName, float size)
        {
            Name = familyName;
            Size = size;
        }

        public string Name { get; }

        // In points.
        public float Size { get; }
    }

    public class DXFontRepository
    {
        public static DXFontRepository Instance { get; } = new DXFontRepository();

        private readonly Dictionary<string, byte[]> _fonts = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        private string _lastAdded;

        // The family name is read from the file; adding the same family again replaces it.
        public void AddFont(byte[] fontData)
        {
            var family = new FontCollection().Add(new MemoryStream(fontData)).Name;
            lock (_fonts)
            {
                _fonts[family] = fontData;
                _lastAdded = family;
            }
        }

        // A family that was not added falls back to the last added font, or to the system fonts when none was added.
        internal sealed class Resolver : IFontResolver
        {
            private const string Prefix = "dx:";
            private readonly IFontResolver _system = GlobalFontSettings.FontResolver;

            public string DefaultFontName => _system.DefaultFontName;

            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                lock (Instance._fonts)
                {
                    if (Instance._fonts.ContainsKey(familyName))
                        return new FontResolverInfo(Prefix + familyName);
                    if (Instance._lastAdded != null)
                        return new FontResolverInfo(Prefix + Instance._lastAdded);
                }
                return _system.ResolveTypeface(familyName, isBold, isItalic);
            }

            public byte[] GetFont(string faceName)
            {
                if (!faceName.StartsWith(Prefix))
                    return _system.GetFont(faceName);
                lock (Instance._fonts)
                    return Instance._fonts[faceName.Substring(Prefix.Length)];
            }
        }
    }
}
