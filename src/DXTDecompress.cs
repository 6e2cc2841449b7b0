using System;

namespace RotViewer
{
    class DXTDecompress
    {
        /// <summary>
        /// Decodes DXT blocks into width*height*4 bytes in R,G,B,A order, rows top first.
        /// flags: 1 - DXT1 (8 bytes a block), 2 - DXT3, 4 - DXT5 (16 bytes a block).
        /// Blocks are stored in rows of 4x4 pixels, pixels outside the image are skipped.
        /// </summary>
        public static void decompressImage(out byte[] rgba, int width, int height, byte[] blocks, int flags)
        {
            rgba = new byte[width * height * 4];
            int blocksize = (flags & 1) != 0 ? 8 : 16;
            int pos = 0;
            byte[] pixels = new byte[64];
            for (int y = 0; y < height; y += 4)
            {
                for (int x = 0; x < width; x += 4)
                {
                    // the colour block is the last 8 bytes of a block
                    DecodeColours(pixels, blocks, pos + blocksize - 8, (flags & 1) != 0);
                    if ((flags & 2) != 0)
                    {
                        DecodeExplicitAlpha(pixels, blocks, pos);
                    }
                    if ((flags & 4) != 0)
                    {
                        DecodeInterpolatedAlpha(pixels, blocks, pos);
                    }
                    for (int py = 0; py < 4 && y + py < height; py++)
                    {
                        for (int px = 0; px < 4 && x + px < width; px++)
                        {
                            Array.Copy(pixels, (py * 4 + px) * 4, rgba, ((y + py) * width + x + px) * 4, 4);
                        }
                    }
                    pos += blocksize;
                }
            }
        }

        //two RGB565 colours and 2-bit index per pixel
        private static void DecodeColours(byte[] pixels, byte[] blocks, int pos, bool dxt1)
        {
            int c0 = blocks[pos] | (blocks[pos + 1] << 8);
            int c1 = blocks[pos + 2] | (blocks[pos + 3] << 8);
            byte[] palette = new byte[16];
            Unpack565(c0, palette, 0);
            Unpack565(c1, palette, 4);
            for (int i = 0; i < 3; i++)
            {
                if (dxt1 && c0 <= c1)
                {
                    // three colours, index 3 is transparent black
                    palette[8 + i] = (byte)((palette[i] + palette[4 + i]) / 2);
                    palette[12 + i] = 0;
                }
                else
                {
                    palette[8 + i] = (byte)((2 * palette[i] + palette[4 + i]) / 3);
                    palette[12 + i] = (byte)((palette[i] + 2 * palette[4 + i]) / 3);
                }
            }
            palette[3] = palette[7] = palette[11] = 255;
            palette[15] = (byte)(dxt1 && c0 <= c1 ? 0 : 255);
            for (int i = 0; i < 16; i++)
            {
                int idx = (blocks[pos + 4 + i / 4] >> (2 * (i % 4))) & 3;
                Array.Copy(palette, idx * 4, pixels, i * 4, 4);
            }
        }

        private static void Unpack565(int c, byte[] palette, int at)
        {
            int r = (c >> 11) & 0x1f;
            int g = (c >> 5) & 0x3f;
            int b = c & 0x1f;
            palette[at] = (byte)((r << 3) | (r >> 2));
            palette[at + 1] = (byte)((g << 2) | (g >> 4));
            palette[at + 2] = (byte)((b << 3) | (b >> 2));
        }

        //DXT3 - 4 bits of alpha per pixel, low nibble first
        private static void DecodeExplicitAlpha(byte[] pixels, byte[] blocks, int pos)
        {
            for (int i = 0; i < 16; i++)
            {
                int a = (blocks[pos + i / 2] >> (4 * (i % 2))) & 0x0f;
                pixels[i * 4 + 3] = (byte)(a * 17);
            }
        }

        //DXT5 - two alpha values and 3-bit index per pixel
        private static void DecodeInterpolatedAlpha(byte[] pixels, byte[] blocks, int pos)
        {
            int a0 = blocks[pos];
            int a1 = blocks[pos + 1];
            int[] values = new int[8];
            values[0] = a0;
            values[1] = a1;
            if (a0 > a1)
            {
                for (int i = 1; i < 7; i++)
                {
                    values[i + 1] = ((7 - i) * a0 + i * a1) / 7;
                }
            }
            else
            {
                for (int i = 1; i < 5; i++)
                {
                    values[i + 1] = ((5 - i) * a0 + i * a1) / 5;
                }
                values[6] = 0;
                values[7] = 255;
            }
            ulong bits = 0;
            for (int i = 7; i >= 2; i--)
            {
                bits = (bits << 8) | blocks[pos + i];
            }
            for (int i = 0; i < 16; i++)
            {
                pixels[i * 4 + 3] = (byte)values[(int)((bits >> (3 * i)) & 7)];
            }
        }
    }
}
