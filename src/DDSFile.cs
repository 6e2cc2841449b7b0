/*
 * Loads a DDS texture compressed as DXT1, DXT3 or DXT5 and turns its mip levels into bitmaps.
 * LoadFromFileWithMIPs has ReadHeader parse the 128-byte header and picks the format from the
 * FourCC code. It then cuts the bytes that follow into one compressed buffer per mip level in
 * frmMain.ImgsList. Decompress must run afterwards: it decodes those buffers through
 * DXTDecompress, swaps red and blue, optionally flips rows, and copies the pixels into new bitmaps
 * in frmMain.BitMapsList. The frmMain fields mi, ddstype, usealpha and loadflipped carry shared
 * state between these steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;

namespace RotViewer
{
    // compressed formats of DDS file, 0 is not DXT
    enum EGPixelFormat : byte
    {
        /// <summary>
        /// The values are the digit of the matching FourCC code and are the same numbers
        /// LoadFromFileWithMIPs and GetFormat store in frmMain.ddstype; the format field holds them
        /// as a byte.
        /// </summary>
        DXT1 = 1,
        DXT3 = 3,
        DXT5 = 5
    }

    class DDSFile
    {
        /*==============Flags Values===============*/

        private const uint DDPF_ALPHAPIXELS = 0x00000001;
        private const uint DDPF_FOURCC = 0x00000004;
        private const uint DDPF_RGB = 0x00000040;

        private const uint DDSD_CAPS = 0x00000001;
        private const uint DDSD_HEIGHT = 0x00000002;
        private const uint DDSD_WIDTH = 0x00000004;
        private const uint DDSD_PITCH = 0x00000008;

        private const uint DDSD_PIXELFORMAT = 0x00001000;
        private const uint DDSD_MIPMAPCOUNT = 0x00020000;
        private const uint DDSD_LINEARSIZE = 0x00080000;
        private const uint DDSD_DEPTH = 0x00800000;

        private const uint DDSCAPS_COMPLEX = 0x00000008;
        private const uint DDSCAPS_TEXTURE = 0x00001000;
        private const uint DDSCAPS_MIPMAP = 0x00400000;
        private const uint DDSCAPS2_VOLUME = 0x00200000;
        private const uint DDSCAPS2_CUBEMAP = 0x00000200;

        private const uint DDSCAPS2_CUBEMAP_POSITIVEX = 0x00000400;
        private const uint DDSCAPS2_CUBEMAP_NEGATIVEX = 0x00000800;
        private const uint DDSCAPS2_CUBEMAP_POSITIVEY = 0x00001000;
        private const uint DDSCAPS2_CUBEMAP_NEGATIVEY = 0x00002000;
        private const uint DDSCAPS2_CUBEMAP_POSITIVEZ = 0x00004000;
        private const uint DDSCAPS2_CUBEMAP_NEGATIVEZ = 0x00008000;
        private const uint DDSCAPS2_CUBEMAP_ALL_FACES = 0xFC00;
        /*==========================================*/

        /*===============Structures=================*/

        /* DDS file header */
        public struct DDSHeader
        {
            /// <summary>
            /// Fields are declared in file order, and ReadHeader fills them in exactly this
            /// sequence: the 4-byte magic plus 124 bytes of header, so the first mip level starts
            /// at offset 128.
            /// </summary>
            public uint dwMagic;			//4 bytes
            public uint dwSize;		        //4 bytes
            public uint dwFlags;                    //4 bytes
            public uint dwHeight;                   //4 bytes
            public uint dwWidth;                    //4 bytes


            public uint dwPitchOrLinearSize;        //4 bytes
            public uint dwDepth;                    //4 bytes
            public uint dwMipMapCount;              //4 bytes
            public uint[] dwReserved;           //11 DWORDS = 44 bytes

            public ddpfPixelFormat ddpfPixelFormat;                                                    //32 bytes
            public ddsCaps ddsCaps;                                                            //16 bytes
            public uint dwReserved2;
        }

        public struct ddpfPixelFormat
        {
            public uint dwSize; 	// size structure is 32 bytes
            public uint dwFlags; 	// pixel format flags         4bytes
            public uint dwFourCC; 	//                            4 bytes
            public uint dwRGBBitCount; //                        4 bytes

            /* The following are all 4 bytes*/
            public uint dwRBitMask;
            public uint dwGBitMask;
            public uint dwBBitMask;
            public uint dwRGBAlphaBitMask;
        }

        public struct ddsCaps
        {
            public uint dwCaps1; 	// 4 bytes
            public uint dwCaps2; 	// 4 bytes
            public uint[] Reserved;
        }
 
        public DDSHeader ddsHeader; //declaring the struct for reading and writing DDS

        private uint width;
        private uint height;
        private uint depth;
        private byte format = 0;
        /// <summary>
        /// Mip count from the header, raised to 1 when the header says 0; Decompress uses it to
        /// decide how many levels to turn into bitmaps.
        /// </summary>
        private uint nMipMaps;

        //variables for holding data
        private byte[] ImageData;
        private byte[] CompressedImageData;
        /// <summary>
        /// Each bitmap Decompress creates is assigned here in turn, so after it runs this is the
        /// last level it created, the smallest one.
        /// </summary>
        private Bitmap bm;


        private BinaryReader _br;

        public Bitmap GetBitmap
        {
            get
            {
                return bm;
            }
        }

        /// <summary>
        /// Reports the header count as adjusted at load time, not the number of levels actually
        /// read, which can be smaller when the stream is short.
        /// </summary>
        public string Nmipmaps
        {
            get
            {
                return nMipMaps.ToString();
            }
        }

        /// <summary>
        /// Packs four characters little-endian with c0 in the lowest byte, so the result equals a
        /// FourCC read from the file with ReadInt32: MKFOURCC('D','X','T','1') matches the bytes D,
        /// X, T, 1 in that order.
        /// </summary>
        public uint MKFOURCC(char c0, char c1, char c2, char c3)
        {
            return ((uint)c0 | ((uint)c1 << 8) | ((uint)c2 << 16) | ((uint)c3 << 24));
        }

        public bool saveDDS(string fileName,bool allowOverwrite=true)
        {

            return true;
        }


        //Method to read the image data of all MIP levels
        public bool LoadFromFileWithMIPs(Stream st)
        {
            // The reader is never disposed here, so st stays open for the caller.
            _br = new BinaryReader(st);
            ddsHeader = new DDSHeader();

            // When the header can't be read the method returns false without touching
            // frmMain.ImgsList or the size fields.
            if (ReadHeader(_br))
            {
            
                width = ddsHeader.dwWidth;
                height = ddsHeader.dwHeight;
                depth = ddsHeader.dwDepth;
                nMipMaps = ddsHeader.dwMipMapCount;
                // nMipMaps is unsigned, so this only catches a count of 0; a single level is then
                // read.
                if (nMipMaps <= 0)
                {
                    nMipMaps = 1;
                }
                int num = (int)Math.Min(nMipMaps, (uint)int.MaxValue);
                frmMain.ImgsList = new List<frmMain.MipImage>();
                // Depth multiplies the block count below, so 0 is treated as 1 to avoid a
                // zero-sized level.
                if (depth == 0)
                {
                    depth = 1;
                }
                if (num <= 0)
                {
                    num = 1;
                }
                // Any other FourCC leaves format at 0 and ddstype unchanged; sizes are then
                // computed as for 16-byte blocks.
                if (ddsHeader.ddpfPixelFormat.dwFourCC == MKFOURCC('D', 'X', 'T', '1'))
                {
                    format = (byte)EGPixelFormat.DXT1;
                    frmMain.ddstype = 1;
                }

                else if (ddsHeader.ddpfPixelFormat.dwFourCC == MKFOURCC('D', 'X', 'T', '3'))
                {
                    format = (byte)EGPixelFormat.DXT3;
                    frmMain.ddstype = 3;
                }

                else if (ddsHeader.ddpfPixelFormat.dwFourCC == MKFOURCC('D', 'X', 'T', '5'))
                {
                    format = (byte)EGPixelFormat.DXT5;
                    frmMain.ddstype = 5;
                }
 
                else
                {
                    format = 0;
                }


                // Each pass reads one level and halves width and height after it, until num runs
                // out, the 1x1 level is reached or the stream lacks the bytes for the next level.
                while (num > 0)
                {
                    long a = 0;
                    // mi is filled and added for every level; its Width and Height are the level
                    // size Decompress later uses for the bitmap.
                    frmMain.mi.Width = width;
                    frmMain.mi.Height = height;
                    // Counts 4x4 blocks, rounding partial blocks up: a 256x128 level gives
                    // (259>>2)*(131>>2) = 64*32 = 2048 blocks, and a 2x1 level still gives 1
                    // block.
                    a += (((long)width + 3) >> 2) * (((long)height + 3) >> 2) * depth;
                    if (format == (byte)EGPixelFormat.DXT1)
                    {
                        // DXT1 blocks are 8 bytes, so 2048 blocks need 16384 bytes.
                        a = a * 8;
                    }
                    else
                    {
                        // DXT3, DXT5 and unrecognized formats use 16 bytes per block: 2048 blocks
                        // need 32768 bytes.
                        a = a * 16;
                    }

                    // A truncated file ends the chain early, so ImgsList can hold fewer levels
                    // than nMipMaps says; the method still returns true.
                    if (a > _br.BaseStream.Length - _br.BaseStream.Position)
                    {
                        break;
                    }

                    frmMain.mi.ImageData = new byte[a];
                    _br.Read(frmMain.mi.ImageData, 0, (int)a);
                    frmMain.ImgsList.Add(frmMain.mi);

                    // the 1x1 level is the last one
                    if (width == 1 && height == 1)
                    {
                        break;
                    }
                    
                    // Each side stops at 1 while the other keeps halving: 4x2 becomes 2x1, then
                    // 1x1, where the loop breaks.
                    if (width > 1)
                    {
                        width = width >> 1;
                    }
                    if (height > 1)
                    {
                        height = height >> 1;
                    }
                    num--;
                }
                // True even if no level fit in the stream and ImgsList is empty.
                return true;

            }

            return false;
        }
        //end LoadFromFileWithMIPs
         
        //Method for checking the proper file is a dds file

        public bool IsDDSFile(Stream st)
        {
            _br = new BinaryReader(st);
            _br.BaseStream.Position = 0;


            // ReadInt32 throws if fewer than four bytes remain; this method doesn't catch it.
            int w = _br.ReadInt32();

            if (w != MKFOURCC('D', 'D', 'S', ' '))
            {
                return false;
            }
            return true;
        }
        //end Checking method

        //Reading the header
        public bool ReadHeader(System.IO.BinaryReader _br)
        {
            try
            {

                // Always reads from offset 0, so an earlier read, such as the one in IsDDSFile,
                // doesn't shift the fields.
                _br.BaseStream.Position = 0;
                ddsHeader.dwMagic = (uint)_br.ReadInt32();
                ddsHeader.dwSize = (uint)_br.ReadInt32();
                ddsHeader.dwFlags = (uint)_br.ReadInt32();
                ddsHeader.dwHeight = (uint)_br.ReadInt32();
                ddsHeader.dwWidth = (uint)_br.ReadInt32();
                ddsHeader.dwPitchOrLinearSize = (uint)_br.ReadInt32();
                ddsHeader.dwDepth = (uint)_br.ReadInt32();
                ddsHeader.dwMipMapCount = (uint)_br.ReadInt32();
                ddsHeader.dwReserved = new uint[11];
                for (int i = 0; i < 11; i++)
                {
                    ddsHeader.dwReserved[i] = (uint)_br.ReadInt32();
                }
                ddsHeader.ddpfPixelFormat.dwSize = (uint)_br.ReadInt32();
                ddsHeader.ddpfPixelFormat.dwFlags = (uint)_br.ReadInt32();
                ddsHeader.ddpfPixelFormat.dwFourCC = (uint)_br.ReadInt32();
                ddsHeader.ddpfPixelFormat.dwRGBBitCount = (uint)_br.ReadInt32();
                ddsHeader.ddpfPixelFormat.dwRBitMask = (uint)_br.ReadInt32();
                ddsHeader.ddpfPixelFormat.dwGBitMask = (uint)_br.ReadInt32();
                ddsHeader.ddpfPixelFormat.dwBBitMask = (uint)_br.ReadInt32();
                ddsHeader.ddpfPixelFormat.dwRGBAlphaBitMask = (uint)_br.ReadInt32();
                ddsHeader.ddsCaps.dwCaps1 = (uint)_br.ReadInt32();
                ddsHeader.ddsCaps.dwCaps2 = (uint)_br.ReadInt32();
                ddsHeader.ddsCaps.Reserved = new uint[2];
                ddsHeader.ddsCaps.Reserved[0] = (uint)_br.ReadInt32();
                ddsHeader.ddsCaps.Reserved[1] = (uint)_br.ReadInt32();
                // After this read the stream sits at offset 128, where LoadFromFileWithMIPs starts
                // reading the first level.
                ddsHeader.dwReserved2 = (uint)_br.ReadInt32();
                return true;
            }
            catch
            {

                // Any exception, such as EndOfStreamException on a file shorter than 128 bytes,
                // becomes false; fields already read stay in ddsHeader.
                return false;
            }
        }
        //end ReadHeader

        //convert buffer to ARGB
        public void convertToARGB(ref byte[] pixel)
        {
            // Swaps bytes 0 and 2 of every 4-byte pixel in place, so R,G,B,A becomes B,G,R,A, the
            // byte order a 32bpp GDI+ bitmap holds in memory; it expects a length that is a
            // multiple of 4.
            byte temp = 0;
            for (int i = 0; i < pixel.Length; i += 4)
            {

                temp = pixel[i];
                pixel[i] = pixel[i + 2];
                pixel[i + 2] = temp;

            }
        }

        /// <summary>
        /// Maps format back to a label and also stores the matching number in frmMain.ddstype; an
        /// unrecognized format returns "DDS" and leaves ddstype as it was.
        /// </summary>
        public string GetFormat()
        {
            string fmt;
            switch (format)
            {
                case (byte)EGPixelFormat.DXT1:
                    fmt = "DXT1";
                    frmMain.ddstype = 1;
                    break;
                case (byte)EGPixelFormat.DXT3:
                    fmt = "DXT3";
                    frmMain.ddstype = 3;
                    break;
                case (byte)EGPixelFormat.DXT5:
                    fmt = "DXT5";
                    frmMain.ddstype = 5;
                    break;
                default:
                    fmt = "DDS";
                    break;
            }

            return fmt;
        }
        
        /// <summary>
        /// Must run after LoadFromFileWithMIPs, since it reads frmMain.ImgsList and the format and
        /// nMipMaps fields that the load sets.
        /// </summary>
        public void Decompress()
        {
            int i = 0;
            byte[] ImgData;
            BitmapData bmd;
            IntPtr bptr;

            PixelFormat pxf;

            if (frmMain.usealpha)
            {
                pxf = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
            }
            else 
            {
                pxf = System.Drawing.Imaging.PixelFormat.Format32bppRgb;
            }

            // i is one more than the number of levels to convert: 2 gives a single bitmap for a
            // plain texture.
            if (nMipMaps == 1)  //TEXTURE
            {
                i = 2;
            }
            else                // MIP levels
            {
                i = (int)Math.Min(nMipMaps, (uint)int.MaxValue);

            }
            // The cap keeps i - 1 within the levels actually read: a header saying 9 levels with
            // only 3 read gives i = min(9, 4) = 4 and 3 bitmaps.
            i = Math.Min(i, frmMain.ImgsList.Count + 1);
            frmMain.BitMapsList = new List<Bitmap>(Math.Max(i, 0));

            // All bitmaps are created first so the decode loops below can index BitMapsList by
            // level.
            for (int j = 0; j < (i - 1); j++)
            {
                bm = new Bitmap((int)frmMain.ImgsList[j].Width, (int)frmMain.ImgsList[j].Height, pxf);
                frmMain.BitMapsList.Add(bm);
            }


            switch (format)
            {
                case (byte)EGPixelFormat.DXT1:
                    for (int j = 0; j < (i - 1); j++)
                    {

                        // The three cases differ only in the last argument passed to
                        // decompressImage; the code after it treats the returned buffer as 32 bits
                        // per pixel.
                        DXTDecompress.decompressImage(out ImgData, (int)frmMain.ImgsList[j].Width, (int)frmMain.ImgsList[j].Height, frmMain.ImgsList[j].ImageData, 1);

                        convertToARGB(ref ImgData);

                        //Flip the image up-down
						if (frmMain.loadflipped) 
						{
							byte[] Result;
							frmMain.Flip(out Result, ref ImgData, (int)frmMain.ImgsList[j].Width, (int)frmMain.ImgsList[j].Height, 32);
                        
							ImgData = Result; // result to Imgdata
						}


                        Rectangle r = new Rectangle(0, 0, (int)frmMain.ImgsList[j].Width, (int)frmMain.ImgsList[j].Height);
                        // The bitmap is locked in its own 32-bit pixel format, whose rows have no
                        // padding, so the whole buffer can be copied to Scan0 in one call.
                        bmd = frmMain.BitMapsList[j].LockBits(r, ImageLockMode.ReadWrite, frmMain.BitMapsList[j].PixelFormat);
                        bptr = bmd.Scan0;
                        System.Runtime.InteropServices.Marshal.Copy(ImgData, 0, bptr, ImgData.Length);

                        frmMain.BitMapsList[j].UnlockBits(bmd);
                    }
                    break;

                case (byte)EGPixelFormat.DXT3:
                    for (int j = 0; j < (i - 1); j++)
                    {

                        DXTDecompress.decompressImage(out ImgData, (int)frmMain.ImgsList[j].Width, (int)frmMain.ImgsList[j].Height, frmMain.ImgsList[j].ImageData, 2);

                        convertToARGB(ref ImgData);

                        //Flip the image up-down
							if (frmMain.loadflipped) 
							{
								byte[] Result;
								frmMain.Flip(out Result, ref ImgData, (int)frmMain.ImgsList[j].Width, (int)frmMain.ImgsList[j].Height, 32);
                        
								ImgData = Result;
							}


                        Rectangle r = new Rectangle(0, 0, (int)frmMain.ImgsList[j].Width, (int)frmMain.ImgsList[j].Height);
                        bmd = frmMain.BitMapsList[j].LockBits(r, ImageLockMode.ReadWrite, frmMain.BitMapsList[j].PixelFormat);
                        bptr = bmd.Scan0;
                        System.Runtime.InteropServices.Marshal.Copy(ImgData, 0, bptr, ImgData.Length);

                        frmMain.BitMapsList[j].UnlockBits(bmd);
                    }
                    break;

                case (byte)EGPixelFormat.DXT5:
                    for (int j = 0; j < (i - 1); j++)
                    {

                        DXTDecompress.decompressImage(out ImgData, (int)frmMain.ImgsList[j].Width, (int)frmMain.ImgsList[j].Height, frmMain.ImgsList[j].ImageData, 4);

                        convertToARGB(ref ImgData);

                        //Flip the image up-down
							if (frmMain.loadflipped) 
							{
								byte[] Result;
								frmMain.Flip(out Result, ref ImgData, (int)frmMain.ImgsList[j].Width, (int)frmMain.ImgsList[j].Height, 32);
                        
								ImgData = Result;
							}


                        Rectangle r = new Rectangle(0, 0, (int)frmMain.ImgsList[j].Width, (int)frmMain.ImgsList[j].Height);
                        bmd = frmMain.BitMapsList[j].LockBits(r, ImageLockMode.ReadWrite, frmMain.BitMapsList[j].PixelFormat);
                        bptr = bmd.Scan0;
                        System.Runtime.InteropServices.Marshal.Copy(ImgData, 0, bptr, ImgData.Length);

                        frmMain.BitMapsList[j].UnlockBits(bmd);
                    }
                    break;
            }

        }//end decompress
    }
}
