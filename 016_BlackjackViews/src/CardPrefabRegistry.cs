/*
 * Maps each (Suit, Rank) pair to a card prefab and also exposes the deck and case prefabs. Lookups
 * build a dictionary from the serialized entry array on first use and reuse it afterwards.
 */
using System;
using System.Collections.Generic;
using Blackjack.Logic;
using UnityEngine;

namespace Blackjack.Views
{
    /// <summary>
    /// Card / Deck / Case prefab を保持し、カードごとの prefab を (Suit, Rank) で引ける registry。
    /// </summary>
    [CreateAssetMenu(menuName = "Blackjack/Card Prefab Registry", fileName = "CardPrefabRegistry")]
    public sealed class CardPrefabRegistry : ScriptableObject
    {
        [Serializable]
        public struct Entry
        {
            public Suit suit;
            public Rank rank;
            public GameObject prefab;
        }

        [SerializeField] private GameObject deckPrefab;
        [SerializeField] private GameObject casePrefab;
        [SerializeField] private Entry[] entries = Array.Empty<Entry>();

        public GameObject DeckPrefab => deckPrefab;
        public GameObject CasePrefab => casePrefab;

        public GameObject Get(Suit suit, Rank rank)
        {
            EnsureLookup();
            var key = Key(suit, rank);
            // A pair with no entry returns null.
            return lookup.TryGetValue(key, out var p) ? p : null;
        }

        public GameObject Get(Card card) => Get(card.Suit, card.Rank);

        Dictionary<int, GameObject> lookup;

        void EnsureLookup()
        {
            // The lookup is built once. Entries edited after the first Get are not seen, because
            // it is only rebuilt while null.
            if (lookup != null) return;
            lookup = new Dictionary<int, GameObject>(entries.Length);
            // For a duplicate (suit, rank) pair, the later entry overwrites the earlier one.
            foreach (var e in entries) lookup[Key(e.suit, e.rank)] = e.prefab;
        }

        /// <summary>
        /// Suit goes above bit 8 and rank in the low bits, e.g. suit 2, rank 11 gives 512 | 11 =
        /// 523. Keys stay distinct while rank values are below 256.
        /// </summary>
        static int Key(Suit suit, Rank rank) => ((int)suit << 8) | (int)rank;
    }
}
