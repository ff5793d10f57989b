/*
 * Keeps per-file bookmark sets for a binary editor, each with its encoding and byte-order
 * settings, and persists them all to one binary file. A MarksNode holds a sorted list of marked
 * addresses plus a hash set for fast membership, and answers navigation and distance queries
 * against them. MarksManager maps slash-normalised paths to nodes, serialising its expiry setting
 * and then each node in turn through a shared ByteBuffer. After loading, nodes not modified within
 * ExpireDays are dropped; new-document and empty paths are never saved.
 */
using System;
using System.Collections.Generic;

using cssys;

namespace SxBinary
{
    public class MarksNode
    {
        private string _path;
        /// <summary>
        /// The setter normalises separators so that paths used as MarksManager keys compare equal
        /// however they were written.
        /// </summary>
        public string Path { get { return _path; } set { _path = value.ToSlash(); } }

        public long LastModified { get; set; } = DateTime.Now.Ticks;

        public SBinaryEdit.Encodings CharEncoding { get; set; }
        public bool BigEndian { get; set; }

        /// <summary>
        /// MarksHash and Marks hold the same addresses and must be changed together: the hash
        /// answers membership, and the list keeps ascending order for navigation.
        /// </summary>
        public HashSet<long> MarksHash { get; set; } = new HashSet<long>();
        public List<long> Marks { get; set; } = new List<long>();

        public MarksNode()
        {
        }

        public void Clear()
        {
            MarksHash.Clear();
            Marks.Clear();
        }

        /// <summary>
        /// Removes the address if already marked; otherwise inserts it before the first larger
        /// mark, keeping Marks sorted, e.g. toggling 20 into [10, 30] stops at index 1 and gives
        /// [10, 20, 30].
        /// </summary>
        public void ToggleMark(long address)
        {
            if (MarksHash.Contains(address))
            {
                MarksHash.Remove(address);
                Marks.Remove(address);
                return;
            }
            MarksHash.Add(address);
            int ix = 0;
            foreach (long v in Marks)
            {
                if (address < v)
                {
                    break;
                }
                ix++;
            }
            Marks.Insert(ix, address);
        }

        /// <summary>
        /// Returns the nearest mark strictly after (forward) or strictly before the address, or -1
        /// if none exists; with marks [10, 20], from 15 forward gives 20 and backward gives 10.
        /// </summary>
        public long JumpMark(long currentAddress, bool forward)
        {
            if (forward)
            {
                foreach (long v in Marks)
                {
                    if (v > currentAddress)
                    {
                        return v;
                    }
                }
            }
            else
            {
                // A reversed copy is walked so the sorted list itself is left unchanged.
                List<long> r = new List<long>(Marks);
                r.Reverse();
                foreach (long v in r)
                {
                    if (v < currentAddress)
                    {
                        return v;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the distance from the nearest mark at or before the address and that mark's
        /// index; with marks [10, 30] and address 35 it yields 5 and index 1, and an address below
        /// every mark yields -1 with index 0.
        /// </summary>
        public long GetPreviousMarkOffset(long currentAddress, out int markIndex)
        {
            markIndex = 0;
            if (Marks.Count == 0)
            {
                return -1;
            }
            long target = currentAddress;
            long currentMarkPos = -1;
            int ix = 0;
            foreach (long v in Marks)
            {
                if (target >= v)
                {
                    currentMarkPos = target - v;
                    markIndex = ix;
                }
                ix++;
            }
            return currentMarkPos;
        }
        /// <summary>
        /// Returns the length of the span that contains the address, with spans running from 0 to
        /// the first mark, between marks, and from the last mark to size; with marks [10, 30],
        /// address 15 gives 20 and index 1, and with size 100, address 40 gives 70.
        /// </summary>
        public long GetBetweenMarksLength(long currentAddress, long size, out int markIndex)
        {
            markIndex = 0;
            if (Marks.Count == 0)
            {
                return -1;
            }
            long target = currentAddress;
            long start = 0;
            foreach (long v in Marks)
            {
                if (target >= start && target < v)
                {
                    return v - start;
                }
                start = v;
                markIndex++;
            }
            if (markIndex == 0)
            {
                return 0;
            }
            return size - Marks[markIndex - 1];
        }

        public void Update()
        {
            LastModified = DateTime.Now.Ticks;
        }

        /// <summary>
        /// Reads fields in the same order Save writes them; marks are appended as stored, so their
        /// sorted order comes from the list that was saved.
        /// </summary>
        public void Load(ByteBuffer d)
        {
            // The backing field is set directly, so the stored path is used without further
            // normalisation.
            _path = d.GetString();
            LastModified = d.GetLong();

            int markCount = d.GetInt();
            for (int i = 0; i < markCount; i++)
            {
                long mark = d.GetLong();
                MarksHash.Add(mark);
                Marks.Add(mark);
            }
            CharEncoding = (SBinaryEdit.Encodings)d.GetByte();
            BigEndian = d.GetBool();
        }

        public void Save(ByteBuffer d)
        {
            d.PutString(_path);
            d.PutLong(LastModified);

            // The hash count equals the list length because both collections are always updated
            // together, so Load reads back exactly the longs written below.
            d.PutInt(MarksHash.Count);
            foreach (long v in Marks)
            {
                d.PutLong(v);
            }
            d.PutByte((byte)CharEncoding);
            d.PutBool(BigEndian);
        }
    }

    class MarksManager
    {
        private Dictionary<string, MarksNode> _marks = new Dictionary<string, MarksNode>();

        public long ExpireDays { get; set; } = Constants.DefaultMarksExpireDays;

        public MarksManager()
        {
            // Self refers to the most recently constructed manager.
            Self = this;
        }
        public static MarksManager Self { get; private set; }

        /// <summary>
        /// Returns false without touching the current marks if the file cannot be read; a duplicate
        /// path in the file makes Add throw.
        /// </summary>
        public bool Load(string path)
        {
            byte[] r = SFiles.ReadBinaryFile(path);
            if (r == null)
            {
                return false;
            }
            _marks.Clear();
            var d = new ByteBuffer(r);
            ExpireDays = d.GetLong();
            int nodeCount = d.GetInt();
            for (int i = 0; i < nodeCount; i++)
            {
                var n = new MarksNode();
                n.Load(d);
                _marks.Add(n.Path, n);
            }
            // Expired nodes are pruned immediately after loading, using the ExpireDays value just
            // read.
            CleanupMarksNodes();
            return true;
        }
        public bool Save(string path)
        {
            var d = new ByteBuffer(8192);
            d.PutLong(ExpireDays);
            // Both loops must apply the same filter, because the count is written before the nodes
            // and Load reads exactly that many.
            int n = 0;
            foreach (MarksNode node in _marks.Values)
            {
                if (node.Path.Length > 0 && !node.Path.StartsWith(Constants.NewDocumentPrefix))
                {
                    n++;
                }
            }
            d.PutInt(n);
            foreach (MarksNode node in _marks.Values)
            {
                if (node.Path.Length > 0 && !node.Path.StartsWith(Constants.NewDocumentPrefix))
                {
                    node.Save(d);
                }
            }
            return SFiles.WriteBinaryFile(path, d.ToArray());
        }

        /// <summary>
        /// Throws ArgumentException if a node already exists for the normalised path.
        /// </summary>
        public MarksNode NewAdd(string path)
        {
            var r = new MarksNode();
            r.Path = path;
            if (_marks.ContainsKey(r.Path))
            {
                throw new ArgumentException();
            }
            _marks.Add(r.Path, r);
            return r;
        }
        /// <summary>
        /// Re-keys the node under its new normalised path, replacing any node already stored there.
        /// </summary>
        public void UpdateMarksNodePath(MarksNode mark, string newPath)
        {
            newPath = newPath.ToSlash();
            if (mark.Path != null)
            {
                if (mark.Path == newPath)
                {
                    return;
                }
                _marks.Remove(mark.Path);
            }
            mark.Path = newPath;
            if (_marks.ContainsKey(newPath))
            {
                _marks[newPath] = mark;
            }
            else
            {
                _marks.Add(newPath, mark);
            }
        }

        public MarksNode this[string path]
        {
            get
            {
                path = path.ToSlash();
                if (_marks.ContainsKey(path))
                {
                    return _marks[path];
                }
                return null;
            }
        }

        public void CleanupMarksNodes()
        {
            // Any node whose LastModified tick count is older than ExpireDays before now is
            // expired.
            long eTime = DateTime.Now.Ticks - Constants.OneDayTicks * ExpireDays;
            List<string> removed = new List<string>();
            foreach (MarksNode node in _marks.Values)
            {
                if (node.LastModified < eTime)
                {
                    removed.Add(node.Path);
                }
            }
            // Removal happens after enumeration, because changing the dictionary while enumerating
            // its values would throw.
            foreach (string remove in removed)
            {
                _marks.Remove(remove);
            }
        }
    }
}
