/*
 * Creates GL textures from a bare size, from byte or float images, from six-face cube maps and
 * from cube maps with mip levels the caller supplies, and binds them to numbered texture units.
 * TextureSampling selects filters, wrapping and mipmapping. Each constructor turns those enum
 * values into GL constants by indexing the static tables, and an image's format indexes the pixel
 * and internal format tables the same way. Every constructor binds the new texture to the active
 * unit, sets its parameters and uploads data, then records the size and target that Bind and
 * Unbind reuse. All calls go through the shared GPUContext.GL on the thread that owns its context.
 */
using Silk.NET.OpenGLES;
using StbImageSharp;
using System.Diagnostics;

namespace DorraVel.Renderer
{
    /// <summary>
    /// Sampling choices that a constructor applies once; the enum fields are used as indices into
    /// Texture's filter and clamp tables.
    /// </summary>
    public struct TextureSampling
    {
        public TextureFilter MinificationFilter;
        public TextureFilter MagnificationFilter;
        public TextureClamp Clamp;
        public bool UseMipmap;

        /// <summary>
        /// Nearest filtering in both directions gives pixel-exact sampling; the Nearest
        /// minification filter does not read the mipmaps that UseMipmap still generates.
        /// </summary>
        public static TextureSampling Hard()
        {
            return new TextureSampling
            {
                MinificationFilter = TextureFilter.Nearest,
                MagnificationFilter = TextureFilter.Nearest,
                Clamp = TextureClamp.ClampToEdge,
                UseMipmap = true,
            };
        }

        /// <summary>
        /// Trilinear filtering: linear within a level and blended between the two nearest mip
        /// levels.
        /// </summary>
        public static TextureSampling Smooth()
        {
            return new TextureSampling
            {
                MinificationFilter = TextureFilter.LinearMipmapLinear,
                MagnificationFilter = TextureFilter.Linear,
                Clamp = TextureClamp.ClampToEdge,
                UseMipmap = true,
            };
        }


        /// <summary>
        /// Like Smooth but without mipmaps; the cube-map constructors then cap the max level at 0,
        /// so the mipmap minification filter still leaves the texture usable.
        /// </summary>
        public static TextureSampling Skybox()
        {
            return new TextureSampling
            {
                MinificationFilter = TextureFilter.LinearMipmapLinear,
                MagnificationFilter = TextureFilter.Linear,
                Clamp = TextureClamp.ClampToEdge,
                UseMipmap = false
            };
        }
    }

    public class Texture
    {
        /// <summary>
        /// Indexed by the integer value of TextureFilter, so the entries must stay in the same
        /// order as that enum's members; the clamp table below follows the same rule for
        /// TextureClamp.
        /// </summary>
        private static int[] filter =
        [
            (int)GLEnum.Nearest,
            (int)GLEnum.Linear,
            (int)GLEnum.NearestMipmapNearest,
            (int)GLEnum.LinearMipmapNearest,
            (int)GLEnum.NearestMipmapLinear,
            (int)GLEnum.LinearMipmapLinear
        ];

        private static int[] clamp =
        [
            (int)GLEnum.ClampToEdge,
            (int)GLEnum.MirroredRepeat,
            (int)GLEnum.Repeat
        ];

        /// <summary>
        /// Indexed by the ImageFormat value: 0 for one channel, 1 for two, 2 for three and 3 for
        /// four. The byte constructors also cast these entries to int as the unsized internal
        /// format, so an RGB image is stored as RGB.
        /// </summary>
        private static PixelFormat[] formats =
        [
            PixelFormat.Red,
            PixelFormat.RG,
            PixelFormat.Rgb,
            PixelFormat.Rgba
        ];

        /// <summary>
        /// Sized 32-bit float internal formats in the same channel order as formats; float images
        /// use these, so values outside 0..1 are kept.
        /// </summary>
        private static int[] floatFormats =
        [
            (int)GLEnum.R32f,
            (int)GLEnum.RG32f,
            (int)GLEnum.Rgb32f,
            (int)GLEnum.Rgba32f
        ];

        uint tbo;
        uint width = 0;
        uint height = 0;
        /// <summary>
        /// The target chosen at construction, either 2D or cube map; Bind and Unbind use it, and
        /// the empty constructor leaves it at its default value.
        /// </summary>
        TextureTarget type;
        public uint Width { get { return width; } }
        public uint Height { get { return height; } }

        /// <summary>
        /// Leaves the id at zero and the size at 0 by 0; SubTexture's empty constructor uses this
        /// as a placeholder.
        /// </summary>
        public Texture()
        {
        }

        public unsafe Texture(uint width, uint height, TextureSampling textureSampling)
        {
            uint[] ids = new uint[1];
            GPUContext.GL.GenTextures(1, ids);
            tbo = ids[0];

            GPUContext.GL.BindTexture(TextureTarget.Texture2D, tbo);

            GPUContext.GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, clamp[(int)textureSampling.Clamp]);
            GPUContext.GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, clamp[(int)textureSampling.Clamp]);

            GPUContext.GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, filter[(int)textureSampling.MinificationFilter]);
            GPUContext.GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, filter[(int)textureSampling.MagnificationFilter]);

            // Allocates 8-bit RGBA storage with no initial data, so the contents are undefined
            // until SetData writes them.
            GPUContext.GL.TexImage2D(TextureTarget.Texture2D, 0, (int)InternalFormat.Rgba, width, height, 0, PixelFormat.Rgba, PixelType.UnsignedByte, null);

            // The mipmaps are generated from the storage as it is at this point, before any
            // SetData call.
            if (textureSampling.UseMipmap)
            {
                GPUContext.GL.GenerateMipmap(TextureTarget.Texture2D);
            }

            this.width = width;
            this.height = height;

            this.type = TextureTarget.Texture2D;
        }

        public unsafe Texture(ImageData image, TextureSampling textureSampling)
        {
            uint[] ids = new uint[1];
            GPUContext.GL.GenTextures(1, ids);
            tbo = ids[0];

            GPUContext.GL.BindTexture(TextureTarget.Texture2D, tbo);

            GPUContext.GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, clamp[(int)textureSampling.Clamp]);
            GPUContext.GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, clamp[(int)textureSampling.Clamp]);

            GPUContext.GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, filter[(int)textureSampling.MinificationFilter]);
            GPUContext.GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, filter[(int)textureSampling.MagnificationFilter]);
            
            // fixed pins the managed byte array, so the pointer stays valid while GL reads from it
            // during the call.
            fixed (byte* data = image.Data)
                GPUContext.GL.TexImage2D(TextureTarget.Texture2D, 0, (int)formats[(uint)image.ImageFormat], image.Width, image.Height, 0, formats[(uint)image.ImageFormat], PixelType.UnsignedByte, data);

            if (textureSampling.UseMipmap)
            {
                GPUContext.GL.GenerateMipmap(TextureTarget.Texture2D);
            }

            width = image.Width;
            height = image.Height;

            type = TextureTarget.Texture2D;
        }
        
        public unsafe Texture(FloatImageData image, TextureSampling textureSampling)
        {
            // Each GetError call reads and clears a pending GL error flag, so these lines write
            // the error state before and after each step to the debug output.
            Debug.WriteLine(GPUContext.GL.GetError());

            uint[] ids = new uint[1];
            GPUContext.GL.GenTextures(1, ids);
            tbo = ids[0];

            GPUContext.GL.BindTexture(TextureTarget.Texture2D, tbo);

            GPUContext.GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, clamp[(int)textureSampling.Clamp]);
            GPUContext.GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, clamp[(int)textureSampling.Clamp]);

            GPUContext.GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, filter[(int)textureSampling.MinificationFilter]);
            GPUContext.GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, filter[(int)textureSampling.MagnificationFilter]);

            Debug.WriteLine(GPUContext.GL.GetError());

            // The internal format comes from floatFormats and the pixel format from formats, so a
            // four-channel float image becomes an RGBA32F texture filled from 32-bit floats.
            fixed (float* data = image.Data)
                GPUContext.GL.TexImage2D(TextureTarget.Texture2D, 0, floatFormats[(uint)image.ImageFormat], image.Width, image.Height, 0, formats[(uint)image.ImageFormat], PixelType.Float, data);
                    
            Debug.WriteLine(GPUContext.GL.GetError());

            if (textureSampling.UseMipmap)
            {
                GPUContext.GL.GenerateMipmap(TextureTarget.Texture2D);
            }
            Debug.WriteLine(GPUContext.GL.GetError());

            width = image.Width;
            height = image.Height;

            type = TextureTarget.Texture2D;           
        }

        public unsafe Texture(ImageData[] images, TextureSampling textureSampling)
        {
            // Debug.Assert fires only in debug builds; in release, an array of any length is
            // uploaded face by face as given.
            Debug.Assert(images.Length == 6, "Skybox without 6 images");

            uint[] ids = new uint[1];
            GPUContext.GL.GenTextures(1, ids);
            tbo = ids[0];

            GPUContext.GL.BindTexture(TextureTarget.TextureCubeMap, tbo);

            GPUContext.GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureWrapS, clamp[(int)textureSampling.Clamp]);
            GPUContext.GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureWrapT, clamp[(int)textureSampling.Clamp]);
            GPUContext.GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureWrapR, clamp[(int)textureSampling.Clamp]);

            GPUContext.GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureMinFilter, filter[(int)textureSampling.MinificationFilter]);
            GPUContext.GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureMagFilter, filter[(int)textureSampling.MagnificationFilter]);
            
            // Face i targets TextureCubeMapPositiveX + i, and GL orders these targets +X, -X, +Y,
            // -Y, +Z, -Z, so the images must follow that order.
            for (int face = 0; face < images.Length; face++)
                fixed (byte* data = images[face].Data)
                    GPUContext.GL.TexImage2D((TextureTarget)((uint)TextureTarget.TextureCubeMapPositiveX + face), 0,
                        (int)formats[(uint)images[face].ImageFormat], images[face].Width, images[face].Height, 0,
                        formats[(uint)images[face].ImageFormat], PixelType.UnsignedByte, data);

            if (textureSampling.UseMipmap)
            {
                GPUContext.GL.GenerateMipmap(TextureTarget.TextureCubeMap);
            }
            else
            {
                // The base level is the only one, so a mipmap filter still finds the texture
                // complete.
                GPUContext.GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureMaxLevel, 0);
            }

            // Width and height report the first face only; for a cube map to be complete, GL
            // requires every face to be square and of the same size.
            width = images[0].Width;
            height = images[0].Height;

            type = TextureTarget.TextureCubeMap;
        }

        public unsafe Texture(FloatImageData[] images, TextureSampling textureSampling)
        {
            Debug.Assert(images.Length == 6, "Skybox without 6 images");

            uint[] ids = new uint[1];
            GPUContext.GL.GenTextures(1, ids);
            tbo = ids[0];

            GPUContext.GL.BindTexture(TextureTarget.TextureCubeMap, tbo);

            GPUContext.GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureWrapS, clamp[(int)textureSampling.Clamp]);
            GPUContext.GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureWrapT, clamp[(int)textureSampling.Clamp]);
            GPUContext.GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureWrapR, clamp[(int)textureSampling.Clamp]);

            GPUContext.GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureMinFilter, filter[(int)textureSampling.MinificationFilter]);
            GPUContext.GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureMagFilter, filter[(int)textureSampling.MagnificationFilter]);

            for (int face = 0; face < images.Length; face++)
                fixed (float* data = images[face].Data)
                {
                    Debug.WriteLine(GPUContext.GL.GetError());
                    // Same face order as the byte cube map, using 32-bit float internal formats
                    // and float source data.
                    GPUContext.GL.TexImage2D((TextureTarget)((uint)TextureTarget.TextureCubeMapPositiveX + face), 0,
                        floatFormats[(uint)images[face].ImageFormat], images[face].Width, images[face].Height, 0,
                        formats[(uint)images[face].ImageFormat], PixelType.Float, data);
                    Debug.WriteLine(GPUContext.GL.GetError());
                }
            if (textureSampling.UseMipmap)
            {
                GPUContext.GL.GenerateMipmap(TextureTarget.TextureCubeMap);
            }
            else
            {
                // The base level is the only one, so a mipmap filter still finds the texture
                // complete.
                GPUContext.GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureMaxLevel, 0);
            }

            width = images[0].Width;
            height = images[0].Height;

            type = TextureTarget.TextureCubeMap;
        }

        public unsafe Texture(FloatImageData[][] images, TextureSampling textureSampling)
        {
            // The outer array length sets the level count. Only the base level's face count is
            // asserted, but the loop below always reads six faces per level, so a shorter level
            // throws IndexOutOfRangeException.
            Debug.Assert(images.Length > 0, "Skybox without base level");
            Debug.Assert(images[0].Length == 6, "Skybox without 6 images in mipmap");

            var levels = images.Length;

            uint[] ids = new uint[1];
            GPUContext.GL.GenTextures(1, ids);
            tbo = ids[0];

            GPUContext.GL.BindTexture(TextureTarget.TextureCubeMap, tbo);

            GPUContext.GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureWrapS, clamp[(int)textureSampling.Clamp]);
            GPUContext.GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureWrapT, clamp[(int)textureSampling.Clamp]);
            GPUContext.GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureWrapR, clamp[(int)textureSampling.Clamp]);

            GPUContext.GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureMinFilter, filter[(int)textureSampling.MinificationFilter]);
            GPUContext.GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureMagFilter, filter[(int)textureSampling.MagnificationFilter]);

            // Limiting the levels to 0 through levels − 1 lets the texture be complete with only
            // the supplied levels; for example, three arrays give levels 0, 1 and 2.
            GPUContext.GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureBaseLevel, 0);
            GPUContext.GL.TexParameter(TextureTarget.TextureCubeMap, TextureParameterName.TextureMaxLevel, (levels - 1));

            // UseMipmap is not consulted here, because the caller supplies every level. Level n of
            // a base W wide should be max(1, W >> n) wide, so a 256 base takes 256, 128, 64 and so
            // on.
            for (int level = 0; level < images.Length; level++)
            {
                var levelImages = images[level];

                for (int face = 0; face < 6; face++)
                {
                    Debug.WriteLine(GPUContext.GL.GetError());
                    fixed (float* data = images[level][face].Data)
                        GPUContext.GL.TexImage2D((TextureTarget)((uint)TextureTarget.TextureCubeMapPositiveX + face), level,
                            floatFormats[(uint)levelImages[face].ImageFormat], levelImages[face].Width, levelImages[face].Height, 0,
                            formats[(uint)levelImages[face].ImageFormat], PixelType.Float, data);
                    Debug.WriteLine(GPUContext.GL.GetError());
                }
            }

            width = images[0][0].Width;
            height = images[0][0].Height;

            type = TextureTarget.TextureCubeMap;
        }

        /// <summary>
        /// Finalizer cleanup, handed to the render thread; the default constructor leaves tbo at
        /// zero, which GL ignores when deleting.
        /// </summary>
        ~Texture()
        {
            uint[] ids = [ tbo ];
            GPUContext.Delete(gl => gl.DeleteTextures (1, ids));
        }

        public uint GetID()
        {
            return tbo;
        }

        /// <summary>
        /// Texture units are numbered consecutively, so slot 3 selects Texture3. The active unit
        /// stays at that slot after the call, which affects any later texture bind.
        /// </summary>
        public void Bind(uint slot = 0)
        {
            GPUContext.GL.ActiveTexture((TextureUnit)((uint)TextureUnit.Texture0 + slot));
            GPUContext.GL.BindTexture(type, tbo);
        }

        public void Unbind(uint slot = 0)
        {
            GPUContext.GL.ActiveTexture((TextureUnit)((uint)TextureUnit.Texture0 + slot));
            GPUContext.GL.BindTexture(type, 0);
        }

        /// <summary>
        /// Rebinds to unit 0, then overwrites the whole level-0 2D image from RGBA bytes, so data
        /// must hold width × height × 4 bytes; for example, a 64 by 32 texture needs 8192. Mipmap
        /// levels are not regenerated.
        /// </summary>
        public unsafe void SetData(void* data, uint size)
        {
            Bind(0);
            GPUContext.GL.TexSubImage2D(TextureTarget.Texture2D, 0, 0, 0, width, height, PixelFormat.Rgba, PixelType.UnsignedByte, data);
        }
    }
}
