using System;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace LoadHalo2MapC
{
    /// <summary>
    /// Holds the map reader struct and the record types it fills; the class itself keeps no state.
    /// </summary>
    class H2Map
    {
        /// <summary>
        /// A struct, so calls on a copy change only the copy; keep it in a field and call methods
        /// on that field directly.
        /// </summary>
        public struct Halo2Map
        {
            public string MapLocation; //holds the halo 2 map location
            public bool MapLoaded; //Tells the program if a map is loaded and should read from MapLocation
            public H2Tag[] H2Tag; //Holds the map tags
            public long mapMagic; //Holds the magic number
            public long mapSecondaryMagic; //This is a secondary Magic int, but is constant
            public string mapName; //holds the map name
            public long indexOffset; //Holds the index offset
            public long indexSize; //Holds the index size
            public long metaSize; //Holds the meta size
            public long fileTableOffset; //holds where in the map file the file names are.
            public long stringidindexoffset; //begining of the stringid index
            public long stringidtableoffset; //begining of the stringid table
            public long primaryMagicConstantMagic; //holds the contant magic pointed to by index
            public long objectIndexOffset; //object index offset
            public long objectCount; //amount of objects in index
            public H2Dependancy[] H2Dependancy; //stores tag dependancy offsets;
            public int H2DependancyCount; //ammount of dependancys found
            public H2LoneID[] H2LoneID; //stores offsets that point to ids without them being dependancies
            public int H2LoneIDCount; //the amount of loneID's found
            public H2Reflexive[] H2Reflexive; //stores the reflexive offsets
            public int H2ReflexiveCount; //amount of reflexives found

            /// <summary>
            /// Fills the header fields and tag array from MapLocation. Tags use slots
            /// 1..objectCount; slot 0 stays default, with TagID 0 and null TagClass and TagPath.
            /// </summary>
            public void LoadH2Map()
            {
                //open the map file for read
                using BinaryReader br = new BinaryReader(new FileStream(this.MapLocation, FileMode.Open, FileAccess.Read, FileShare.Read));

                br.BaseStream.Position = 16;
                // Read as signed 32-bit ints and widened to long, so a stored value above
                // 0x7FFFFFFF comes back negative.
                this.indexOffset = br.ReadInt32(); //index offset
                this.indexSize = br.ReadInt32(); //index size
                this.metaSize = br.ReadInt32(); //meta size
                
                br.BaseStream.Position = 364;
                this.stringidindexoffset = br.ReadInt32(); //stringid index offset
                this.stringidtableoffset = br.ReadInt32(); //stringd id table offset

                br.BaseStream.Position = 708;
                this.fileTableOffset = br.ReadInt32(); // file table offset
    
                //find the map name
                br.BaseStream.Position = 408;
                this.mapName = "";
                char NameChar;
                // ReadChar decodes with the reader's default UTF-8 encoding; the terminating zero
                // is consumed but not added to the name.
                while ((NameChar = br.ReadChar()) != '\0')
                { this.mapName = this.mapName + NameChar; }

                //read the index
                br.BaseStream.Position = this.indexOffset;
                this.primaryMagicConstantMagic = br.ReadInt32();
                br.BaseStream.Position = br.BaseStream.Position + 4;
                this.objectIndexOffset = br.ReadInt32();
                br.BaseStream.Position = br.BaseStream.Position + 12;
                // The array gets objectCount + 1 slots so tags can sit at 1..objectCount. Entries
                // start at indexOffset + 32 + (objectIndexOffset - primaryMagicConstantMagic),
                // e.g. 4096 + 32 + (1000 - 968) = 4160.
                this.objectCount = br.ReadInt32();

                //Create a long to point to the position i will read from
                long ReadOffset = this.indexOffset + 32 + (this.objectIndexOffset - this.primaryMagicConstantMagic);

                //init the tag array
                this.H2Tag = new H2Tag[this.objectCount + 1];

                //go to the read offset
                br.BaseStream.Position = ReadOffset;

                //Read the index
                for (int i = 1; i <= this.objectCount; i++)
                {
                    // Each entry is class (4 chars, stored reversed), ID, stored meta pointer and
                    // meta size; it stays 16 bytes only while the class bytes are ASCII.
                    this.H2Tag[i].TagClass = strReverse(new String(br.ReadChars(4)));
                    this.H2Tag[i].TagID = br.ReadInt32();
                    this.H2Tag[i].MetaOffset = br.ReadInt32();
                    this.H2Tag[i].MetaSize = br.ReadInt32();
                }

                //get map magic
                this.mapMagic = this.H2Tag[1].MetaOffset - (this.indexOffset + this.indexSize);
                this.mapSecondaryMagic = this.primaryMagicConstantMagic - this.indexOffset - 32;

                //do the real read offsets
                for (int i = 1; i <= this.objectCount; i++)
                {
                    // mapMagic takes tag 1's meta to begin right after the index: a stored 5000
                    // with the index ending at 3000 gives magic 2000, and each pointer minus 2000
                    // is a file offset. This loop overwrites tag 1's raw value, so it must follow
                    // that calculation. With objectCount 0, the H2Tag[1] read above throws.
                    this.H2Tag[i].MetaOffset = this.H2Tag[i].MetaOffset - this.mapMagic;
                }

                //read in the file names
                br.BaseStream.Position = this.fileTableOffset;
                // One zero-terminated path per tag, in index order, with no count or offsets, so
                // paths pair with tags purely by position. An empty path leaves TagPath null
                // rather than empty.
                for (int i = 1; i <= this.objectCount; i++)
                {
                    char PathChar;
                    while ((PathChar = br.ReadChar()) != '\0')
                    { this.H2Tag[i].TagPath = this.H2Tag[i].TagPath + PathChar; }
                }

                br.Close();
                // Set only after every read succeeds; an exception above leaves the previous
                // value.
                this.MapLoaded = true;
            }

            /// <summary>
            /// Returns the characters in reverse order, e.g. "abcd" becomes "dcba"; empty input
            /// returns empty. Tag classes are stored reversed.
            /// </summary>
            public string strReverse(string strReverse)
            {
                string strTemp = ""; int iIdxA; int iLen = strReverse.Length;
                for (iIdxA = 1; iIdxA <= iLen; iIdxA++)
                {
                    strTemp = strTemp + strReverse.Substring(strReverse.Length - iIdxA, 1);
                }
                return strTemp;
            
            }

            /// <summary>
            /// Adds a root node plus one child per distinct tag class. The root is taken as
            /// Nodes[0], so the tree should be empty on entry.
            /// </summary>
            public void LoadIntoTreeView(TreeView TreeView1, ProgressBar ProgressBar1)
            {
                TreeView1.Nodes.Add("Map(" + this.mapName + ")");
                TreeView1.Sorted = true;
                // Convert.ToInt32 throws OverflowException past int range. The bar takes
                // objectCount steps of objectCount + 1, so it never fills before the reset to 0.
                ProgressBar1.Maximum = Convert.ToInt32(this.objectCount) + 1;
                ProgressBar1.Minimum = 0;
                ProgressBar1.Value = 0;
                // Never shown; used only as a set of classes already seen, so each class node is
                // built once.
                ListBox ListBox1 = new ListBox();

                for (int iIdxA = 1; iIdxA <= this.objectCount; iIdxA++)
                {
                    if (!ListBox1.Items.Contains(this.H2Tag[iIdxA].TagClass))
                    {
                        ListBox1.Items.Add(this.H2Tag[iIdxA].TagClass);
                        // BuildClassNode rescans every tag, so the total cost is classes × tags.
                        // DoEvents lets the UI repaint between classes.
                        TreeView1.Nodes[0].Nodes.Add(this.BuildClassNode(this.H2Tag[iIdxA].TagClass));
                        Application.DoEvents();
                        
                    }
                    ProgressBar1.Value = ProgressBar1.Value + 1;
                }
                ListBox1.Dispose();
                TreeView1.Nodes[0].Expand();
                ProgressBar1.Value = 0;
            }

            /// <summary>
            /// Collects every path of the given class under a node titled "[class]"; duplicate
            /// paths appear once per tag.
            /// </summary>
            private TreeNode BuildClassNode(string TagClass)
            {
                TreeNode node1 = new TreeNode();
                node1.Text = "[" + TagClass + "]";

                for (int iIdxA = 1; iIdxA <= this.objectCount; iIdxA++)
                {
                    if (this.H2Tag[iIdxA].TagClass == TagClass)
                    {
                        node1.Nodes.Add(this.H2Tag[iIdxA].TagPath);

                    }
                }
                return node1;
            }

            /// <summary>
            /// Appends without clearing. The bar advances once per tag whether or not the tag is
            /// added, then resets.
            /// </summary>
            public void LoadIntoListBox(ListBox Listbox1, ProgressBar ProgressBar1, string TagClass)
            {
                //if TagClass is not "" then is will be the only tag class that is load into the list;
                
                //set up progress bar
                ProgressBar1.Maximum = Convert.ToInt32(this.objectCount) + 1;
                ProgressBar1.Minimum = 0;
                ProgressBar1.Value = 0;

                //Time to add the files found to the ListBox
                if (TagClass != "") //If TagClass is not empty then only load that class
                {
                    for (int iIdxA = 1; iIdxA <= this.objectCount; iIdxA++)//add all 
                    {

                        if (this.H2Tag[iIdxA].TagClass != TagClass)
                        {
                        }
                        else
                        {
                            Listbox1.Items.Add(this.H2Tag[iIdxA].TagPath);
                        }
                        ProgressBar1.Value = ProgressBar1.Value + 1;
                    }
                }
                else
                {
                    for (int iIdxA = 1; iIdxA <= this.objectCount; iIdxA++)//add all 
                    {
                        Listbox1.Items.Add(this.H2Tag[iIdxA].TagPath);
                        ProgressBar1.Value = ProgressBar1.Value + 1;
                    }
                }
                
                ProgressBar1.Value = 0;
            }

            /// <summary>
            /// id is added to the index offset as a byte count, not multiplied by an entry size.
            /// The entry is an unsigned 16-bit offset followed by a signed 16-bit value that
            /// decides where in the table to read.
            /// </summary>
            public string FindStringIdName(int id)//Returns the name of a stringid
            {
                using BinaryReader br = new BinaryReader(new FileStream(this.MapLocation, FileMode.Open, FileAccess.Read, FileShare.Read));
                string str = "nulled"; //default incase it something goes wrong

                //move to offset
                br.BaseStream.Position = this.stringidindexoffset + id;
                

                uint ID_StringOffset = br.ReadUInt16();
                int ID_StringLength = br.ReadInt16();
                // Debug.WriteLine is compiled only into debug builds.
                System.Diagnostics.Debug.WriteLine(ID_StringOffset);

                if (ID_StringLength > 0)//if the stringid index stays in the same table
                {
                    // E.g. offset 10 with a second value of 1 reads at stringidtableoffset + 10 +
                    // 65535 + 2, i.e. table + 65547.
                    br.BaseStream.Position = this.stringidtableoffset + ID_StringOffset + 65535 * ID_StringLength + 2;
                    ASCIIEncoding Encode = new ASCIIEncoding();
                    // Always 24 bytes, so a shorter name comes back with its terminating zero and
                    // whatever follows; bytes above 127 decode as '?'. Near the end of the file
                    // ReadBytes returns fewer.
                    byte[] StringName = br.ReadBytes(24);
                    str = Encode.GetString(StringName);

                }
                else
                {
                    // A zero or negative second value reads at table start plus the offset.
                    if (ID_StringLength < 1)//if the stringid starts at a table offset of 0
                    {
                        br.BaseStream.Position = this.stringidtableoffset + ID_StringOffset;
                        ASCIIEncoding Encode = new ASCIIEncoding();
                        byte[] StringName = br.ReadBytes(24);
                        str = Encode.GetString(StringName);
                    }
                }

                br.Close();

                return str;
            }

            /// <summary>
            /// Returns the first exact, case-sensitive match, or 0 when none matches; 0 can mean
            /// not found because slot 0 never holds a tag.
            /// </summary>
            public int FindTagIndexByPath(string TagPath)//provide a string and it will give you the index of the tag
            {
                //declair the return var as 0
                int index = 0;

                //find the index of the tagpath
                for (int i = 1; i <= this.objectCount; i++)
                {
                    if (this.H2Tag[i].TagPath != TagPath)
                    {}
                    else
                    {
                        index = i;
                        break;
                    }
                }
                return index; //return the found index
            }

            /// <summary>
            /// Scans one tag's meta in 4-byte steps for 8-byte tag references and for pointers back
            /// into the same meta. Each call replaces the three arrays; results start at slot 1, so
            /// more than 999,999 of one kind throws IndexOutOfRangeException. TagIndex 0 has size
            /// 0, so both scans do nothing.
            /// </summary>
            public void ScanDependancysLoneIDsAndReflexives(int TagIndex)//This function takes the H2 Tag index
            {
                //Store the Tag meta offset and size in simple addressable vars
                long MetaOffset = this.H2Tag[TagIndex].MetaOffset;
                long MetaSize = this.H2Tag[TagIndex].MetaSize;

                //Initilize the dependancy array
                this.H2Dependancy = new H2Dependancy[1000000];
                this.H2LoneID = new H2LoneID[1000000];
                this.H2Reflexive = new H2Reflexive[1000000];
                this.H2DependancyCount = 1;
                this.H2LoneIDCount = 1;
                this.H2ReflexiveCount = 1;
                //Open the map for reading; ASCII takes each class as exactly 4 bytes, one char a byte
                using BinaryReader br = new BinaryReader(new FileStream(this.MapLocation, FileMode.Open, FileAccess.Read, FileShare.Read), Encoding.ASCII);

                /*---This is the Check for Dependancys and LoneID's---*/
                br.BaseStream.Position = MetaOffset;

                // Each step reads 8 bytes, class then ID, so matches may overlap; the last step
                // reads the meta's last 8 bytes.
                for (int i = 0; i <= MetaSize - 8; i += 4)//I = the offset from file offset where to look to find the ID of a dependancy
                {
                    br.BaseStream.Position = MetaOffset + i;

                    string Dependancys_ReferencedTagClass = new string(br.ReadChars(4));
                    Dependancys_ReferencedTagClass = strReverse(Dependancys_ReferencedTagClass);

                    int Dependancys_ReferencedTagID = br.ReadInt32();

                    // Tags are tried in index order, slot 0 included; the first rule that matches
                    // ends the search. Exact class and ID is a dependency, ID -1 with a known
                    // class is a null dependency, and a known ID under another class is a lone ID.
                    for (int j = 0; j <= this.objectCount; j++)
                    {
                        if (Dependancys_ReferencedTagID == this.H2Tag[j].TagID && Dependancys_ReferencedTagClass == this.H2Tag[j].TagClass) //its a dependancy
                        {
                            // Position is 8 past the pair start, so this records MetaOffset + i.
                            this.H2Dependancy[H2DependancyCount].OffsetFound = br.BaseStream.Position - 8; //add the found offset
                            this.H2Dependancy[H2DependancyCount].TagClass = Dependancys_ReferencedTagClass; //Add the Tag Class
                            this.H2Dependancy[H2DependancyCount].TagID = Dependancys_ReferencedTagID; //Add the Tag ID
                            this.H2Dependancy[H2DependancyCount].TagPath = this.H2Tag[j].TagPath; //Add the Tag File path
                            H2DependancyCount++;
                            break;
                        }

                        if (Dependancys_ReferencedTagID == -1 && Dependancys_ReferencedTagClass == this.H2Tag[j].TagClass) // its a dependancy but its null
                        {
                            this.H2Dependancy[H2DependancyCount].OffsetFound = br.BaseStream.Position - 8; //add the found offset
                            this.H2Dependancy[H2DependancyCount].TagClass = Dependancys_ReferencedTagClass; //Add the Tag Class
                            this.H2Dependancy[H2DependancyCount].TagID = -1; //Add the Tag ID
                            this.H2Dependancy[H2DependancyCount].TagPath = "Null"; //Add the Tag File path
                            H2DependancyCount++;
                            break;
                        }

                        //lets check for loneID's
                        if (Dependancys_ReferencedTagID == this.H2Tag[j].TagID && Dependancys_ReferencedTagClass != this.H2Tag[j].TagClass) //its a loneID
                        {
                            // Slot 0 has ID 0 and a null path, so a zero ID never matches it here;
                            // tags with an empty path are skipped as well.
                            if (this.H2Tag[j].TagPath != null)
                            {
                                this.H2LoneID[H2LoneIDCount].OffsetFound = br.BaseStream.Position - 8;
                                this.H2LoneID[H2LoneIDCount].TagID = Dependancys_ReferencedTagID;
                                this.H2LoneID[H2LoneIDCount].TagClass = this.H2Tag[j].TagClass;
                                this.H2LoneID[H2LoneIDCount].TagPath = this.H2Tag[j].TagPath;
                                H2LoneIDCount++;
                                break;
                            }
                        }

                    }
                }
                /*---This is the Check for REflexives---*/
                br.BaseStream.Position = MetaOffset;

                for (int i = 0; i <= MetaSize - 4; i+=4) // indexx through all tag data, this loop 4 bytes at a time
                {
                    br.BaseStream.Position = MetaOffset + i;

                    //lets check incase its a reflexive, it checks if it is within the range of this tag
                    long Reflexive_Position = br.ReadInt32() - mapMagic;
                    // Counted as a pointer when, after subtracting mapMagic, it lands inside this
                    // meta, end included. E.g. meta at 0x1000 of size 0x200, magic 0x800: raw
                    // 0x1880 gives 0x1080, which is inside.
                    if (Reflexive_Position >= MetaOffset && Reflexive_Position <= MetaOffset + MetaSize)//the reflexive is witin this tag meta
                    {
                        // The count is the 4 bytes before the pointer; at i = 0 it is read from
                        // just before the meta start.
                        br.BaseStream.Position = MetaOffset + i - 4;
                        int Reflexive_ChunkSize = br.ReadInt32();
                        H2Reflexive[H2ReflexiveCount].Location = MetaOffset + i - 4;
                        H2Reflexive[H2ReflexiveCount].ChunkCount = Reflexive_ChunkSize;
                        H2Reflexive[H2ReflexiveCount].Translation = Reflexive_Position;
                        H2ReflexiveCount++;
                    }
                }

                //Minus the H2Dependancy Count, H2LineIDCount and H2ReflexiveCount by 1 because of the way they are counted.
                this.H2DependancyCount--;
                this.H2LoneIDCount--;
                this.H2ReflexiveCount--;
                //close the file read stream
                br.Close();
            }

            /// <summary>
            /// 1 shows dependencies, 2 lone IDs, 3 reflexives; any other value leaves the list
            /// empty. Each item's Tag is its 1-based index into that array. Run
            /// ScanDependancysLoneIDsAndReflexives first.
            /// </summary>
            public void LoadDepLoneIDAndReflexIntoListView(ListView ListView1, ProgressBar ProgressBar1, int ListType)//Pick the right list to show this form takes a listview, progressbar and a list number since ListView's don't have by default..
            {
                ListView1.Clear();//clears all the items in the listview
                ProgressBar1.Minimum = 0;
                ProgressBar1.Value = 0;

                if (ListType == 1)//Dependancys
                {
                    ProgressBar1.Maximum = this.H2DependancyCount + 1;
                           //Below scan all dependancys and puts them into the listview
                           for (int i = 1; i <= H2DependancyCount; i++)
                           {
                               ListViewItem NewItem = new ListViewItem(); // create a new listview item;
                               NewItem.Text = this.H2Dependancy[i].TagClass + "  -  " + this.H2Dependancy[i].TagPath;
                               NewItem.Tag = i;
                               ListView1.Items.Add(NewItem); //Add the item
                               ProgressBar1.Value = ProgressBar1.Value + 1;
                           }
                }
                if (ListType == 2)//LoneID's
                {
                    ProgressBar1.Maximum = this.H2LoneIDCount + 1;
                    //Below scan all LoneIDs and puts them into the listview
                            for (int i = 1; i <= H2LoneIDCount; i++)
                            {
                                ListViewItem NewItem = new ListViewItem(); // create a new listview item;
                                NewItem.Text = this.H2LoneID[i].TagClass + "  -  " + this.H2LoneID[i].TagPath;
                                NewItem.Tag = i;
                                ListView1.Items.Add(NewItem); //Add the item
                                ProgressBar1.Value = ProgressBar1.Value + 1;
                                
                            }
                }
                if (ListType == 3)//Reflexives
                {
                    ProgressBar1.Maximum = this.H2ReflexiveCount + 1; 
                           //Below scan all reflexives and puts them into the listview
                            for (int i = 1; i <= H2ReflexiveCount; i++)
                            {
                                ListViewItem NewItem = new ListViewItem(); // create a new listview item;
                                NewItem.Text = "Location: 0x" + this.H2Reflexive[i].Location.ToString("X") + " Count: " + this.H2Reflexive[i].ChunkCount + " Translation: 0x" + this.H2Reflexive[i].Translation.ToString("X");
                                NewItem.Tag = i;
                                ListView1.Items.Add(NewItem); //Add the item
                                ProgressBar1.Value = ProgressBar1.Value + 1;
                                
                            }
                }
                //set progressbar back to 0.
                ProgressBar1.Value = 0;
            }

        }

        /// <summary>
        /// Fields are long but filled from 32-bit reads, so IDs keep their sign and compare equal
        /// to later Int32 reads.
        /// </summary>
        public struct H2Tag //File Tag structure
        {
            public long TagID; //holds the tags ID
            public string TagClass; //Holds the tagClasss
            public long MetaOffset; //holds the metadata offset
            public long MetaSize; //holds the metadata size
            public string TagPath; //holds the path and file name of the tag
        }

        public struct H2Dependancy//holds tag dependancy offsets
        {
            public long OffsetFound;//holds the file offsets that were found
            public long TagID;//holds the taglds that match the dependancys
            public string TagClass;//holds current taglclasss
            public string TagPath; //holds the tag path
        }

        public struct H2LoneID //This holds ids that are not dependancys
        {
            public long OffsetFound;//holds the file offsets that were found
            public long TagID;//holds the taglds that match the dependancys
            public string TagClass;//holds current taglclasss
            public string TagPath; //holds the tag path
        }

        public struct H2Reflexive //This holds reflexives
        {
            /// <summary>
            /// Offset of the count field, 4 bytes before the pointer.
            /// </summary>
            public long Location;//it holds the file offset
            public int ChunkCount;//most reflexives have a chuck size in the 4 bytes before it
            /// <summary>
            /// The pointer minus mapMagic, a file offset inside the tag's meta.
            /// </summary>
            public long Translation;//the translation from the offset b4 there and the actual offset of the reflex's chunk position
        }
        
        public H2Map()
        {
        }
    }
}
