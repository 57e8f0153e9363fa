using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.ExceptionServices;
using OpenTK.Graphics.OpenGL;

namespace TalvaBex.View.Shaders
{
    public class Texture : IDisposable
    {
        protected int gpuHandle;
        protected int width;
        protected int height;
        public int GpuHandle
        {
            get { return this.gpuHandle; }
            set { this.gpuHandle = value; }
        }

        public int Width
        {
            get { return this.width; }
            set { this.width = value; }
        }

        public int Height
        {
            get { return this.height; }
            set { this.height = value; }
        }

        /// <summary>
        /// Setting this binds the texture at once, so it needs a current GL context. Before
        /// InitializeTexture it binds texture 0.
        /// </summary>
        public TextureUnit SelectedTextureUnit
        {
            get { return this.textureUnit; }
            set
            {
                this.textureUnit = value;
                UseTexture(textureUnit);
            }
        }

        private TextureUnit textureUnit = TextureUnit.Texture0;
        public Bitmap BitmapImage;

        /// <summary>
        /// Makes no GL calls, so it works without a current context. The size is read from the
        /// bitmap here, so a null bitmap throws at this point.
        /// </summary>
        public Texture(Bitmap bitmap, TextureUnit selectedTextureUnit)
        {
            this.gpuHandle = 0;
            this.BitmapImage = bitmap;
            this.width = bitmap.Width;
            this.height = bitmap.Height;
            this.textureUnit = selectedTextureUnit;
        }

        [HandleProcessCorruptedStateExceptions]
        public void InitializeTexture()
        {
            try
            {
                // The upload runs only once, because a non-zero handle ends the call. This also
                // keeps the in-place flip from being applied twice. A failure after GenTexture
                // leaves the handle set, so later calls return here too.
                if (BitmapImage == null) return;

                //Skip if texture already loaded
                if (gpuHandle != 0) return;

                // Create a new texture on the graphics card and store a 'pointer' to it
                // (returns an integer that is our handle for the texture in the gpu)
                gpuHandle = GL.GenTexture();

                // Make the newly bound texture the active texture (can only be one)
                GL.ActiveTexture(SelectedTextureUnit); // uses the texture unit chosen when the texture was created
                GL.BindTexture(TextureTarget.Texture2D, gpuHandle);

                // GDI+ stores the top row first, while OpenGL takes the first row as the bottom,
                // and RotateFlip changes the bitmap itself. Format32bppArgb lays each pixel out as
                // bytes B, G, R, A, matching Bgra with UnsignedByte. Rows are 4 × width bytes
                // (e.g. 12 for width 3), so OpenGL's default 4-byte row alignment always fits.
                BitmapImage.RotateFlip(RotateFlipType.RotateNoneFlipY);

                // Create in-memory buffer for our image and copy it to the graphics card
                // Read where are image bits are stored and prepare to export it to the gpu
                BitmapData bitmapData =
                    BitmapImage.LockBits(new Rectangle(0, 0, BitmapImage.Width, BitmapImage.Height),
                    ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

                // Copy image data to our graphics card (GPU) from the locked bitmap pixels,
                // read as 32-bit BGRA
                GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba,
                    BitmapImage.Width, BitmapImage.Height, 0, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte,
                    bitmapData.Scan0);
                BitmapImage.UnlockBits(bitmapData);

                // Set filtering and texture mode for what the texture does when you stretch it
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Nearest);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);

                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.Repeat);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.Repeat);

                GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);
            }
            catch (System.Runtime.CompilerServices.RuntimeWrappedException rex)
            {
                Console.WriteLine("ERROR Texture initializing " + rex.Message);
            }
            catch (AccessViolationException aex)
            {
                Console.WriteLine("ERROR Texture initializing " + aex.Message);
            }
            catch (System.ComponentModel.Win32Exception w32)
            {
                Console.WriteLine("ERROR Texture initializing " + w32.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR Texture initializing " + ex.Message);
            }
        }

        /// <summary>
        /// Only decodes the file; the caller must call InitializeTexture with a GL context current.
        /// Any failure, including a null or empty path, is logged and returns null.
        /// </summary>
        public static Texture LoadTextureFromDisk(string textureId, string path, TextureUnit selectedTextureUnit = TextureUnit.Texture0)
        {
            Texture texture = null;
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    throw new ArgumentException(path);
                }
                else
                {
                    // Load the image; it is uploaded to the GFX card by InitializeTexture
                    Bitmap bitmap = new Bitmap(path);

                    texture = new Texture(bitmap, selectedTextureUnit);

                }
            }
            catch (Exception ex)
            {
                texture = null;
                Console.WriteLine("ERROR Texture loading " + ex.Message);
            }

            return texture;
        }

        public void UseTexture(TextureUnit unit)
        {
            // Recording the unit lets Dispose unbind from the unit last used.
            textureUnit = unit;
            GL.ActiveTexture(unit);
            GL.BindTexture(TextureTarget.Texture2D, gpuHandle);
        }
        public void DisableTexture(TextureUnit unit)
        {
            GL.ActiveTexture(unit);
            GL.BindTexture(TextureTarget.Texture2D, 0);
        }

        public void Dispose()
        {
            // Delete the texture
            DisableTexture(this.textureUnit);
            // Zeroing the handle afterwards makes a repeat Dispose skip the delete.
            if (this.gpuHandle != 0) GL.DeleteTexture(this.gpuHandle);

            this.BitmapImage?.Dispose();
            this.BitmapImage = null;
            this.gpuHandle = 0;
        }
    }
}
