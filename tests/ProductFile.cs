/*
 * Builds product files in memory as big-endian bytes through chained H, W and T calls; Write then
 * puts a fixed header and symbology block around one packet and saves the result to a folder.
 * Radial and Raster build packets whose rows are run-length bytes made by Runs, and the tests pass
 * them level functions that place the echoes.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PUPRadar.Tests
{
    /// <summary>
    /// Writes small PUP product files, big-endian, laid out as ReadFileHeader and the packet readers read them: the
    /// 18-byte message header, the 102-byte product description block, then the symbology block (at halfword 60) with
    /// one layer.
    /// </summary>
    public class ProductFile
    {
        public const float Lat = 30, Lon = 114;
        public const int Site = 9270, ScanDate = 20801, ScanTime = 3600; // 2026-12-13 01:00 UTC

        private readonly List<byte> bytes = new List<byte>();

        public int Length { get { return bytes.Count; } }

        /// <summary>
        /// Each int is written as its low 16 bits, high byte first, so -1 gives FF FF and 0x8000
        /// gives 80 00.
        /// </summary>
        public ProductFile H(params int[] halfwords)
        {
            foreach (int h in halfwords) { bytes.Add((byte)(h >> 8)); bytes.Add((byte)h); }
            return this;
        }

        public ProductFile W(int word) { return H(word >> 16, word); }

        /// <summary>
        /// Each char becomes one byte (its low eight bits), so only ASCII text comes out as
        /// written.
        /// </summary>
        public ProductFile T(string text)
        {
            foreach (char c in text) bytes.Add((byte)c);
            return this;
        }

        public static string Write(string dir, string name, int code, ProductFile layer, int[] levels = null, int prodef4 = 0)
        {
            // These halfwords make 18 bytes; together with the next three lines the head comes to
            // 120 bytes, so the symbology offset of 60 counts halfwords.
            ProductFile f = new ProductFile().H(code, ScanDate).W(ScanTime).W(0).H(Site, 0, 1);
            f.H(-1).W((int)(Lat * 1000)).W((int)(Lon * 1000)).H(100, code, 2, 21, 1, 1, ScanDate).W(ScanTime);
            f.H(ScanDate).W(ScanTime).H(0, 0, 1, 5).H(levels ?? new int[16]).H(prodef4, 0, 0, 0, 0, 0, 0, 0);
            // An offset of 0 writes a file without a symbology block.
            f.W(layer == null ? 0 : 60).W(0).W(0);
            if (layer != null)
            {
                // The block length counts its own 16 header bytes plus the packet, so a 40-byte
                // packet gives 56.
                f.H(-1, 1).W(16 + layer.Length).H(1, -1).W(layer.Length);
                f.bytes.AddRange(layer.bytes);
            }
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, f.bytes.ToArray());
            return path;
        }

        /// <summary>A radial packet of 360 one-degree radials; level(azimuth, bin).</summary>
        public static ProductFile Radial(int bins, Func<int, int, int> level)
        {
            ProductFile p = new ProductFile().H(0xaf1f, 0, bins, 0, 0, 999, 360);
            for (int az = 0; az < 360; az++)
            {
                List<byte> runs = Runs(bins, bin => level(az, bin));
                // An odd run count gets a zero byte so that each radial ends on a halfword; the
                // first halfword then counts halfwords. For example, 230 bins of one level make 16
                // run bytes, which gives 8.
                if (runs.Count % 2 == 1) runs.Add(0);
                p.H(runs.Count / 2, az * 10, 10).bytes.AddRange(runs);
            }
            return p;
        }

        /// <summary>A raster packet of rows x rows cells; level(row, column), row 0 to the north.</summary>
        public static ProductFile Raster(int rows, Func<int, int, int> level)
        {
            ProductFile p = new ProductFile().H(0xba0f, 0x8000, 0x00c0, 0, 0, 1, 0, 1, 0, rows, 2);
            for (int row = 0; row < rows; row++)
            {
                List<byte> runs = Runs(rows, col => level(row, col));
                // Unlike radials, each raster row gives its run count in bytes and is not padded.
                p.H(runs.Count).bytes.AddRange(runs);
            }
            return p;
        }

        private static List<byte> Runs(int count, Func<int, int> level)
        {
            List<byte> runs = new List<byte>();
            for (int i = 0; i < count; )
            {
                int v = level(i), n = 0;
                while (i < count && n < 15 && level(i) == v) { i++; n++; }
                // The count goes in the high nibble and the level in the low one, so a run stops
                // at 15 cells and levels must stay within 0 to 15.
                runs.Add((byte)(n << 4 | v));
            }
            return runs;
        }
    }
}
