/*
 * Reads and writes ROT texture containers: a big-endian-sized "FORM" chunk holding a "HEAD" chunk
 * (width, height, pixel type, mip count), then a "FORM"/"MIPS" chunk with one "FORM"/"MLVL" chunk
 * per mip level. ReadFromFile fills the shared static frmMain.ImgsList with the raw mip bytes and
 * sets frmMain.ddsloaded and frmMain.ddstype. Decompress then turns those bytes into
 * frmMain.BitMapsList, so it must run after a successful ReadFromFile. The two save methods do the
 * reverse, taking their data from frmMain.ImgsList (DXT) or frmMain.BitMapsList (TGA).
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.IO;

namespace RotViewer
{
    // data types stored in the HEAD chunk of ROT file
    enum ROTTYPE
    {
        /// <summary>
        /// Values as stored in the HEAD type field; DXT3 is one above DXT5, not between DXT1 and
        /// DXT5.
        /// </summary>
        TGA = 1024,
        DXT1 = 1028,
        DXT5 = 1029,
        DXT3 = 1030,
        /// <summary>
        /// These take the next implicit values, 1031, 1032 and 1033, and only the empty Compress
        /// switch refers to them.
        /// </summary>
        TGA_L2,
        TGA_LINX,
        RLE8
    }

    class ROTFile
    {
        /// <summary>
        /// One MLVL record as it is written out; the constructor sets the tag and makes size the
        /// length of the given array, which is stored by reference.
        /// </summary>
        public struct MLVL
        {
            public char[] mlvl;
            public int num;
            public int width;
            public int height;
            public byte[] data;
            public int size;
            public MLVL(int n, int w, int h, ref byte[] b) { mlvl = new char[4]; mlvl[0] = 'M'; mlvl[1] = 'L'; mlvl[2] = 'V'; mlvl[3] = 'L'; num = n; width = w; height = h; data = b; size = data.Length; }
        }
        /// <summary>
        /// Rebuilt by each save method before writing, so it only holds the levels of the latest
        /// save; Mlvl is the last record built.
        /// </summary>
        public List<MLVL> Mlvls;
        public MLVL Mlvl;
        private string ChunkName;
        private uint width;
        private uint height;
        private uint type;
        private uint mipmaps;
        private uint size;
        /// <summary>
        /// Each public method replaces these with a new reader or writer over the stream it is
        /// given; readers are never closed, so the stream stays open after a check.
        /// </summary>
        private BinaryReader _br;
        private BinaryWriter _bw;
        private PixelFormat PixFormat;
        public uint Width { get { return width; } }
        public uint Height { get { return height; } }
        /// <summary>
        /// Any type outside the four known values, including the implicit enum members, reports
        /// "Unknown ".
        /// </summary>
        public string SType
        {
            get
            {
                switch (type)
                {
                    case (uint)ROTTYPE.TGA: return "Contains TGA file";
                    case (uint)ROTTYPE.DXT1: return "Contains DXT1 file";
                    case (uint)ROTTYPE.DXT3: return "Contains DXT3 file";
                    case (uint)ROTTYPE.DXT5: return "Contains DXT5 file";
                    default: return "Unknown ";
                }
            }
        }
        public uint IType { get { return type; } }
        public uint MipMapsCount { get { return mipmaps; } }
        /// <summary>
        /// Only compares the first four bytes with "FORM"; the stream position is left just after
        /// them.
        /// </summary>
        public bool IsROTfile(Stream fn)
        {
            _br = new BinaryReader(fn);
            _br.BaseStream.Position = 0;
            string ver = new string(_br.ReadChars(4));
            if (ver != "FORM")
                return false;
            return true;
        }
        /// <summary>
        /// Offset 0x14 is FORM tag 4 + FORM size 4 + HEAD tag 4 + width 4 + height 4, so the int
        /// read there is the type field.
        /// </summary>
        public bool IsContainTGA(Stream fn)
        {
            _br = new BinaryReader(fn);
            _br.BaseStream.Position = 0x14;
            int t = _br.ReadInt32();

            if (t == (int)ROTTYPE.TGA)
                return true;
            return false;
        }
        /// <summary>
        /// True for any of the three DXT type values; reads the same field at 0x14 as IsContainTGA.
        /// </summary>
        public bool IsContainDDS(Stream fn)
        {
            _br = new BinaryReader(fn);
            _br.BaseStream.Position = 0x14;
            int t = _br.ReadInt32();

            if (t == (int)ROTTYPE.DXT1 || t == (int)ROTTYPE.DXT5 || t == (int)ROTTYPE.DXT3)
                return true;
            return false;
        }
        /// <summary>
        /// Returns an empty string for TGA or any unrecognised type.
        /// </summary>
        public string WhatDDSis(Stream fn)
        {
            _br = new BinaryReader(fn);
            _br.BaseStream.Position = 0x14;
            int t = _br.ReadInt32();
            string res;
            switch (t)
            {
                case (int)ROTTYPE.DXT1:
                    res = "DXT1";
                    break;
                case (int)ROTTYPE.DXT5:
                    res = "DXT5";
                    break;
                case (int)ROTTYPE.DXT3:
                    res = "DXT3";
                    break;
                default:
                    res = "";
                    break;
            }
            return res;
        }
        private string[] ChunkTypeStr = new string[] { "FORM", "HEAD", "MIPS", "MLVL" };

        /// <summary>
        /// Parses the whole file in one fixed order; any tag mismatch, or a level whose declared
        /// byte count is larger than the rest of the stream, returns false and leaves frmMain
        /// partly filled. The size fields are read but never used to skip chunks, so chunks must
        /// follow each other with nothing in between.
        /// </summary>
        public bool ReadFromFile(Stream fn)
        {
            _br = new BinaryReader(fn);
            _br.BaseStream.Position = 0;
            ChunkName = new string(_br.ReadChars(4));
            if (ChunkName != "FORM")
                return false;
            // FORM sizes are stored big-endian while every other number is read little-endian by
            // BinaryReader, hence the Swap.
            size = Swap(_br.ReadUInt32());  //  32+40*n
            ChunkName = new string(_br.ReadChars(4));
            if (ChunkName != "HEAD")
                return false;
            width = _br.ReadUInt32();       //  512      4
            height = _br.ReadUInt32();      //  512      4
            type = _br.ReadUInt32();        //  1029     4   =1024(TGA) =1028 (DXT1) =1029(DXT5)  =1030 (DXT3)
            mipmaps = _br.ReadUInt32();     //  1        4
            // Replaced here, before the MIPS chunk is checked, so an early failure still discards
            // the previously loaded levels.
            frmMain.ImgsList = new List<frmMain.MipImage>((int)mipmaps);
            ChunkName = new string(_br.ReadChars(4));   //'FORM'     4
            if (ChunkName != "FORM")
                return false;
            size = Swap(_br.ReadUInt32());              //           4
            ChunkName = new string(_br.ReadChars(4));   //'MIPS'     4
            if (ChunkName != "MIPS")
                return false;
            // start fill mipmaps
            for (int j = 0; j < mipmaps; j++)
            {
                ChunkName = new string(_br.ReadChars(4));       //'FORM'    4
                if (ChunkName != "FORM")
                    return false;
                size = Swap(_br.ReadUInt32());                  //          4
                ChunkName = new string(_br.ReadChars(4));       //'MLVL'    4
                if (ChunkName != "MLVL")
                    return false;
                frmMain.mi = new frmMain.MipImage();
                frmMain.mi.Num = _br.ReadUInt32();              //          4
                frmMain.mi.Width = _br.ReadUInt32();            //         512 4
                frmMain.mi.Height = _br.ReadUInt32();           //         512 4
                frmMain.mi.Size = _br.ReadUInt32();             //            4
                // Rejects a level before allocating when its claimed size exceeds the remaining
                // bytes, so a bad size cannot trigger a huge allocation.
                if (frmMain.mi.Size > _br.BaseStream.Length - _br.BaseStream.Position)
                {
                    // error
                    return false;
                }
                frmMain.mi.ImageData = new byte[frmMain.mi.Size];//       x   
                // Read may return fewer bytes than asked; a short read is treated as a failed
                // file.
                if (frmMain.mi.Size != _br.Read(frmMain.mi.ImageData, 0, (int)frmMain.mi.Size))
                {
                    // error
                    return false;
                }
                frmMain.ImgsList.Add(frmMain.mi);
            }

            // ddstype keeps the number from the format name (1, 3 or 5) and SaveToFileAsDDS maps
            // it back; 0 with ddsloaded false means TGA or unknown.
            if (type != (uint)ROTTYPE.TGA)
            {
                frmMain.ddsloaded = true;
                switch (type)
                {
                    case (int)ROTTYPE.DXT1: frmMain.ddstype = 1; break;
                    case (int)ROTTYPE.DXT5: frmMain.ddstype = 5; break;
                    case (int)ROTTYPE.DXT3: frmMain.ddstype = 3; break;
                    default: frmMain.ddsloaded = false; frmMain.ddstype = 0; break;
                }
            }
            else
            {
                frmMain.ddsloaded = false;
                frmMain.ddstype = 0;

            }
            return true;
        }


        /// <summary>
        /// Rewrites the loaded DXT levels unchanged, so it is refused unless a DXT file was read;
        /// the header width and height come from the first decoded bitmap.
        /// </summary>
        public bool SaveToFileAsDDS(Stream fn)
        {
            if (!frmMain.ddsloaded)
                return false;
            byte[] data;
            int total, i;
            total = 0;
            Mlvls = new List<MLVL>(frmMain.BitMapsList.Count);
            char[] chFORM = new char[] { 'F', 'O', 'R', 'M' };
            char[] chHEAD = new char[] { 'H', 'E', 'A', 'D' };
            char[] chMIPS = new char[] { 'M', 'I', 'P', 'S' };
            char[] chMLVL = new char[] { 'M', 'L', 'V', 'L' };
            _bw = new BinaryWriter(fn);
            _bw.Write(chFORM);
            // 20 is the HEAD chunk length after its size field: the HEAD tag plus four 4-byte
            // values.
            _bw.Write(Swap(32 - 12));
            _bw.Write(chHEAD);
            _bw.Write(frmMain.BitMapsList[0].Width);
            _bw.Write(frmMain.BitMapsList[0].Height);
            switch (frmMain.ddstype)
            {
                case 1: _bw.Write((int)ROTTYPE.DXT1); break;
                case 3: _bw.Write((int)ROTTYPE.DXT3); break;
                case 5: _bw.Write((int)ROTTYPE.DXT5); break;
                default:
                    return false;
            }
            _bw.Write(frmMain.ImgsList.Count);
            _bw.Write(chFORM);
            // First pass only measures, because the MIPS FORM size must be written before any
            // level. Each level adds its data plus 28 bytes (FORM, size, MLVL, and four ints);
            // e.g. two levels of 1000 and 250 bytes give 1028 + 278 + 4 for the MIPS tag = 1310.
            for (i = 0; i < frmMain.ImgsList.Count; i++)
            {
                data = frmMain.ImgsList[i].ImageData;
                Mlvl = new MLVL(i, (int)frmMain.ImgsList[i].Width, (int)frmMain.ImgsList[i].Height, ref data);
                total += Mlvl.size + 28;
                Mlvls.Add(Mlvl);
            }
            total += 4;
            _bw.Write(Swap((uint)total));
            _bw.Write(chMIPS);
            for (i = 0; i < frmMain.ImgsList.Count; i++)
            {
                _bw.Write(chFORM);
                // A level's FORM size counts the MLVL tag and four ints after it, so 1000 data
                // bytes give 1020.
                _bw.Write(Swap((uint)(Mlvls[i].size + 20)));
                _bw.Write(chMLVL);
                _bw.Write(Mlvls[i].num);
                _bw.Write(Mlvls[i].width);
                _bw.Write(Mlvls[i].height);
                _bw.Write(Mlvls[i].size);
                _bw.Write(Mlvls[i].data);
            }
            // Closing the writer also closes the stream passed in.
            _bw.Close();
            return true;
        }

        /// <summary>
        /// Writes every bitmap in frmMain.BitMapsList as an uncompressed 32-bit level, using the
        /// same layout and size arithmetic as SaveToFileAsDDS.
        /// </summary>
        public bool SaveToFileAsTGA(Stream fn)
        {
            byte[] data, tga;
            int i, total;
            total = 0;
            Mlvls = new List<MLVL>(frmMain.BitMapsList.Count);
            char[] chFORM = new char[] { 'F', 'O', 'R', 'M' };
            char[] chHEAD = new char[] { 'H', 'E', 'A', 'D' };
            char[] chMIPS = new char[] { 'M', 'I', 'P', 'S' };
            char[] chMLVL = new char[] { 'M', 'L', 'V', 'L' };
            _bw = new BinaryWriter(fn);
            _bw.Write(chFORM);
            _bw.Write(Swap(32 - 12));
            _bw.Write(chHEAD);
            _bw.Write(frmMain.BitMapsList[0].Width);
            _bw.Write(frmMain.BitMapsList[0].Height);
            _bw.Write((int)ROTTYPE.TGA);
            _bw.Write(frmMain.BitMapsList.Count);
            _bw.Write(chFORM);
            for (i = 0; i < frmMain.BitMapsList.Count; i++)
            {
                // The swap to BGRA and the 32-bit Flip reverse what Decompress does with TGA
                // levels, where the order of rows is inverted and red and blue are swapped.
                tga = frmMain.BitmapToByteArray(frmMain.BitMapsList[i]);
                convertToBGRA(ref tga);
                frmMain.Flip(out data, ref tga, frmMain.BitMapsList[i].Width, frmMain.BitMapsList[i].Height, 32);
                Mlvl = new MLVL(i, frmMain.BitMapsList[i].Width, frmMain.BitMapsList[i].Height, ref data);
                total += Mlvl.size + 28;
                Mlvls.Add(Mlvl);
            }
            total += 4;
            _bw.Write(Swap((uint)total));
            _bw.Write(chMIPS);
            for (i = 0; i < frmMain.BitMapsList.Count; i++)
            {
                _bw.Write(chFORM);
                _bw.Write(Swap((uint)(Mlvls[i].size + 20)));
                _bw.Write(chMLVL);
                _bw.Write(Mlvls[i].num);
                _bw.Write(Mlvls[i].width);
                _bw.Write(Mlvls[i].height);
                _bw.Write(Mlvls[i].size);
                _bw.Write(Mlvls[i].data);
            }
            _bw.Close();
            return true;
        }

        /// <summary>
        /// Swaps bytes 0 and 2 of every 4-byte pixel, turning RGBA into BGRA and back again; the
        /// length is expected to be a multiple of four, e.g. {1,2,3,4} becomes {3,2,1,4}.
        /// </summary>
        public void convertToBGRA(ref byte[] pixel)
        {
            byte tmp = 0;
            for (int i = 0; i < pixel.Length; i += 4)
            {
                tmp = pixel[i];
                pixel[i] = pixel[i + 2];
                pixel[i + 2] = tmp;
            }
        }

        /// <summary>
        /// Builds one bitmap per level from frmMain.ImgsList according to the type given; a type
        /// with no case leaves blank bitmaps. There must be at least one level, since element 0 is
        /// returned.
        /// </summary>
        public Bitmap Decompress(int _from)
        {
            Bitmap b = null;
            BitmapData bmd;
            IntPtr pNative;
            int total = 1;

            frmMain.BitMapsList = new List<Bitmap>((int)mipmaps);
            total = (int)MipMapsCount;

            // Format32bppRgb ignores the fourth byte, so with usealpha off the stored alpha has no
            // effect on the image.
            if (frmMain.usealpha)
                PixFormat = PixelFormat.Format32bppArgb;
            else
                PixFormat = PixelFormat.Format32bppRgb;
            int j;
            for (j = 0; j < total; j++)
            {
                b = new Bitmap((int)frmMain.ImgsList[j].Width, (int)frmMain.ImgsList[j].Height, PixFormat);
                frmMain.BitMapsList.Add(b);
            }
            switch (_from)
            {
                case (int)ROTTYPE.TGA:
                    {
                        // TGA rows are stored bottom-up; the loop copies rows from the end of the
                        // data backwards. With width 2 (8 bytes per row) and 24 bytes of data,
                        // rows start at offsets 16, 8 and 0.
                        int from, to, line;
                        byte[] res;
                        Rectangle rct;
                        for (int i = 0; i < total; i++)
                        {
                            res = new byte[frmMain.ImgsList[i].ImageData.Length];

                            from = frmMain.ImgsList[i].ImageData.Length - (int)frmMain.ImgsList[i].Width * 4;

                            to = 0;
                            for (line = 0; line < frmMain.ImgsList[i].Height; line++)
                            {
                                Array.Copy(frmMain.ImgsList[i].ImageData, from, res, to, (int)frmMain.ImgsList[i].Width * 4);
                                to += (int)frmMain.ImgsList[i].Width * 4;
                                from -= (int)frmMain.ImgsList[i].Width * 4;
                            }
                            convertToBGRA(ref res);

                            rct = new Rectangle(0, 0, (int)frmMain.ImgsList[i].Width, (int)frmMain.ImgsList[i].Height);
                            bmd = frmMain.BitMapsList[i].LockBits(rct, System.Drawing.Imaging.ImageLockMode.ReadWrite, frmMain.BitMapsList[i].PixelFormat);

                            pNative = bmd.Scan0;
                            // CopyLength keeps the copy within the locked buffer even if the level
                            // data is longer than the bitmap.
                            System.Runtime.InteropServices.Marshal.Copy(res, 0, pNative, CopyLength(res, bmd));
                            frmMain.BitMapsList[i].UnlockBits(bmd);

                        }
                    }
                    break;


                // The three DXT cases differ only in the last argument given to
                // DXTDecompress.decompressImage; the decoded pixels are then swapped to BGRA and,
                // only if loadflipped is set, passed through frmMain.Flip.
                case (int)ROTTYPE.DXT1:
                    for (int i = 0; i < total; i++)
                    {
                        byte[] res;

                        // dxt1 - 1
                        DXTDecompress.decompressImage(out res,
                                                    (int)frmMain.ImgsList[i].Width,
                                                    (int)frmMain.ImgsList[i].Height,
                                                    frmMain.ImgsList[i].ImageData,
                                                    1
                                                    );
                        convertToBGRA(ref res);
                        if (frmMain.loadflipped)
                        {
                            byte[] fliped;
                            frmMain.Flip(out fliped, ref res, (int)frmMain.ImgsList[i].Width, (int)frmMain.ImgsList[i].Height, 32);
                            res = fliped;
                        }
                        Rectangle rct;
                        rct = new Rectangle(0, 0, (int)frmMain.ImgsList[i].Width, (int)frmMain.ImgsList[i].Height);
                        bmd = frmMain.BitMapsList[i].LockBits(rct, System.Drawing.Imaging.ImageLockMode.ReadWrite, frmMain.BitMapsList[i].PixelFormat);
                        pNative = bmd.Scan0;

                        System.Runtime.InteropServices.Marshal.Copy(res, 0, pNative, CopyLength(res, bmd));
                        frmMain.BitMapsList[i].UnlockBits(bmd);
                    }
                    break;

                case (int)ROTTYPE.DXT5:
                    for (int i = 0; i < total; i++)
                    {
                        byte[] res;
                        DXTDecompress.decompressImage(out res,
                                                    (int)frmMain.ImgsList[i].Width,
                                                    (int)frmMain.ImgsList[i].Height,
                                                    frmMain.ImgsList[i].ImageData,
                                                    4
                                                    );
                        convertToBGRA(ref res);
                        if (frmMain.loadflipped)
                        {
                            byte[] fliped;
                            frmMain.Flip(out fliped, ref res, (int)frmMain.ImgsList[i].Width, (int)frmMain.ImgsList[i].Height, 32);
                            res = fliped;
                        }

                        Rectangle rct;
                        rct = new Rectangle(0, 0, (int)frmMain.ImgsList[i].Width, (int)frmMain.ImgsList[i].Height);
                        bmd = frmMain.BitMapsList[i].LockBits(rct, System.Drawing.Imaging.ImageLockMode.ReadWrite, frmMain.BitMapsList[i].PixelFormat);
                        pNative = bmd.Scan0;
                        System.Runtime.InteropServices.Marshal.Copy(res, 0, pNative, CopyLength(res, bmd));
                        frmMain.BitMapsList[i].UnlockBits(bmd);
                    }
                    break;

                case (int)ROTTYPE.DXT3:
                    for (int i = 0; i < total; i++)
                    {
                        byte[] res;

                        DXTDecompress.decompressImage(out res,
                                                    (int)frmMain.ImgsList[i].Width,
                                                    (int)frmMain.ImgsList[i].Height,
                                                    frmMain.ImgsList[i].ImageData,
                                                    2
                                                    );

                        convertToBGRA(ref res);

                        if (frmMain.loadflipped)
                        {
                            byte[] fliped;
                            frmMain.Flip(out fliped, ref res, (int)frmMain.ImgsList[i].Width, (int)frmMain.ImgsList[i].Height, 32);
                            res = fliped;
                        }
                        Rectangle rct;
                        rct = new Rectangle(0, 0, (int)frmMain.ImgsList[i].Width, (int)frmMain.ImgsList[i].Height);
                        bmd = frmMain.BitMapsList[i].LockBits(rct, System.Drawing.Imaging.ImageLockMode.ReadWrite, frmMain.BitMapsList[i].PixelFormat);
                        pNative = bmd.Scan0;
                        System.Runtime.InteropServices.Marshal.Copy(res, 0, pNative, CopyLength(res, bmd));

                        frmMain.BitMapsList[i].UnlockBits(bmd);

                    }
                    break;
            }

            // Callers get the largest level for display, while every level stays in
            // frmMain.BitMapsList for saving.
            return frmMain.BitMapsList[0];
        }

        private void Compress(int _to)
        {
            switch (_to)
            {
                case (int)ROTTYPE.TGA: break;
                case (int)ROTTYPE.TGA_L2: break;
                case (int)ROTTYPE.TGA_LINX: break;
                case (int)ROTTYPE.RLE8: break;
                case (int)ROTTYPE.DXT1: break;
                case (int)ROTTYPE.DXT5: break;
                case (int)ROTTYPE.DXT3: break;
            }
        }

        /// <summary>
        /// Bytes that fit in the locked bits: e.g. a 4×4 32-bit bitmap with stride 16 holds 64, so
        /// a 100-byte source copies 64. Abs covers a negative stride for bottom-up data.
        /// </summary>
        private static int CopyLength(byte[] src, BitmapData bmd)
        {
            long capacity = (long)Math.Abs(bmd.Stride) * bmd.Height;
            return (int)Math.Min((long)src.Length, capacity);
        }

        /// <summary>
        /// Reverses the byte order of a 32-bit value, e.g. 0x00000014 becomes 0x14000000,
        /// converting between big-endian FORM sizes and the machine's little-endian order.
        /// </summary>
        private uint Swap(uint _Data)
        {
            return (_Data & 0xff) << 24 | (_Data & 0xff00) << 8 | (_Data & 0xff0000) >> 8 | (_Data & 0xff000000) >> 24;
        }
    }
}
