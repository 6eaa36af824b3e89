/*
 * Holds an image both as encoded bytes and as a Bitmap that is decoded only when first needed.
 * Edits go through the Bitmap and set a dirty flag. RawData and Serialize re-encode the Bitmap as
 * PNG while that flag is set, so the bytes stay in step with the edits. On disk a texture is a
 * 32-bit length followed by those bytes.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace CraftStudioCommon.ProjectData
{
    /// <summary>
    /// This files defines the Texture class.
    /// </summary>
    public class Texture
    {
        #region Constants

        public const UInt16 MinimumWidth = 16;
        public const UInt16 MinimumHeight = 16;
        public const UInt16 MaximumWidth = 2048;
        public const UInt16 MaximumHeight = 2048;

        #endregion

        #region Variables

        // Raw data
        private Byte[] mRawData;
        private Boolean mbIsDirty;
        private Bitmap mImage;
        /// <summary>
        /// The stream the current Bitmap was decoded from is kept together with that Bitmap.
        /// SetSize disposes it when the image is replaced.
        /// </summary>
        private MemoryStream mImageStream;

        /// <summary>
        /// Re-encodes on each read while the image is dirty. Only Serialize clears the flag.
        /// </summary>
        public Byte[] RawData
        {
            get
            {
                if (mbIsDirty)
                {
                    SaveImageToData();
                }

                return mRawData;
            }
        }

        public Bitmap Image
        {
            get
            {
                if (mImage == null)
                {
                    CreateImageFromData();
                }

                return mImage;
            }
        }

        #endregion

        #region Lifetime Functions

        /// <summary>
        /// The bytes are kept as given and decoded only on first use of Image.
        /// </summary>
        public Texture(Byte[] _rawData)
        {
            mRawData = _rawData;
        }

        /// <summary>
        /// A texture made this way starts as a white bitmap of the given size and is dirty, so its
        /// first save encodes it.
        /// </summary>
        public Texture(UInt16 _uiWidth, UInt16 _uiHeight)
        {
            SetSize(_uiWidth, _uiHeight);
        }

        #endregion

        #region Class functions

        public void Serialize(BinaryWriter _writer)
        {
            if (mbIsDirty)
            {
                // Save image to data
                SaveImageToData();
                mbIsDirty = false;
            }

            _writer.Write((UInt32)mRawData.Length);
            _writer.Write(mRawData);
        }

        public static Texture Deserialize(BinaryReader _reader)
        {
            UInt32 uiByteCount = _reader.ReadUInt32();
            return new Texture(_reader.ReadBytes((Int32)uiByteCount));
        }

        public void SetPixel(UInt16 _uiX, UInt16 _uiY, Color _color)
        {
            Image.SetPixel(_uiX, _uiY, _color);
            mbIsDirty = true;
        }

        /// <summary>
        /// Draws a PNG patch with its top-left corner at the given point. Both images are set to 96
        /// DPI so the patch is drawn at its pixel size rather than rescaled.
        /// </summary>
        public void SetRect(UInt16 _uiX, UInt16 _uiY, Byte[] _pngData)
        {
            Graphics graphics = Graphics.FromImage(Image);
            using (MemoryStream stream = new MemoryStream(_pngData))
            {
                Bitmap bitmap = System.Drawing.Image.FromStream(stream) as Bitmap;
                bitmap.SetResolution(96, 96);
                graphics.DrawImage(bitmap, _uiX, _uiY);
                bitmap.Dispose();
            }
            graphics.Dispose();
            mbIsDirty = true;
        }

        /// <summary>
        /// Makes a new bitmap that keeps the old image at the top left, crops anything outside the
        /// new size and fills the added area with white. For example, going from 256×256 to 512×256
        /// leaves the right 256-pixel strip white. SourceCopy copies pixels, alpha included,
        /// instead of blending them onto the background.
        /// </summary>
        public void SetSize(UInt16 _uiWidth, UInt16 _uiHeight)
        {
            Bitmap newBitmap = new Bitmap(_uiWidth, _uiHeight);

            // Raw bytes that have not been decoded yet are decoded first, so their content carries
            // over into the resized image.
            if (mRawData != null && mImage == null)
            {
                CreateImageFromData();
            }
            
            Graphics graphics = Graphics.FromImage(newBitmap);
            if (mImage == null)
            {
                graphics.Clear(Color.White);
                graphics.Dispose();
            }
            else
            {
                graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;

                graphics.DrawImage(mImage, 0, 0);

                SolidBrush whiteBrush = new SolidBrush(Color.White);

                if (newBitmap.Width > mImage.Width)
                {
                    graphics.FillRectangle(whiteBrush, new Rectangle(mImage.Width, 0, newBitmap.Width - mImage.Width, newBitmap.Height));
                }

                if (newBitmap.Height > mImage.Height)
                {
                    graphics.FillRectangle(whiteBrush, new Rectangle(0, mImage.Height, newBitmap.Width, newBitmap.Height - mImage.Height));
                }

                whiteBrush.Dispose();
                mImage.Dispose();
                if (mImageStream != null)
                {
                    mImageStream.Dispose();
                }
            }

            graphics.Dispose();

            mImage = newBitmap;
            mbIsDirty = true;
        }

        private void CreateImageFromData()
        {
            MemoryStream stream = new MemoryStream(mRawData);
            mImage = System.Drawing.Image.FromStream(stream) as Bitmap;
            mImage.SetResolution(96, 96);
            mImageStream = stream;
        }

        private void SaveImageToData()
        {
            // The old encoded length is only a starting capacity hint for the output stream.
            MemoryStream stream = new MemoryStream(mRawData != null ? mRawData.Length : 1024);
            Image.Save(stream, ImageFormat.Png);
            mRawData = stream.ToArray();
            stream.Dispose();
        }

        #endregion
    }
}
