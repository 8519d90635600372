/*
 * Builds a white RGBA glyph atlas for the Basic Latin range with stb_truetype, and keeps each
 * character's metrics together with its atlas region. The constructor works in three passes: it
 * lays out glyph cells left to right with a margin, wrapping rows once x passes a roughly square
 * width; it renders each glyph into a one-byte coverage buffer and records its metrics; then it
 * converts the buffer to RGBA, creates the texture and sets each character's texture coordinates.
 * GetChar indexes entries by code point minus 32, which matches only when the range begins at 32.
 */
using System.Collections.Generic;
using System.Numerics;
using StbTrueTypeSharp;

namespace DorraVel.Renderer;

public class Font
{
    /// <summary>
    /// Pixels left around every glyph cell and around the atlas edges.
    /// </summary>
    private const int CHARACTER_MARGIN = 30;

    private class CharData
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public int GlyphIndex;
    }

    private Texture atlas;
    private List<CharInfo> charsInfo = new List<CharInfo>();

    public Font(FontData fontData)
    {
        CharacterRange range = Charset.GetCharacterRange(Charset.Location.BasicLatin);
        // Aims for rows of about sqrt(n) glyphs: with 100 glyphs and a font size of 20, 10 × (20 +
        // 30) + 1 gives 501 pixels.
        int maxWidth = (int)(System.MathF.Sqrt(range.GetNumberOfGlyphs()) * (fontData.FontSize + CHARACTER_MARGIN) + 1.0f);

        int x = CHARACTER_MARGIN;
        int y = CHARACTER_MARGIN;
        int atlasWidth = 0;
        // The atlas starts one row tall (margin, line height, margin) and grows by one row at each
        // wrap.
        int atlasHeight = CHARACTER_MARGIN + fontData.LineHeight + CHARACTER_MARGIN;

        List<CharData> charData = new List<CharData>();

        for (int i = range.Start; i <= range.End; i++)
        {
            CharInfo metrics = GetCharacterMetrics(fontData, i);

            CharData character = new CharData();
            character.X = x;
            character.Y = y;
            character.Width = metrics.Width;
            character.Height = metrics.Height;
            character.GlyphIndex = i;
            charData.Add(character);

            // Tracks the right edge of the widest row, including its trailing margin.
            int width = x + metrics.Width + CHARACTER_MARGIN;
            atlasWidth = System.Math.Max(width, atlasWidth);

            x += metrics.Width + CHARACTER_MARGIN;
            // The wrap happens after placing, so the glyph that crosses maxWidth stays on its row
            // and the atlas may be wider than maxWidth.
            if (x > maxWidth)
            {
                x = CHARACTER_MARGIN;
                y += fontData.LineHeight + CHARACTER_MARGIN;
                atlasHeight += fontData.LineHeight + CHARACTER_MARGIN;
            }
        }

        // Rounds the width up to a multiple of 4, so 501 becomes 504.
        atlasWidth = (atlasWidth + 3) & ~3;

        byte[] buffer = new byte[atlasWidth * atlasHeight];

        for (int i = 0; i < charData.Count; i++)
        {
            CharData character = charData[i];
            // Each glyph is rendered again here, and the info from this call (not from the layout
            // pass) is stored. One entry is added per code point even when there is no bitmap,
            // which keeps charsInfo aligned with charData.
            byte[] data = GetCharacterBitmap(fontData, character.GlyphIndex, out CharInfo info);
            if (data != null)
                WriteSubImageMonocromatic(buffer, atlasWidth, atlasHeight, data, info.Width, info.Height, character.X,
                    character.Y);

            charsInfo.Add(info);
        }

        ImageData imageData;
        imageData.Data = ToRGBABuffer(buffer);
        imageData.Width = (uint)atlasWidth;
        imageData.Height = (uint)atlasHeight;
        imageData.ImageFormat = ImageFormat.RGBA;

        // The texture is created before the coordinates are computed, because they divide by the
        // atlas width and height.
        atlas = new Texture(imageData, TextureSampling.Smooth());

        for (int i = 0; i < charData.Count; i++)
        {
            CharData character = charData[i];
            CharInfo info = charsInfo[i];

            // Pixel positions become 0..1 coordinates: a glyph at x 30 in a 504-wide atlas starts
            // at u ≈ 0.06.
            Vector2 min = new Vector2(character.X / (float)atlas.Width, character.Y / (float)atlas.Height);
            Vector2 max = new Vector2((character.X + character.Width) / (float)atlas.Width,
                (character.Y + character.Height) / (float)atlas.Height);
            SubTexture subTexture = new SubTexture(atlas, min, max);

            info.Subtexture = subTexture;
            charsInfo[i] = info;
        }
    }

    public Texture GetAtlas()
    {
        return atlas;
    }

    /// <summary>
    /// Code points outside 32–127 are not in the atlas; like glyphs the font lacks, they get zero
    /// size and advance.
    /// </summary>
    public CharInfo GetChar(int unicode)
    {
        if (unicode < 32 || unicode - 32 >= charsInfo.Count)
            return new CharInfo { Subtexture = new SubTexture(atlas, Vector2.Zero, Vector2.Zero) };
        return charsInfo[unicode - 32];
    }

    public float TextWidth(string text)
    {
        // Sums advances only, with no kerning and no bearings: advances of 10 and 12 give 22.
        float width = 0.0f;
        for (int i = 0; i < text.Length; i++)
        {
            CharInfo info = GetChar(text[i]);
            width += info.Advance;
        }

        return width;
    }

    private unsafe CharInfo GetCharacterMetrics(FontData fontData, int c)
    {
        CharInfo characterInfo = default;
        // Glyph index 0 means the font has no glyph for c, so all metrics stay zero.
        int glyph = StbTrueType.stbtt_FindGlyphIndex(fontData.Info, c);

        if (glyph == 0)
        {
            characterInfo.Width = 0;
            characterInfo.Height = 0;
            characterInfo.BearingX = 0;
            characterInfo.BearingY = 0;
            characterInfo.Advance = 0;
            return characterInfo;
        }

        int advanceWidth = 0, leftSideBearing = 0;
        StbTrueType.stbtt_GetGlyphHMetrics(fontData.Info, glyph, &advanceWidth, &leftSideBearing);
        // Scales font units to pixels and rounds to the nearest integer: 1229 × 0.02 = 24.58 gives
        // 25.
        advanceWidth = (int)(advanceWidth * fontData.Scale + 0.5f);

        characterInfo.Advance = advanceWidth;

        int x0, y0, x1, y1;
        // The box is in pixels relative to the glyph origin with y pointing down, so y0 is usually
        // negative for glyphs above the baseline.
        StbTrueType.stbtt_GetGlyphBitmapBox(fontData.Info, glyph, fontData.Scale, fontData.Scale, &x0, &y0, &x1, &y1);
        characterInfo.BearingX = x0;
        characterInfo.BearingY = y0;
        characterInfo.Width = System.Math.Abs(x1 - x0);
        characterInfo.Height = System.Math.Abs(y1 - y0);

        return characterInfo;
    }

    private unsafe byte[] GetCharacterBitmap(FontData fontData, int c, out CharInfo charInfo)
    {
        int glyph = StbTrueType.stbtt_FindGlyphIndex(fontData.Info, c);

        // A placeholder; the constructor replaces it with the atlas region once the texture
        // exists.
        charInfo.Subtexture = new SubTexture();

        if (glyph == 0)
        {
            charInfo.Width = 0;
            charInfo.Height = 0;
            charInfo.BearingX = 0;
            charInfo.BearingY = 0;
            charInfo.Advance = 0;
            return null;
        }

        int advanceWidth = 0, leftSideBearing = 0;
        StbTrueType.stbtt_GetGlyphHMetrics(fontData.Info, glyph, &advanceWidth, &leftSideBearing);
        advanceWidth = (int)(advanceWidth * fontData.Scale + 0.5f);
        charInfo.Advance = advanceWidth;

        int x0, y0, x1, y1;
        StbTrueType.stbtt_GetGlyphBitmapBox(fontData.Info, glyph, fontData.Scale, fontData.Scale, &x0, &y0, &x1, &y1);
        charInfo.BearingX = x0;
        charInfo.BearingY = y0;
        charInfo.Width = System.Math.Abs(x1 - x0);
        charInfo.Height = System.Math.Abs(y1 - y0);

        int length = charInfo.Width * charInfo.Height;

        // Glyphs with an empty box, such as a space, keep their advance but get no bitmap, so
        // nothing is written into the atlas for them.
        if (charInfo.Width == 0 || charInfo.Height == 0)
        {
            return null;
        }

        byte[] buffer = new byte[length];

        fixed (byte* pixelsAddress = buffer)
        {
            // A row stride equal to the width gives a tightly packed bitmap of Width × Height
            // bytes.
            StbTrueType.stbtt_MakeGlyphBitmap(fontData.Info, pixelsAddress, charInfo.Width, charInfo.Height,
                charInfo.Width, fontData.Scale, fontData.Scale, glyph);
        }

        return buffer;
    }

    /// <summary>
    /// Copies glyph coverage into the atlas with rows flipped vertically: glyph row i goes to atlas
    /// row (hA - 1) - (y + i), so with hA 100, y 30 and i 0 it lands in row 69. One byte per pixel;
    /// writes at or past the buffer's end are dropped.
    /// </summary>
    private void WriteSubImageMonocromatic(byte[] bufferA, int wA, int hA, byte[] bufferB, int wB, int hB, int x, int y)
    {
        int l = wA * hA;
        int a = 1;

        for (int i = 0; i < hB; i++)
        {
            for (int j = 0; j < wB; j++)
            {
                int az = ((hA - 1) - (y + i)) * a * wA + ((x + j) * a);
                int bz = i * a * wB + (j * a);
                if (az < l)
                    bufferA[az] = bufferB[bz];
            }
        }
    }

    /// <summary>
    /// Every pixel becomes white with the coverage stored in alpha: coverage 128 gives (255, 255,
    /// 255, 128).
    /// </summary>
    private byte[] ToRGBABuffer(byte[] monocromatic)
    {
        byte[] buffer = new byte[monocromatic.Length * 4];

        for (var i = 0; i < monocromatic.Length; i++)
        {
            buffer[i * 4] = 255;
            buffer[i * 4 + 1] = 255;
            buffer[i * 4 + 2] = 255;
            buffer[i * 4 + 3] = monocromatic[i];
        }

        return buffer;
    }
}
