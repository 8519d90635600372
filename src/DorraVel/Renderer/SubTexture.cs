/*
 * Pairs a texture with the four texture coordinates of a rectangular region, flipping the Y axis
 * so that start and end are measured down from the top edge.
 */
using System.Numerics;

namespace DorraVel.Renderer
{
    public class SubTexture
    {
        Texture texture;
        Vector2[] textureCoordinates = new Vector2[4];

        public SubTexture()
        {
            texture = new();
        }

        public SubTexture(Texture texture, Vector2 start, Vector2 end)
        {
            // Example: start (0,0) and end (0.5,0.5) give the corners (0,1), (0.5,1), (0.5,0.5)
            // and (0,0.5), in that order.
            Vector2[] textureCoords =
            {
                new(start.X, 1-start.Y),
                new(end.X,   1-start.Y),
                new(end.X,   1-end.Y),
                new(start.X, 1-end.Y),
            };

            this.texture = texture;
            textureCoordinates = textureCoords;
        }

        public Texture GetTexture()
        {
            return texture;
        }

        public Vector2[] GetTextureCoordinates()
        {
            // Returns the stored array itself, so writing into it changes this region's
            // coordinates.
            return textureCoordinates;
        }
    }
}
