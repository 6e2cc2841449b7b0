/*
 * Reads 24- and 32-bit TGA images, uncompressed (type 2) or run-length encoded (type 10), into a
 * Bitmap, and writes the first bitmap of frmMain.BitMapsList back out as an uncompressed TGA.
 * TGAHeader reads and writes the 18-byte header field by field. ReadFromFile then decodes each row
 * into a buffer padded to the bitmap's stride, placing rows top-down or bottom-up as the header
 * says, and copies it into the bitmap. A successful read replaces frmMain.BitMapsList and
 * frmMain.ImgsList with single-entry lists and stores the pixel buffer in frmMain.mi, the same
 * shared state the DDS loader fills, so WriteFile saves whichever image was loaded last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RotViewer
{
    class TGAFile
    {
        //These variables are defined only to give the user information about the image he opened
        private uint width;
        private uint height;
        private uint depth;
        /// <summary>
        /// Image type from the header: 2 for raw, 10 for RLE; Coding reports anything but 2 as RLE.
        /// </summary>
        private uint code;

        //Other tga file variables

        private byte[] ImageData;


        private BinaryReader _br;
        private BinaryWriter _bw;

        //We use the TGA Header structure to keep all the header data, read it and write it
        private struct TGAHeader
        {
            /// <summary>
            /// Fields follow the file layout: 3 bytes, a 5-byte color-map block, four 16-bit values
            /// and two bytes, 18 bytes in all; BinaryReader and BinaryWriter use little-endian
            /// order, which TGA also uses.
            /// </summary>
            public byte descLen;
            public byte cmapType;
            public byte imageType;

            public UInt16 cmapStart;
            public UInt16 cmapEntries;
            public byte cmapBits;

            public UInt16 xOffset;
            public UInt16 yOffset;
            public UInt16 width;
            public UInt16 height;

            public byte bpp;
            public byte attrib;


            public void ReadHeader(BinaryReader _br)
            {
                // Rewinds to offset 0 so the header is read from the start whatever the stream
                // position; afterwards the stream is at offset 18.
                _br.BaseStream.Position = 0;

                descLen = _br.ReadByte();
                cmapType = _br.ReadByte();
                imageType = _br.ReadByte();

                cmapStart = _br.ReadUInt16();
                cmapEntries = _br.ReadUInt16();
                cmapBits = _br.ReadByte();


                xOffset = _br.ReadUInt16();
                yOffset = _br.ReadUInt16();
                width = _br.ReadUInt16();
                height = _br.ReadUInt16();
                bpp = _br.ReadByte();
                attrib = _br.ReadByte();
            }
            public void WriteHeader(BinaryWriter _bwr)
            {
                // Writes from offset 0, so the pixel data written next lands right after the 18
                // header bytes.
                _bwr.BaseStream.Position = 0;
                _bwr.Write(descLen);
                _bwr.Write(cmapType);
                _bwr.Write(imageType);

                _bwr.Write(cmapStart);
                _bwr.Write(cmapEntries);
                _bwr.Write(cmapBits);

                _bwr.Write(xOffset);
                _bwr.Write(yOffset);
                _bwr.Write(width);
                _bwr.Write(height);
				
				_bwr.Write(bpp);
                _bwr.Write(attrib);
            }
        }

        //Write The TGA
        public void WriteFile(Stream st)
        {
            // Writes only BitMapsList[0], which for a DDS is the full-size level, as an
            // uncompressed image with no description or color map.
            TGAHeader ttgaHeader = new TGAHeader();
            _bw = new BinaryWriter(st);

            /* descLen      */
            //The length of an optional description field following the header (0 to 255 bytes).
            ttgaHeader.descLen = 0;


            /* cmapType     */
            //A color map is used for palleted images, we wont use it
            ttgaHeader.cmapType = 0;

            /* imageType    */
            //Our images are uncompressed true color images
            ttgaHeader.imageType = 2;

            /* cmapStart    */
            //The color map used for palleted images, we wont use it
            ttgaHeader.cmapStart = 0;

            /* cmapEntries  */
            //The color map used for palleted images, we wont use it
            ttgaHeader.cmapEntries = 0;


            /* cmapBits     */
            //The color map used for palleted images, we wont use it
            ttgaHeader.cmapBits = 0;

            /* xOffset      */
            //X-Origen of the image, we use 0
            ttgaHeader.xOffset = 0;

            /* yOffset      */
            //Y-Origen of the image, we use 0
            ttgaHeader.yOffset = 0;

            /* width        */
            //The width of the image, dont worry, the byte order wont affect the result
            ttgaHeader.width = (UInt16)frmMain.BitMapsList[0].Width;

            /* height       */
            //The height of the image, dont worry, the byte order wont affect the result
            ttgaHeader.height = (UInt16)frmMain.BitMapsList[0].Height;

            /* bpp          */
            //32 or 24 bpp depending on the bitmap
            if (frmMain.BitMapsList[0].PixelFormat == PixelFormat.Format32bppArgb || frmMain.BitMapsList[0].PixelFormat == PixelFormat.Format32bppRgb)
            {
                ttgaHeader.bpp = 32;
            }

            // Any other pixel format leaves bpp at 0, so n below is 0 and no pixel bytes are
            // copied or written.
            if (frmMain.BitMapsList[0].PixelFormat == PixelFormat.Format24bppRgb)
            {
                ttgaHeader.bpp = 24;
            }
            /* attrib       */
            //this is not important for our usage
            ttgaHeader.attrib = 0;

            //Write the new header in the file
            ttgaHeader.WriteHeader(_bw);

            //To write the pixel data, first we calculate the number of bytes that the buffer needs

            int n = frmMain.BitMapsList[0].Width * frmMain.BitMapsList[0].Height  * (ttgaHeader.bpp / 8);

            // n counts only pixel bytes, width * bpp/8 per row: a 5-pixel-wide 24bpp bitmap needs
            // 15 bytes a row although its stride is 16.
            byte[] imgdata = new byte[n];


            //We Load the bitmap buffer into the byte[]
            Rectangle r = new Rectangle(0, 0, frmMain.BitMapsList[0].Width, frmMain.BitMapsList[0].Height);
            BitmapData bmd = frmMain.BitMapsList[0].LockBits(r, ImageLockMode.ReadOnly, frmMain.BitMapsList[0].PixelFormat);
            IntPtr bptr = bmd.Scan0;
            //One line at a time, a line of the bitmap can end with padding
            for (int y = 0; y < r.Height; y++)
            {
                // Each row starts at y * Stride in the locked bitmap but is packed at y * (n /
                // Height) in imgdata, dropping the stride padding; in the 5-pixel 24bpp example
                // row 1 comes from offset 16 and goes to offset 15.
                System.Runtime.InteropServices.Marshal.Copy(bptr + y * bmd.Stride, imgdata, y * (n / r.Height), n / r.Height);
            }

            frmMain.BitMapsList[0].UnlockBits(bmd);

            byte[] imagedata_Flipped;

            // The header's attrib of 0 leaves bit 5 clear, which ReadFromFile takes to mean rows
            // stored bottom first.
            frmMain.Flip(out imagedata_Flipped, ref imgdata, frmMain.BitMapsList[0].Width, frmMain.BitMapsList[0].Height, ttgaHeader.bpp);

            //This is the fastest way i could find
            _bw.Write(imagedata_Flipped);

            // Closing the writer also closes st, so the caller can't write to the stream
            // afterwards.
            _bw.Close();
        }

        //The image width, heigh and depth
        public uint Width
        {
            // These values are 0 until ReadFromFile has read a header, and keep the last header's
            // values even when it returns null.
            get
            {
                return width;
            }
        }

        public uint Height
        {
            get
            {
                return height;
            }
        }

        public uint ColorDepth
        {
            get
            {
                return depth;
            }
        }

        //The coding,compressed or raw format
        public string Coding
        {
            get
            {
                if (code == 2)
                {
                    return "Raw file format.";
                }
                else
                {
                    return "RLE file format";
                }
            }
        }

        //here we create the bitmap from the tga file
        public Bitmap ReadFromFile(Stream st)
        {
            Bitmap newBitmap = null;

            _br = new BinaryReader(st);

            BitmapData bmd;
            IntPtr bptr;

            TGAHeader ttgaHeader = new TGAHeader();
            ttgaHeader.ReadHeader(_br);
            //The optional description field follows the header, the pixel data comes after it
            _br.BaseStream.Position += ttgaHeader.descLen;

            width = ttgaHeader.width;
            height = ttgaHeader.height;
            depth = ttgaHeader.bpp;
            code = ttgaHeader.imageType;

            int linewidth = 0; // size (in bytes) of a bitmap scan line 
            int pixeldepth = 0;
            int imgindex = 0;
            byte[] linebuf = null;

            // mi's size is set before the depth check, so it changes even when the method returns
            // null.
            frmMain.mi.Width = width;
            frmMain.mi.Height = height;
            frmMain.mi.Num = 1;

            //Declare the bitmap and the depth we will use depending on the tga image color depth

            if (depth == 24)
            {
                newBitmap = new Bitmap((int)Width, (int)Height, PixelFormat.Format24bppRgb);
                pixeldepth = 3;
                // Rows are padded to a multiple of 4 bytes, the stride GDI+ uses: a 5-pixel 24-bit
                // row of 15 bytes becomes 16, so ImageData can be copied into the bitmap in one
                // block.
                linewidth = pixeldepth * ttgaHeader.width;

                //Image data is the buffer where the pixeldata is storaged, we initialize it calculing the memory it need
                //Width*Height*Bytes each pixel
                if ((linewidth % 4) != 0)
                {
                    linewidth = 4 * (linewidth / 4 + 1);
                }

            }

            if (depth == 32)
            {
                // With usealpha off the bitmap ignores the alpha byte and shows the image opaque.
                if (frmMain.usealpha)
                {
                    newBitmap = new Bitmap((int)Width, (int)Height, PixelFormat.Format32bppArgb);
                }
                else
                {
                    newBitmap = new Bitmap((int)Width, (int)Height, PixelFormat.Format32bppRgb);
                }
                pixeldepth = 4;
                // At 4 bytes per pixel the row length is already a multiple of 4, so the rounding
                // below never changes it.
                linewidth = pixeldepth * ttgaHeader.width;

                //Image data is the buffer where the pixeldata is storaged, we initialize it calculing the memory it need
                //Width*Height*Bytes each pixel
                if ((linewidth % 4) != 0)
                {
                    linewidth = 4 * (linewidth / 4 + 1);
                }

            }

            //No other depth is read, the caller reports the file
            if (newBitmap == null)
            {
                return null;
            }

            //Lines are stored bottom first, unless bit 5 of the attribute byte puts the origin at the top
            int linestep = (ttgaHeader.attrib & 0x20) != 0 ? linewidth : -linewidth;

            if (ttgaHeader.imageType == 2) //Uncompressed Files
            {



                ImageData = new byte[linewidth * height];


                //This will copy the pixel data sorted in the apropiate way
                // this index points to the beginning of one line
                imgindex = linestep < 0 ? ((int)height - 1) * linewidth : 0;


                // read in one line at a time
                linebuf = new byte[linewidth];

                // padding at end of line
                uint l = (uint)pixeldepth * width;
                // l is the pixel bytes per row without padding; only these are read from the file
                // for each row.
                if (l < linewidth)
                {
                    for (int i = (int)l; i < linewidth; i++)
                    {
                        linebuf[i] = 0;
                    }
                }
                for (int k = 0; k < height; k++)
                {
                    // Pixel bytes are copied unchanged: TGA stores them blue, green, red (and
                    // alpha), the same order a GDI+ bitmap keeps in memory, so unlike the DDS path
                    // no swap is needed; the padding bytes of ImageData stay zero.
                    _br.Read(linebuf, 0, (int)l); // 1 line data
                    // process one line
                    for (int j = 0; j < l; j++)
                    {
                        // copy the pixel bytes as they are
                        ImageData[imgindex + j] = linebuf[j];
                    }
                    // advance to next line
                    imgindex += linestep;
                }

                Rectangle r = new Rectangle(0, 0, (int)Width, (int)Height);
                bmd = newBitmap.LockBits(r, ImageLockMode.ReadWrite, newBitmap.PixelFormat);
                bptr = bmd.Scan0;
                System.Runtime.InteropServices.Marshal.Copy(ImageData, 0, bptr, ImageData.Length);

                newBitmap.UnlockBits(bmd);

                // The lists are replaced only on success, so a read that returns null keeps the
                // previously loaded image available to WriteFile.
                frmMain.BitMapsList = new List<Bitmap>();
                frmMain.ImgsList = new List<frmMain.MipImage>();
                frmMain.mi.ImageData = ImageData;
                frmMain.ImgsList.Add(frmMain.mi);
                frmMain.BitMapsList.Add(newBitmap);

                return newBitmap;
            }


            // Any image type other than 2 or 10 skips both branches, returning the blank bitmap
            // and leaving the frmMain lists as they were.
            if (ttgaHeader.imageType == 10) //RLE compressed
            {

                byte[] pixel;
                // count is the pixel count of the current packet; starting at 0 makes the first
                // loop pass read a packet header.
                byte count = 0;
                byte encode = 0;
                // pixel components of the packet already copied, a packet can go on into the next line
                int copied = 0;

                pixel = new byte[pixeldepth];

                ImageData = new byte[linewidth * height];


                //This will copy the pixel data sorted in the apropiate way
                // this index points to the beginning of one line
                imgindex = linestep < 0 ? ((int)height - 1) * linewidth : 0;


                // read in one line at a time
                linebuf = new byte[linewidth];


                // padding at end of line
                uint l = (uint)pixeldepth * width;
                // Decoding writes only the first l bytes of linebuf, so its tail stays zero and
                // the whole linewidth can be copied with each row.
                if (l < linewidth)
                {
                    for (int i = (int)l; i < linewidth; i++)
                    {
                        linebuf[i] = 0;
                    }
                }

                for (int k = 0; k < height; k++)
                {
                    // line buffer index
                    int j = 0;

                    // i counts the components of the current packet already produced; resuming
                    // from copied lets a packet that ran past the end of the previous row continue
                    // here.
                    int i = copied;
                    // decode TGA packed line
                    while (j < l)
                    {
                        // read RLE header byte once the last packet is done
                        if (i >= count * pixeldepth)
                        {
                            // A header byte of 0x83 has the top bit set, a run of (3 + 1) = 4
                            // pixels; 0x02 has it clear, so 3 raw pixels follow.
                            encode = _br.ReadByte();
                            // lower 7 bits of header determine count
                            count = (byte)((encode & 0x7F) + 1);
                            i = 0;
                        }

                        // RLE encoded
                        if ((encode & 0x80) != 0)
                        {
                            // The run's pixel is read only at the packet start; when the run
                            // continues from the previous row, the pixel read then is repeated.
                            if (i == 0)
                            {
                                _br.Read(pixel, 0, pixeldepth);
                            }
                            // copy pixel into buffer, up to the end of the line
                            while (i < (count * pixeldepth) && j < l)
                            {
                                // copy pixel component (RGB or RGBA)
                                linebuf[j] = pixel[i % pixeldepth];
                                j++;
                                i++;
                            }
                        }
                        else // raw packed
                        {
                            while (i < (count * pixeldepth) && j < l)
                            {
                                // Raw packets read one component per step, so i % pixeldepth
                                // tracks the position inside the current pixel across row breaks.
                                _br.Read(pixel, i % pixeldepth, 1);
                                linebuf[j] = pixel[i % pixeldepth];
                                j++;
                                i++;
                            }
                        }
                    }
                    // Saved so the next row resumes inside the same packet.
                    copied = i;

                    // process one line
                    Array.Copy(linebuf, 0, ImageData, imgindex, linewidth);

                    // advance to next line
                    imgindex += linestep;

                }

                Rectangle r = new Rectangle(0, 0, (int)Width, (int)Height);
                bmd = newBitmap.LockBits(r, ImageLockMode.ReadWrite, newBitmap.PixelFormat);
                bptr = bmd.Scan0;
                System.Runtime.InteropServices.Marshal.Copy(ImageData, 0, bptr, ImageData.Length);

                newBitmap.UnlockBits(bmd);

                frmMain.BitMapsList = new List<Bitmap>();
                frmMain.ImgsList = new List<frmMain.MipImage>();
                frmMain.mi.ImageData = ImageData;
                frmMain.ImgsList.Add(frmMain.mi);
                frmMain.BitMapsList.Add(newBitmap);
            }

            //We return the newBitmap, It could be in any TGA format, we have already making the job
            return newBitmap;
        }

    }
}
