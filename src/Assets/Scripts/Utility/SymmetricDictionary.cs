/*
 * Keeps a one-to-one mapping between TK and T values in two dictionaries, one keyed each way, so a
 * lookup from either side is a single hash lookup. Add, Update, Remove and Clear write both maps
 * together so each entry stays mirrored in the other, while Get, Contains and the ToList methods
 * only read. Get and Remove throw KeyNotFoundException for a missing value.
 */
using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.Utility
{
    public class SymmetricDictionary<TK, T>
    {
        private readonly Dictionary<TK, T> firstDictionary;
        /// <summary>
        /// Reverse of firstDictionary: for every pair (k, v) stored there, this holds (v, k).
        /// </summary>
        private readonly Dictionary<T, TK> secondDictionary;

        public SymmetricDictionary()
        {
            this.firstDictionary = new Dictionary<TK, T>();
            this.secondDictionary = new Dictionary<T, TK>();
        }


        /// <summary>
        /// Returns the T side of every pair, read from the forward map's values.
        /// </summary>
        public List<T> FirstToList()
        {
            return this.firstDictionary.Values.ToList();
        }

        /// <summary>
        /// Returns the TK side of every pair, read from the forward map's keys.
        /// </summary>
        public List<TK> SecondToList()
        {
            return this.firstDictionary.Keys.ToList();
        }

        public T Get(TK key)
        {
            return this.firstDictionary[key];
        }

        public TK Get(T key)
        {
            return this.secondDictionary[key];
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when either value is already a key on its side.
        /// </summary>
        public void Add(TK first, T second)
        {
            this.firstDictionary.Add(first, second);
            this.secondDictionary.Add(second, first);
        }

        public void Update(TK first, T second)
        {
            // Rewrites the pair in both maps and does nothing when first is absent.
            if (Contains(first))
            {
                // The old partner is dropped from the reverse map before the overwrite; e.g. with
                // the pair (a, 1), Update(a, 2) removes 1, then stores a→2 and 2→a.
                secondDictionary.Remove(firstDictionary[first]);
                firstDictionary[first] = second;
                secondDictionary[second] = first;
            }
        }

        public void Update(T first, TK second)
        {
            // Rewrites the pair in both maps and does nothing when first is absent.
            if (Contains(first))
            {
                firstDictionary.Remove(secondDictionary[first]);
                secondDictionary[first] = second;
                firstDictionary[second] = first;
            }
        }

        public void Remove(TK value)
        {
            T other = this.firstDictionary[value];
            this.firstDictionary.Remove(value);
            this.secondDictionary.Remove(other);
        }

        public void Remove(T value)
        {
            TK other = this.secondDictionary[value];
            this.secondDictionary.Remove(value);
            this.firstDictionary.Remove(other);
        }

        public bool Contains(TK value)
        {
            return this.firstDictionary.ContainsKey(value);
        }

        public bool Contains(T value)
        {
            return this.secondDictionary.ContainsKey(value);
        }

        internal void Clear()
        {
            this.firstDictionary.Clear();
            this.secondDictionary.Clear();
        }
    }
}
