using System.IO;
using System.Text;
using LoadHalo2MapC;

namespace Tests
{
    /// <summary>
    /// Writes a small map file in the layout that Halo2Map.LoadH2Map and Form1 read: a scnr
    /// whose BSP list holds the two sbsp tags, each BSP with two floats at +0x2C, a vehi whose
    /// meta holds a dependency, a null dependency, a lone ID and a reflexive, and two string ids.
    /// </summary>
    static class TestMap
    {
        public const int Magic = 0x10000000;
        public const int IndexOffset = 1024;
        public const int IndexSize = 32 + 4 * 16;
        public const int ScnrMeta = IndexOffset + IndexSize;
        public const int BspOneMeta = ScnrMeta + 540 + 2 * 68;
        public const int BspTwoMeta = BspOneMeta + 64;
        public const int VehiMeta = BspTwoMeta + 64;
        public const int FileTable = VehiMeta + 48;
        public const int StringIndex = 4096;
        public const int StringTable = 4608;
        public static readonly string[] Classes = { "scnr", "sbsp", "sbsp", "vehi" };
        public static readonly string[] Paths = { "scenarios\\test", "bsp\\one", "bsp\\two", "vehicles\\banshee" };
        public static readonly int[] Metas = { ScnrMeta, BspOneMeta, BspTwoMeta, VehiMeta };
        public static readonly int[] Sizes = { BspOneMeta - ScnrMeta, 64, 64, 48 };
        public static readonly float[] Floats = { 1.5f, 2.5f, 3.25f, 4.75f };

        /// <summary>Tag IDs have bytes above 0x7F, as real ones do.</summary>
        public static int Id(int tag)
        {
            return unchecked((int)0xE1A00000) + tag;
        }

        /// <summary>Writes the map and loads it as Form1's Open Map does.</summary>
        public static H2Map.Halo2Map Load()
        {
            H2Map.Halo2Map map = new H2Map.Halo2Map();
            map.MapLocation = Write();
            map.LoadH2Map();
            return map;
        }

        public static string Write()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".map");
            BinaryWriter bw = new BinaryWriter(File.Create(path), Encoding.ASCII);
            bw.Seek(16, SeekOrigin.Begin);
            bw.Write(IndexOffset); bw.Write(IndexSize); bw.Write(FileTable - ScnrMeta);
            bw.Seek(364, SeekOrigin.Begin);
            bw.Write(StringIndex); bw.Write(StringTable);
            bw.Seek(408, SeekOrigin.Begin);
            bw.Write(Encoding.ASCII.GetBytes("testmap\0"));
            bw.Seek(708, SeekOrigin.Begin);
            bw.Write(FileTable);

            bw.Seek(IndexOffset, SeekOrigin.Begin);
            bw.Write(0x100); bw.Write(0); bw.Write(0x100); bw.Write(new byte[12]); bw.Write(Classes.Length);
            bw.Seek(IndexOffset + 32, SeekOrigin.Begin);
            for (int i = 0; i < Classes.Length; i++)
            {
                char[] reversed = Classes[i].ToCharArray();
                System.Array.Reverse(reversed);
                bw.Write(reversed); bw.Write(Id(i + 1)); bw.Write(Metas[i] + Magic); bw.Write(Sizes[i]);
            }

            bw.Seek(ScnrMeta + 528, SeekOrigin.Begin);
            bw.Write(2); bw.Write(ScnrMeta + 540 + Magic);
            for (int k = 0; k < 2; k++)
            {
                bw.Seek(ScnrMeta + 540 + 68 * k, SeekOrigin.Begin);
                bw.Write(Metas[k + 1]); bw.Write(64); bw.Write(Magic);
                bw.Seek(ScnrMeta + 540 + 68 * k + 20, SeekOrigin.Begin);
                bw.Write(Id(k + 2));
                bw.Seek(Metas[k + 1] + 0x2C, SeekOrigin.Begin);
                bw.Write(Floats[2 * k]); bw.Write(Floats[2 * k + 1]);
            }

            // vehi: sbsp reference, scnr with ID -1, tag 1's ID under no class, and a count of 3
            // before a pointer to +32 of the same meta.
            bw.Seek(VehiMeta, SeekOrigin.Begin);
            bw.Write("psbs".ToCharArray()); bw.Write(Id(2)); bw.Write("rncs".ToCharArray()); bw.Write(-1);
            bw.Write(0); bw.Write(Id(1)); bw.Write(3); bw.Write(VehiMeta + 32 + Magic);

            bw.Seek(FileTable, SeekOrigin.Begin);
            foreach (string tagPath in Paths)
            {
                bw.Write(Encoding.ASCII.GetBytes(tagPath + "\0"));
            }
            // String id 0 sits at table + 4; string id 4, with a second value of 1, at
            // table + 8 + 65535 + 2.
            bw.Seek(StringIndex, SeekOrigin.Begin);
            bw.Write((ushort)4); bw.Write((short)0); bw.Write((ushort)8); bw.Write((short)1);
            bw.Seek(StringTable + 4, SeekOrigin.Begin);
            bw.Write(Encoding.ASCII.GetBytes("first_name\0"));
            bw.Seek(StringTable + 8 + 65535 + 2, SeekOrigin.Begin);
            bw.Write(Encoding.ASCII.GetBytes("second_name"));
            bw.Write(new byte[24]);
            bw.Close();
            return path;
        }
    }
}
