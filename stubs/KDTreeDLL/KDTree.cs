// Stand-in for KDTreeDLL.KDTree (KDTreeDLL is on no registry): a k-d tree of double[] keys holding one
// object per key, with exact search, box range search and n-nearest-neighbour search.
using System;
using System.Collections.Generic;

namespace KDTreeDLL
{
    public class KDTree
    {
        private sealed class Node
        {
            public double[] Key;
            public object Value;
            public Node Left;
            public Node Right;
        }

        private readonly int k;
        private Node root;

        public KDTree(int k)
        {
            this.k = k;
        }

        /// <summary>Number of keys in the tree.</summary>
        public int Count { get; private set; }

        /// <summary>Inserts a key and its value; a key that is already in the tree throws KeyDuplicateException.</summary>
        public void insert(double[] key, object value)
        {
            CheckKey(key);
            var node = new Node { Key = (double[])key.Clone(), Value = value };
            if (root == null)
            {
                root = node;
                Count++;
                return;
            }

            Node t = root;
            int lev = 0;
            while (true)
            {
                if (SameKey(t.Key, key))
                    throw new KeyDuplicateException();
                int d = lev % k;
                if (key[d] > t.Key[d])
                {
                    if (t.Right == null) { t.Right = node; break; }
                    t = t.Right;
                }
                else
                {
                    if (t.Left == null) { t.Left = node; break; }
                    t = t.Left;
                }
                lev++;
            }
            Count++;
        }

        /// <summary>The value stored under exactly this key, or null.</summary>
        public object search(double[] key)
        {
            CheckKey(key);
            Node t = root;
            int lev = 0;
            while (t != null)
            {
                if (SameKey(t.Key, key))
                    return t.Value;
                int d = lev % k;
                t = key[d] > t.Key[d] ? t.Right : t.Left;
                lev++;
            }
            return null;
        }

        /// <summary>Values of all keys inside the box lowk..uppk (inclusive); empty when none.</summary>
        public object[] range(double[] lowk, double[] uppk)
        {
            CheckKey(lowk);
            CheckKey(uppk);
            var found = new List<object>();
            Range(root, 0, lowk, uppk, found);
            return found.ToArray();
        }

        /// <summary>Values of the n keys nearest to key (Euclidean), nearest first.</summary>
        public object[] nearest(double[] key, int n)
        {
            CheckKey(key);
            if (n < 0 || n > Count)
                throw new ArgumentException("Number of neighbors cannot be negative or greater than number of nodes");
            var best = new List<KeyValuePair<double, object>>(n + 1);
            Nearest(root, 0, key, n, best);
            var result = new object[best.Count];
            for (int i = 0; i < best.Count; i++)
                result[i] = best[i].Value;
            return result;
        }

        private void Range(Node t, int lev, double[] lo, double[] hi, List<object> found)
        {
            if (t == null)
                return;
            int d = lev % k;
            if (lo[d] <= t.Key[d])
                Range(t.Left, lev + 1, lo, hi, found);
            bool inside = true;
            for (int i = 0; i < k; i++)
            {
                if (t.Key[i] < lo[i] || t.Key[i] > hi[i])
                {
                    inside = false;
                    break;
                }
            }
            if (inside)
                found.Add(t.Value);
            if (hi[d] > t.Key[d])
                Range(t.Right, lev + 1, lo, hi, found);
        }

        private void Nearest(Node t, int lev, double[] key, int n, List<KeyValuePair<double, object>> best)
        {
            if (t == null || n == 0)
                return;
            double dist = 0;
            for (int i = 0; i < k; i++)
            {
                double e = t.Key[i] - key[i];
                dist += e * e;
            }

            int pos = best.Count;
            while (pos > 0 && best[pos - 1].Key > dist)
                pos--;
            if (pos < n)
            {
                best.Insert(pos, new KeyValuePair<double, object>(dist, t.Value));
                if (best.Count > n)
                    best.RemoveAt(n);
            }

            int d = lev % k;
            double diff = key[d] - t.Key[d];
            Node near = diff > 0 ? t.Right : t.Left;
            Node far = diff > 0 ? t.Left : t.Right;
            Nearest(near, lev + 1, key, n, best);
            if (best.Count < n || diff * diff <= best[best.Count - 1].Key)
                Nearest(far, lev + 1, key, n, best);
        }

        private void CheckKey(double[] key)
        {
            if (key == null || key.Length != k)
                throw new KeySizeException();
        }

        private bool SameKey(double[] a, double[] b)
        {
            for (int i = 0; i < k; i++)
                if (a[i] != b[i])
                    return false;
            return true;
        }
    }

    public class KeySizeException : Exception
    {
        public KeySizeException() : base("Key size is wrong")
        {
        }
    }

    public class KeyDuplicateException : Exception
    {
        public KeyDuplicateException() : base("Key already in tree")
        {
        }
    }
}
