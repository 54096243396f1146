/*
 * Keeps a client-side coin leaderboard as a list of text rows, fed by two server messages. A full
 * snapshot replaces the coin table and rebuilds every row. A single public update stores one
 * player's name and coin, then creates or rewrites that player's row and can reorder the rows.
 * Three dictionaries share the player id as key: two hold coins and names, and the third holds the
 * text object shown for that id. Row text comes from a template whose name part is resolved from
 * the name cache, then from a scene player object, then from a generic label.
 */
using System.Collections.Generic;
using System.Linq;
using Riptide;
using TMPro;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class ClientCoinsLeaderboard : MonoBehaviour
    {
        [Header("UI Hookups")]
        [Tooltip("Parent that will contain the generated rows (e.g., a RectTransform with Vertical Layout Group).")]
        public Transform contentRoot;

        /// <summary>
        /// The row template is filled by plain string replacement. With the default template,
        /// player 3 named Ann with 12 coins gives "Ann — 12".
        /// </summary>
        [Header("Formatting")]
        [Tooltip("Text format for each row. Use {id}, {coin}, {name}.")]
        public string rowFormat = "{name} — {coin}";
        [Tooltip("Sort by coin descending when snapshot arrives or on refresh.")]
        public bool sortDescendingOnRefresh = true;

        [Tooltip("Row prefab with a TextMeshProUGUI on the root (or a child).")]
        public TextMeshProUGUI rowPrefab;

        /// <summary>
        /// Latest known coin total per player id. A snapshot replaces it wholesale, and a public
        /// update overwrites a single entry.
        /// </summary>
        private readonly Dictionary<ushort, int> _coins = new();
        /// <summary>
        /// Names from public updates. They survive snapshots because OnSnapshot clears only coins,
        /// and they leave only through RemoveRow.
        /// </summary>
        private readonly Dictionary<ushort, string> _names = new();
        /// <summary>
        /// The live text row for each player id. It is emptied on disable and before a full
        /// rebuild.
        /// </summary>
        private readonly Dictionary<ushort, TextMeshProUGUI> _rows = new();

        #region Networking Handlers
        // Full snapshot of players list: [count][playerId(ushort)][coin(int)]... Usernames may be added later via PublicUpdate
        [MessageHandler((ushort)ObjServerToClientId.LeaderboardSnapshot)]
        private static void OnSnapshot(Message msg)
        {
            // The count is an int followed by that many ushort/int pairs. A count of 2 followed by
            // (4, 30) and (7, 10) yields two entries. If no board is found, the rest of the
            // message is left unread.
            int count = msg.GetInt();

            // The handler is static, so it reaches the scene instance by lookup and the first
            // active one found receives the data.
            var ui = Object.FindFirstObjectByType<ClientCoinsLeaderboard>();
            if (ui == null) return;

            // Only coins are cleared. A player missing from the snapshot therefore vanishes after
            // the rebuild, while cached names remain.
            ui._coins.Clear();
            // Keep existing names if already known; they'll be overwritten by later public updates anyway.
            for (int i = 0; i < count; i++)
            {
                ushort playerId = msg.GetUShort();
                int coin = msg.GetInt();
                // If an id appears twice in one snapshot, the last coin value read wins.
                ui._coins[playerId] = coin;
            }

            // The rebuild is needed because the snapshot can drop players, and CreateOrUpdateRow
            // alone never removes rows.
            ui.RebuildAllRows();
        }

        // PUBLIC: id + username + coin. Refresh row text only.
        [MessageHandler((ushort)ObjServerToClientId.PlayerCoinPublicUpdate)]
        private static void OnPublicUpdate(Message msg)
        {
            // Read order id, username, coin must match
            // ServerCoinsService.BroadcastPublicCoinUpdate.
            ushort playerId = msg.GetUShort();
            string username = msg.GetString();
            int coin = msg.GetInt();

            var ui = Object.FindFirstObjectByType<ClientCoinsLeaderboard>();
            if (ui == null) return;

            // Keep a username cache
            if (!string.IsNullOrEmpty(username))
                ui._names[playerId] = username;

            // Stored even for ids missing from the last snapshot, so a newly joined player gets a
            // row straight away.
            ui._coins[playerId] = coin;

            // The text is updated first, then the sibling order is re-derived from all coin totals
            // when sorting is on.
            ui.CreateOrUpdateRow(playerId, coin);
            if (ui.sortDescendingOnRefresh) ui.SortRowsByCoin();
        }

        /// <summary>
        /// Coin and name data stay after disable, so rows come back for a player on that player's
        /// next update or on a snapshot.
        /// </summary>
        private void OnDisable()
        {
            // Clean rows between sessions
            foreach (var kv in _rows)
                if (kv.Value) Destroy(kv.Value.gameObject);
            _rows.Clear();
        }
        #endregion

        /// <summary>
        /// Destroys every child of contentRoot, not only tracked rows, then builds one row per coin
        /// entry.
        /// </summary>
        private void RebuildAllRows()
        {
            // Clear UI
            foreach (Transform t in contentRoot)
                Destroy(t.gameObject);
            _rows.Clear();

            // OrderByDescending is stable, so players with equal coins keep dictionary enumeration
            // order, which is also the whole order when sorting is off.
            var ordered = sortDescendingOnRefresh
                ? _coins.OrderByDescending(kv => kv.Value)
                : _coins.AsEnumerable();

            foreach (var kv in ordered)
                CreateOrUpdateRow(kv.Key, kv.Value);
        }

        /// <summary>
        /// A tracked row that Unity has destroyed compares equal to null, so a fresh instance
        /// replaces it.
        /// </summary>
        private void CreateOrUpdateRow(ushort playerId, int coin)
        {
            if (!_rows.TryGetValue(playerId, out var tmpText) || tmpText == null)
            {
                tmpText = InstantiateRow();
                _rows[playerId] = tmpText;
            }

            if (tmpText != null)
                tmpText.text = FormatRow(playerId, coin);
        }

        /// <summary>
        /// Clones the prefab under contentRoot and activates the clone if it is inactive. Without a
        /// prefab, it builds a bare left-aligned text row instead.
        /// </summary>
        private TextMeshProUGUI InstantiateRow()
        {
            TextMeshProUGUI tmp = null;

            if (rowPrefab != null)
            {
                tmp = Object.Instantiate(rowPrefab, contentRoot);
                if (!tmp.gameObject.activeSelf) tmp.gameObject.SetActive(true);
            }
            else
            {
                var go = new GameObject("Row", typeof(RectTransform));
                // Passing false keeps the new object's local values, so the parent's layout places
                // it.
                go.transform.SetParent(contentRoot, false);
                tmp = go.AddComponent<TextMeshProUGUI>();
                tmp.fontSize = 24;
                tmp.alignment = TextAlignmentOptions.Left;
                tmp.margin = new Vector4(8, 4, 8, 4);
            }

            return tmp;
        }

        /// <summary>
        /// Gives live rows sibling indexes 0, 1, 2 in descending coin order, skipping ids without a
        /// row so the indexes stay contiguous. For example, coins {1:5, 2:9, 3:7} produce the order
        /// 2, 3, 1.
        /// </summary>
        private void SortRowsByCoin()
        {
            if (contentRoot == null) return;

            var order = _coins.OrderByDescending(kv => kv.Value)
                              .Select(kv => kv.Key)
                              .ToList();

            int i = 0;
            foreach (var id in order)
            {
                if (_rows.TryGetValue(id, out var tmp) && tmp != null)
                    tmp.transform.SetSiblingIndex(i++);
            }
        }

        /// <summary>
        /// The name is substituted last, so "{id}" or "{coin}" text inside a player name stays
        /// literal.
        /// </summary>
        private string FormatRow(ushort playerId, int coin)
        {
            string displayName = ResolveDisplayName(playerId);

            return rowFormat
                .Replace("{id}", playerId.ToString())
                .Replace("{coin}", coin.ToString())
                .Replace("{name}", displayName);
        }
        
        /// <summary>
        /// Resolves "{name}" using:
        /// 1) Public update cache
        /// 2) Scene ClientPlayer name: the text inside its last parentheses
        /// 3) Fallback: Player {playerId}
        /// </summary>
        private string ResolveDisplayName(ushort playerId)
        {
            // A whitespace-only cached name falls through to the next source.
            if (_names.TryGetValue(playerId, out var cachedName) && !string.IsNullOrWhiteSpace(cachedName))
                return cachedName;

            // Fallback from ClientPlayer instance
            var persona = TryGetPersonaFromClientPlayer(playerId);
            if (!string.IsNullOrEmpty(persona))
                return persona;

            return $"Player {playerId}";
        }

        /// <summary>
        /// Looks up ClientPlayer.list[id] and returns the text inside the last parentheses of its GameObject name.
        /// </summary>
        private string TryGetPersonaFromClientPlayer(ushort playerId)
        {
            // An object named "Player 4 (Ann)" gives "Ann". A missing list entry, or no "(" before
            // the last ")", returns null.
            if (ClientPlayer.list != null &&
                ClientPlayer.list.TryGetValue(playerId, out var cp) &&
                cp != null)
            {
                var objName = cp.name;
                if (string.IsNullOrEmpty(objName)) return null;

                int openIdx = objName.LastIndexOf('(');
                int closeIdx = objName.LastIndexOf(')');
                if (openIdx >= 0 && closeIdx > openIdx)
                    return objName.Substring(openIdx + 1, closeIdx - openIdx - 1).Trim();
            }
            return null;
        }

        /// <summary>
        /// Call if you want to refresh row text without changing coin.
        /// </summary>
        public void RefreshRowTextOnly(ushort playerId)
        {
            // Uses 0 when no coin total is stored, and does nothing for an id without a live row.
            if (_rows.TryGetValue(playerId, out var tmp) && tmp != null)
            {
                int coin = _coins.TryGetValue(playerId, out var c) ? c : 0;
                tmp.text = FormatRow(playerId, coin);
            }
        }

        /// <summary>
        /// Clears the id from all three dictionaries even when no row exists, so a later update
        /// builds that player's entry from scratch.
        /// </summary>
        public void RemoveRow(ushort playerId)
        {
            if (_rows.TryGetValue(playerId, out var tmp) && tmp != null)
                Destroy(tmp.gameObject);
            _rows.Remove(playerId);
            _coins.Remove(playerId);
            _names.Remove(playerId);
        }
    }
}
