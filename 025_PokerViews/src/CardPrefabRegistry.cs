/*
 * Maps each suit and rank pair to a card prefab listed in the asset, and also exposes the deck and
 * case prefabs. The dictionary is built lazily on the first Get from the serialized entries and is
 * then reused for every later lookup.
 */
using System;
using System.Collections.Generic;
using Poker.Logic;
using UnityEngine;

namespace Poker.Views
{
    /// <summary>
    /// カード prefab のレジストリ（1 カード = 1 prefab）。
    /// (Suit, Rank) → GameObject 検索 API と、デッキ / ケース prefab を提供する。
    /// view 層の参照データのため logic には置かない。
    /// </summary>
    [CreateAssetMenu(menuName = "Poker/Card Prefab Registry", fileName = "CardPrefabRegistry")]
    public sealed class CardPrefabRegistry : ScriptableObject
    {
        [Serializable]
        public struct Entry
        {
            public Suit suit;
            public Rank rank;
            public GameObject prefab;
        }

        /// <summary>
        /// If two entries share a suit and rank, the later one wins in the lookup.
        /// </summary>
        [SerializeField] private Entry[] entries = Array.Empty<Entry>();
        [SerializeField] private GameObject deckPrefab;
        [SerializeField] private GameObject casePrefab;

        /// <summary>
        /// Not serialized and built only once, so runtime edits to entries do not show up in
        /// lookups.
        /// </summary>
        private Dictionary<int, GameObject> lookup;

        public GameObject DeckPrefab => deckPrefab;

        public GameObject CasePrefab => casePrefab;

        public GameObject Get(Suit suit, Rank rank)
        {
            EnsureLookup();
            // Pairs with no entry return null rather than throwing.
            return lookup.TryGetValue(Key(suit, rank), out var go) ? go : null;
        }

        public GameObject Get(Card card) => Get(card.Suit, card.Rank);

        private void EnsureLookup()
        {
            if (lookup != null) return;
            lookup = new Dictionary<int, GameObject>(entries.Length);
            foreach (var e in entries) lookup[Key(e.suit, e.rank)] = e.prefab;
        }

        /// <summary>
        /// Suit goes above bit 8 and rank into the low 8 bits; suit 2 with rank 14 gives
        /// 2*256+14=526. Keys stay distinct while rank values are below 256.
        /// </summary>
        private static int Key(Suit suit, Rank rank) => ((int)suit << 8) | (int)rank;
    }
}
